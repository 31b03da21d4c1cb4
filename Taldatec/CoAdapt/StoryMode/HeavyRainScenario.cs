/*
 * Runs rain spells that alternate with dry spells. Each scenario tick either starts rain or
 * advances a rain count that ends the spell at 5, and each rain tick checks for a flood. A flood
 * happens when the simulation's water interception is at or below a share of its maximum that
 * grows with the count. A flood raises costs and lifts a flood mesh, which shares the combined
 * grid mesh, over the map. Ending the rain tears down visuals in stages through unscaled delayed
 * calls, and SetupCurrentTimerStep rebuilds the count, flood height and multiplier from a saved
 * time.
 */
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Graphics;
using Taldatec.CoAdapt.MapEditor;
using Taldatec.CoAdapt.Simulator;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.VFX;

namespace Taldatec.CoAdapt.StoryMode
{
    public class HeavyRainScenario : Scenario
    {
        #region Consts

        private const string RAIN_ENDING_CONFIG_KEY = "EndOfRain";
        private const string FLOODED_CONFIG_KEY = "Flooded";
        private const string NOT_FLOODED_CONFIG_KEY = "NotFlooded";

        #endregion

        #region Internals

        private bool _isRaining;
        private bool _flooded;

        private MapData _mapData;
        private EnviromentLightingController _lightingController;
        private VisualEffect _rainVisualEffect;
        private SimulationListener _simulationListener;
        private SimulationData _simulationData;
        private int _rainCheck;

        private Transform _floodEffect;

        #endregion

        public override ID GetID => ID.rain;

        #region Initializer

        public override void InitializeWithData(ScenarioDataHolder scenarioDataHolder)
        {
            base.InitializeWithData(scenarioDataHolder);

            // This is a direct cast, so a holder of any other type throws InvalidCastException.
            RainScenarioDataHolder data = (RainScenarioDataHolder)scenarioDataHolder;

            _rainVisualEffect = MonoBehaviour.Instantiate(data.rainObjectPrefab).GetComponent<VisualEffect>();

            _mapData = MonoBehaviour.FindObjectOfType<MapData>();

            _rainVisualEffect.SetVector2("WorldSize", _mapData.WorldSize);

            _simulationData = MonoBehaviour.FindObjectOfType<SimulationData>();

            _floodEffect = MonoBehaviour.Instantiate(data.floodEffectPrefab).transform;
            _lightingController = MonoBehaviour.FindObjectOfType<EnviromentLightingController>();
            _simulationListener = MonoBehaviour.FindObjectOfType<SimulationListener>();

            // Rest pose: the surface sits at 0.01 and its child 1.2 below. EndRain tweens the
            // child back down to -1.2.
            _floodEffect.position = new Vector3(0, 0.01f, 0);
            _floodEffect.GetChild(0).position = new Vector3(0, -1.2f, 0);

            // The third argument makes the delay run on unscaled time, as all the EndRain delays
            // do.
            DOVirtual.DelayedCall(0.2f,SetupFloodObject,true);


            // Reflections start off. StartRain turns them on, and EndRain's delayed calls turn
            // them off again.
            Shader.EnableKeyword("_ENVIRONMENTREFLECTIONS_OFF");
            Shader.SetGlobalInt("_Reflection",0);
        }

        #endregion

        #region Abstract implementations

        public override void InvokeScenarioEffect()
        {
            // A dry call starts rain and resets the count to 0. Rain ticks one to five check for a
            // flood with counts 0 to 4 before incrementing. The fourth tick posts the ending
            // message, and the fifth reaches 5 and ends the rain.
            if (_isRaining)
            {
                CheckForFlood();
                _rainCheck++;
                if (_rainCheck == 4)
                {
                    // The multiplier is EffectMultiplier on the fourth rain tick and its inverse
                    // at the end. SetupCurrentTimerStep applies the same values by count, so both
                    // places must agree.
                    _data.TickFrequencyMultiplier = _data.EffectMultiplier;
                    OnScenarioMessage?.Invoke(GetScenarioPopupText(RAIN_ENDING_CONFIG_KEY));
                }

                if (_rainCheck < 5)
                {
                    return;
                }

                _data.TickFrequencyMultiplier = 1 / _data.EffectMultiplier;
                // Each spell posts one outcome: CheckForFlood posts the flooded message the first
                // time a flood happens, and this posts the other only if it never did.
                if (!_flooded)
                {
                    OnScenarioMessage?.Invoke(GetScenarioPopupText(NOT_FLOODED_CONFIG_KEY));
                }

                EndRain();
            }
            else
            {
                StartRain();
                _data.TickFrequencyMultiplier = 1;
                _rainCheck = 0;
            }
        }

