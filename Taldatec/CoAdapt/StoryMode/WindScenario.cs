/*
 * Turns wind on and off at alternate scenario ticks, inverting the tick-frequency multiplier each
 * time. When a wind phase ends, the tree-free share of the map sets how many damage passes run.
 * Each pass removes random removable elements through the demolish tool and charges 500 per
 * removal, and one message then reports damage or success. Spawners created at initialization
 * watch IsWindActive. SetupCurrentTimerStep rebuilds the phase from a saved time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.MapEditor;
using Taldatec.CoAdapt.MapEditor.Tools;
using Taldatec.CoAdapt.Simulator;
using UnityEngine;
using UnityEngine.VFX;

namespace Taldatec.CoAdapt.StoryMode
{
    public class WindScenario : Scenario
    {
        #region Consts

        /// <summary>
        /// TREE_IDS decides which cells count as covered. REMOVABLE_IDS adds roads and bushes and
        /// decides what can be destroyed.
        /// </summary>
        private readonly Taldatec.CoAdapt.Data.ID[] TREE_IDS = new[] { Taldatec.CoAdapt.Data.ID.tree1, Taldatec.CoAdapt.Data.ID.tree2, Taldatec.CoAdapt.Data.ID.tree3, Taldatec.CoAdapt.Data.ID.treeNew1, Taldatec.CoAdapt.Data.ID.treeNew2, Taldatec.CoAdapt.Data.ID.treeNew3, Taldatec.CoAdapt.Data.ID.treeNew4 };
        private readonly Taldatec.CoAdapt.Data.ID[] REMOVABLE_IDS = new[] { Taldatec.CoAdapt.Data.ID.tree1, Taldatec.CoAdapt.Data.ID.tree2, Taldatec.CoAdapt.Data.ID.tree3, Taldatec.CoAdapt.Data.ID.treeNew1, Taldatec.CoAdapt.Data.ID.treeNew2, Taldatec.CoAdapt.Data.ID.treeNew3, Taldatec.CoAdapt.Data.ID.treeNew4, Taldatec.CoAdapt.Data.ID.roadCommon, Taldatec.CoAdapt.Data.ID.roadHighway, Taldatec.CoAdapt.Data.ID.bush };

        private const string WIND_DAMAGE_CONFIG_KEY = "WindDamage";
        private const string WIND_SUCCESS_CONFIG_KEY = "WindSuccess";

        #endregion

        #region Internals

        private MapData _mapData;
        private DemolishTool _demolishTool;
        private GeneralData _generalData;
        private GameObject _windVFX;
        private bool _isWindActive;

        private List<PointElement> _trees;

        #endregion

        public override ID GetID => ID.wind;

        public bool IsWindActive => _isWindActive;

        #region Initializer

        public override void InitializeWithData(ScenarioDataHolder scenarioDataHolder)
        {
            base.InitializeWithData(scenarioDataHolder);
            _mapData = MonoBehaviour.FindObjectOfType<MapData>();
            _demolishTool = MonoBehaviour.FindObjectOfType<DemolishTool>(true);
            _generalData = MonoBehaviour.FindObjectOfType<GeneralData>();

            _trees = new List<PointElement>();

            WindScenarioDataHolder data = (WindScenarioDataHolder)scenarioDataHolder;

            // The count is √(width × height) / 10, rounded up by the loop. A 100 × 100 world gives
            // 10, each spawner repeating every 2 to 4 s at random.
            for (int i = 0; i < Mathf.Sqrt(_mapData.WorldSize.x * _mapData.WorldSize.y) / 10f; i++)
            {
                GameObject obj = MonoBehaviour.Instantiate(data.windObjectPrefab);
                obj.GetComponent<WindVFXSpawner>().StartSpawner(UnityEngine.Random.Range(2f,4f),_mapData.WorldSize,this);
            }
        }

        #endregion

        #region Abstract implementation

        public override void InvokeScenarioEffect()
        {
            if (_isWindActive)
            {
                // Both branches invert, so the multiplier alternates between m and 1/m.
                _data.TickFrequencyMultiplier = 1 / _data.TickFrequencyMultiplier;

                HandleWindEffect();

                StopWind();
            }
            else
            {
                _data.TickFrequencyMultiplier = 1 / _data.TickFrequencyMultiplier;
                StartWind();
            }
        }

        private void HandleWindEffect()
        {
            float coverageArea = CalculateEmptyAreaCoverage();
            bool removalExecuted = false;

            int totalDamagedCount = 0;
            // One pass per 0.2 of coverage above 0.2. Coverage 0.75 runs passes at 0.75, 0.55 and
            // 0.35, while 0.2 or less runs none.
            for (float i = coverageArea; i > 0.2f; i -= 0.2f)
            {
                int damageCount = DamageRandomTrees(CalculateRandomBreakTreeCount(),removalExecuted);
                removalExecuted = true;
                PayRepairingFees(damageCount);

                totalDamagedCount += damageCount;
            }

            // The message depends on whether any pass ran, not on the count, so it can report 0.
            if (removalExecuted)
            {
                OnScenarioMessage?.Invoke(GetScenarioPopupText(WIND_DAMAGE_CONFIG_KEY) + totalDamagedCount.ToString());
                    
            }
            else
            {
                OnScenarioMessage?.Invoke(GetScenarioPopupText(WIND_SUCCESS_CONFIG_KEY));
            }
        }

        private void StartWind()
        {
            if(_windVFX != null)
            {
                _windVFX.SetActive(true);
            }

            _isWindActive = true;
        }

        private void StopWind()
        {
            if (_windVFX != null)
            {
                _windVFX.SetActive(false);
            }

            _isWindActive = false;
        }

        private float CalculateEmptyAreaCoverage()
        {
            _mapData.SplitToBuildingAndNonBuildingAreas(out (float buildingArea, float greenArea, float nonBuildingArea) areas);
            // The ratio of cells without trees to the non-building area from MapData.
            return FindNonCoveredAreaQuantity() / areas.nonBuildingArea;
        }

        private int FindNonCoveredAreaQuantity()
        {
            MapData.ExistanceGrid[,] existanceGrid = _mapData.GetExistanceGrid;

            int elementQuantity = 0;
            for (int i = 0; i < _mapData.WorldSize.x; ++i)
            {
                for (int a = 0; a < _mapData.WorldSize.y; ++a)
                {
                    // A cell is uncovered when it has no element list or none of its elements has
                    // a tree ID.
                    if (existanceGrid[i, a].Elements == null || !Array.Exists(existanceGrid[i, a].Elements, element => Array.Exists(TREE_IDS, id => element.elementID == id)))
                    {
                        elementQuantity++;
                    }
                }
            }

            return elementQuantity;
        }

        private int DamageRandomTrees(int treesToDamage, bool removalExecuted)
        {
            // The cache is refilled only on a phase's first pass and only when too small; later
            // passes use what remains.
            if (_trees.Count < treesToDamage && !removalExecuted)
            {
                FindNewTrees();
            }

            int realDamageCount = 0;
            for (int i = 0; i < treesToDamage; i++)
            {
                if (_trees.Count == 0)
                {
                    break;
                }

                int damageId = UnityEngine.Random.Range(0, _trees.Count);
                PointElement element = _trees[damageId];
                _trees.RemoveAt(damageId);
                // Each pick leaves the cache. A destroyed or under-construction element is skipped
                // and the counter stepped back, so picks continue until the cache empties. The
                // method returns the real count.
                if (element != null && !element.InConstruction)
                {
                    _demolishTool.ForceRemoveElement(element);
                    realDamageCount++;
                }
                else
                {
                    i--;
                }
            }

            return realDamageCount;
        }

        private void FindNewTrees()
        {
            PointElement[] elements = MonoBehaviour.FindObjectsOfType<PointElement>();
            _trees = new List<PointElement>(Array.FindAll(elements, obj => Array.Exists(REMOVABLE_IDS, id => id == obj.Data.elementID)));
        }

        private void PayRepairingFees(int damagedTreesAmount)
        {
            _generalData.AddMoney(-500*damagedTreesAmount, "repairingCosts");
        }

        private int CalculateRandomBreakTreeCount()
        {
            _mapData.SplitToBuildingAndNonBuildingAreas(out (float buildingArea, float greenArea, float nonBuildingArea) areas);
            // The upper bound is exclusive: 0 to ceil(area × 0.00005) − 1. Area 30000 gives 0 or
            // 1, and up to 20000 gives 0.
            return UnityEngine.Random.Range(0, Mathf.CeilToInt(areas.nonBuildingArea / 100f * 0.005f));
        }
     
        public override float SetupCurrentTimerStep(float currentTime)
        {
            if (currentTime < _data.FirstTickDelay)
            {
                return _data.FirstTickDelay - currentTime;
            }

            // Steps alternate TickTime × m and TickTime / m, starting with the first, where m is
            // the restored multiplier. With FirstTickDelay 10, TickTime 10 and m 2, ticks fall at
            // 10, 30 and 35.
            float timeStep = _data.TickTime / _data.TickFrequencyMultiplier;
            float toInvokeTime = _data.FirstTickDelay;
            bool startOn = true;
            while (toInvokeTime < currentTime)
            {
                if (startOn)
                {
                    toInvokeTime += _data.TickTime * _data.TickFrequencyMultiplier;
                }
                else
                {
                    toInvokeTime += timeStep;
                }
                startOn = !startOn;
            }

            // An odd step count means the last passed tick turned wind on, so the effect replays
            // to start it, inverting the multiplier once. With the times above, currentTime 25
            // does this and returns 5, while 32 returns 3.
            if (!startOn)
            {
                InvokeScenarioEffect();
            }

            return toInvokeTime - currentTime;
        }

        public override void Unload()
        {
        }

        #endregion
    }
}