        public override float SetupCurrentTimerStep(float currentTime)
        {
            // Replays the schedule from FirstTickDelay: a spell is its start tick plus up to five
            // ticks one unit apart, and spells are EffectMultiplier apart. The leading decrement
            // keeps the start tick out of the count. Trace with FirstTickDelay 10, currentTime
            // 12.5 and count 0: the count drops to -1, then steps to 11, 12 and 13 raise it to 2.
            // Rain restarts and 0.5 is returned.
            float toInvokeTime = _data.FirstTickDelay;
            float newCurrentTime = currentTime;
            while(toInvokeTime <= newCurrentTime)
            {
                _rainCheck--;
                for(int i =0;i<5 && toInvokeTime <= newCurrentTime;++i)
                {
                    toInvokeTime += 1;
                    _rainCheck++;
                }
                if(toInvokeTime > newCurrentTime)
                {
                    break;
                }
                _rainCheck = 0;
                toInvokeTime += _data.EffectMultiplier;
            }

            if(_rainCheck > 0)
            {
                StartRain();
                // Rebuilds the flood height without tweens. It uses the current interception
                // against each replayed count's threshold and either shows the flood at 0.1 or
                // lifts it 0.11 more.
                for(int i=0;i<_rainCheck;++i)
                {
                    if(_simulationData.WaterInterception < _simulationData.WaterInterceptionExtremas.Maximum * ((i*0.2f) * 0.8f))
                    {
                        if(!_floodEffect.gameObject.activeSelf)
                        {
                            _floodEffect.transform.position = Vector3.up * 0.1f;
                            _floodEffect.gameObject.SetActive(true);
                            _floodEffect.transform.GetChild(0).transform.localPosition = new Vector3(0,-0.01f,0);
                        }
                        else
                        {
                            _floodEffect.transform.position = new Vector3(_floodEffect.transform.position.x,_floodEffect.transform.position.y + 0.11f,_floodEffect.transform.position.z);
                        }
                    }
                }
            }

            if(_rainCheck < 4)
            {
                _data.TickFrequencyMultiplier = 1;
            }
            else if(_rainCheck == 4)
            {
                _data.TickFrequencyMultiplier = _data.EffectMultiplier;
            }
            else
            {
                _data.TickFrequencyMultiplier = 1 / _data.EffectMultiplier;
            }
            
            return toInvokeTime - currentTime;
        }

        public override void Unload()
        {
        }

        #endregion

        #region Animations

        private void StartRain()
        {
            _lightingController.ChangeToRainyDay(6);
            _rainVisualEffect.gameObject.SetActive(true);

            _lightingController.LerpInShaderKey("_Reflection",1);

            Shader.DisableKeyword("_ENVIRONMENTREFLECTIONS_OFF");

            _isRaining = true;
            _flooded = false;
        }

        private void EndRain()
        {
            _isRaining = false;
            _flooded = false;

            // Teardown order: the flood sinks over 5 s, rain VFX hides at 3 s, and reflections
            // start fading at 5 s as the flood hides. The keyword goes off at 10 s and costs reset
            // at 19 s.
            _floodEffect.DOMoveY(-0.1f, 5);
            _floodEffect.GetChild(0).DOLocalMoveY(-1.2f, 5);

            _lightingController.ChangeToSunnyDay(10);

            DOVirtual.DelayedCall(3,DisableRainEffect,true);

            DOVirtual.DelayedCall(5,CallReflectionLerp,true);

            DOVirtual.DelayedCall(5,DisableFloodEffect,true);

            DOVirtual.DelayedCall(10,DisableReflections,true);


            DOVirtual.DelayedCall(19,RemoveCostOverride,true);
        }

        private void DisableFloodEffect()
        {
            _floodEffect.gameObject.SetActive(false);
        }

        private void DisableRainEffect()
        {
            _rainVisualEffect.gameObject.SetActive(false);
        }

        private void SetupFloodObject()
        {
            // The search includes inactive objects. Both surface and child take the map's combined
            // mesh.
            MeshFilter combinedFilter = MonoBehaviour.FindObjectOfType<CombineGridMeshes>(true).GetComponent<MeshFilter>();
            Mesh combinedMesh = combinedFilter.sharedMesh;

            _floodEffect.GetComponent<MeshFilter>().sharedMesh = combinedMesh;
            _floodEffect.GetChild(0).GetComponent<MeshFilter>().sharedMesh = combinedMesh;
        }

        #endregion

        #region Scenario

        private void CheckForFlood()
        {
            // Threshold = maximum × count × 0.16. With maximum 100, count 0 gives 0 and count 3
            // gives 48, so an interception of 48 or less floods.
            if(_simulationData.WaterInterception > _simulationData.WaterInterceptionExtremas.Maximum * ((_rainCheck*0.2f) * 0.8f))
            {
                return;
            }

            if (!_flooded)
            {
                _flooded = true;
                OnScenarioMessage?.Invoke(GetScenarioPopupText(FLOODED_CONFIG_KEY));
            }

            _mapData.SplitToBuildingAndNonBuildingAreas(out (float buildingArea, float greenArea, float nonBuildingArea) areas);
            // Each flooding tick adds to the simulation's current modifier. For example, green
            // area 20 and non-building area 200 add 2000 + 700 = 2700.
            _simulationListener.SetCostsModifier(_simulationData.CostsModifier + (areas.greenArea * 100) + (areas.nonBuildingArea*3.5f));

            // A spell's first flood rises from below ground over 5 s, and the child follows after
            // 2 s. Later floods lift the surface 0.11 more over 5 s.
            if (!_floodEffect.gameObject.activeSelf)
            {
                _floodEffect.position = Vector3.down * 0.1f;
                _floodEffect.gameObject.SetActive(true);

                _floodEffect.transform.DOMoveY(0.01f, 5);
                _floodEffect.GetChild(0).DOLocalMoveY(-0.01f, 4).SetDelay(2);
            }
            else
            {
                _floodEffect.DOMoveY(_floodEffect.transform.position.y + 0.11f, 5);
            }
        }

        private void RemoveCostOverride()
        {
            _simulationListener.SetCostsModifier(0);
        }

        private void DisableReflections()
        {
            Shader.EnableKeyword("_ENVIRONMENTREFLECTIONS_OFF");
        }

        private void CallReflectionLerp()
        {
            _lightingController.LerpOutShaderKey("_Reflection", 3);
        }

        #endregion
    }
}
