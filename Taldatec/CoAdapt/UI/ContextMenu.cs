/*
 * Shows a floating panel for one selected map element, with its name, cost, energy use, available
 * tools, installed building upgrades and construction progress. SetData binds the menu to an
 * element and subscribes to that element's update and removal events. It then fills the panel and
 * places it under the pointer, and later element updates re-run the same fill steps through
 * UpdateData. While the element or any of its upgrades is under construction, the menu listens to
 * the game timer's tick to drive the progress sliders, and it drops that subscription when
 * construction ends or the menu is destroyed. Buttons pass their actions to editor tools found in
 * the scene, and closing raises OnClose before the object is destroyed.
 */
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapEditor.Tools;
using Taldatec.CoAdapt.MapEditor.Tools.Building;
using Taldatec.CoAdapt.MapEditor.Tools.DraggingTool;
using Taldatec.CoAdapt.StoryMode;
using Taldatec.CoAdapt.UI.UITooltip;
using Taldatec.Localization_v2;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
    public class ContextMenu : MonoBehaviour
    {
        /// <summary>
        /// Raised by CloseMenu just before this menu's GameObject is destroyed, passing the menu
        /// itself so a listener can drop its reference.
        /// </summary>
        public event CloseEvent OnClose;

        [Header("Controls")] [SerializeField] private Button _closeButton;
        [SerializeField] private Button _removeButton;
        [SerializeField] private Button _cutButton;
        [SerializeField] private Button _detailsButton;
        [SerializeField] private Button _closeDetailsButton;
        [Header("Elements")]
        [SerializeField] private TranslationTextElementScript _elementName;
        [SerializeField] private TMP_Text _costText;
        [SerializeField] private TMP_Text _energyText;
        [SerializeField] private TMP_Text _removalCostText;
        /// <summary>
        /// Progress bar for the element's own construction, shown only while the element reports
        /// InConstruction.
        /// </summary>
        [SerializeField] private Slider _buildTimer;
        [Space(10)]
        [SerializeField] private GameObject _addonsEmpty;
        [SerializeField] private GameObject _toolsContainer;
        [SerializeField] private GameObject _upgradesContainer;
        [SerializeField] private GameObject _detailsContainer;
        [SerializeField] private UITooltipTriggerRemove _removeTooltip;
        [Header("Details Elements")] [SerializeField] private TranslationTextElementScript _detailsElementName;
        [SerializeField] private TranslationTextElementScript _description;
        [SerializeField] private TranslationTextElementScript _parameters;

        /// <summary>
        /// The menu position is clamped to the world-space rectangle of this transform.
        /// </summary>
        [Header("Spawn Position Objects")] [SerializeField] private RectTransform _spawnArea;
        [Space(5)]
        [SerializeField] private UpgradeSlot[] upgradeSlots;

        /// <summary>
        /// Bound by the first SetData call and not replaced afterwards; the menu's event
        /// subscriptions belong to this element.
        /// </summary>
        private MapElement _element;
        public MapElement Element => _element;


        private RectTransform _menuTransform;
        private GameTimer _gameTimer;
        private GeneralData generalData;
        /// <summary>
        /// True while UpdateConstructionTime is attached to the game timer, so SetupTimer does not
        /// subscribe twice and OnDestroy detaches only when needed.
        /// </summary>
        private bool _timerSubscribed;

        public delegate void CloseEvent(ContextMenu menu);

        private void Start()
        {
            _closeButton.onClick.AddListener(CloseMenu);
            _removeButton.onClick.AddListener(RemoveElement);
            _cutButton.onClick.AddListener(EnableCutTool);
            _detailsButton.onClick.AddListener(ShowDetails);
            _closeDetailsButton.onClick.AddListener(HideDetails);

            _detailsContainer.SetActive(false);

            for (int i = 0; i < upgradeSlots.Length; i++)
            {
                // Copy of the loop variable, so each lambda captures its own index instead of the
                // shared loop counter's final value.
                int index = i;
                upgradeSlots[i]._removeButton.onClick.AddListener(() => RemoveUpgrade(index));
            }
        }

        /// <summary>
        /// Detaches from the element and the timer so that neither keeps calling into a destroyed
        /// menu.
        /// </summary>
        private void OnDestroy()
        {
            if (_element != null)
            {
                _element.OnElementUpdated -= UpdateData;
                _element.OnElementRemoved -= CloseMenu;
            }

            if (_timerSubscribed)
            {
                _gameTimer.OnTimerTick -= UpdateConstructionTime;
            }
        }

        /// <summary>
        /// Reference comparison; the spawner uses it to avoid opening a second menu for the same
        /// element.
        /// </summary>
        public bool IsSpawned(MapElement element)
        {
            return _element == element;
        }

        /// <summary>
        /// Ustawia querenty position na ikonie budynku i przypisuje mu dane.
        /// </summary>
        /// <param name="mapElement">Ikona budynku</param>
        public void SetData(MapElement mapElement)
        {
            // Only the first call binds and subscribes; a repeated call refreshes the panel from
            // mapElement but keeps the original binding.
            if (_element == null)
            {
                _element = mapElement;
                _element.OnElementUpdated += UpdateData;
                _element.OnElementRemoved += CloseMenu;
            }

            SetParameters();
            SetTools(mapElement);

            // Runs as a coroutine because the building branch waits one frame before setting up
            // the timer.
            StartCoroutine(SetBuildingUpgrades(mapElement));

            SetPosition();
        }

        private void SetParameters()
        {
            // The label is driven by a translation key built from the element data's key plus a
            // name suffix.
            _elementName.ConfigElementKey = _element.Data.TranslationKey + ".Name";
            // The cost is rounded to whole units; the energy row is hidden unless the element
            // takes energy, and its value shows two decimals.
            _costText.text = _element.CalculateCosts().ToString("0") + " zł";
            _energyText.transform.parent.gameObject.SetActive(_element.TakesEnergy);
            _energyText.text = _element.EnergyIntake().ToString("0.00") + "MWh";
        }

        private void SetTools(MapElement mapElement)
        {
            // Exact type check, so only an AreaElement itself, and not a subclass, gets the cut
            // button.
            _cutButton.gameObject.SetActive(mapElement.GetType() == typeof(AreaElement));
            _removeButton.gameObject.SetActive(mapElement.CanBeRemoved);

            if (mapElement.CanBeRemoved)
            {
                _removeTooltip.SetMapElement(mapElement);
            }

            // The whole tools row is hidden when neither cutting nor removal applies to this
            // element.
            _toolsContainer.SetActive(_cutButton.isActiveAndEnabled || mapElement.CanBeRemoved);
        }

        private IEnumerator SetBuildingUpgrades(MapElement mapElement)
        {
            if (mapElement.GetType() == typeof(BuildingElement))
            {
                var building = (BuildingElement) mapElement;

                // Next free slot index; each upgrade that is present takes one slot in PV, roof,
                // wall order. Example: a building with only roof and wall gets the roof in slot 0
                // and the wall in slot 1.
                var slot = 0;

                if (building.HasPVUpgrade)
                {
                    upgradeSlots[slot]._upgradeObject.SetActive(true);
                    upgradeSlots[slot]._upgradeNameText.ConfigElementKey = building.PvUpgrade.TranslationKey + ".Name";
                    upgradeSlots[slot]._upgradeImage.sprite = building.PvUpgrade.Icon;
                    upgradeSlots[slot]._tooltip.SetMapElement(building, UITooltipTriggerUpgrade.UpgradeType.PV);
                    slot++;
                }

                if (building.HasRoofUpgrade)
                {
                    upgradeSlots[slot]._upgradeObject.SetActive(true);
                    upgradeSlots[slot]._upgradeNameText.ConfigElementKey =
                        building.RoofUpgrade.TranslationKey + ".Name";
                    upgradeSlots[slot]._upgradeImage.sprite = building.RoofUpgrade.Icon;
                    upgradeSlots[slot]._tooltip.SetMapElement(building, UITooltipTriggerUpgrade.UpgradeType.Roof);
                    slot++;
                }

                if (building.HasWallUpgrade)
                {
                    upgradeSlots[slot]._upgradeObject.SetActive(true);
                    upgradeSlots[slot]._upgradeNameText.ConfigElementKey =
                        building.WallUpgrade.TranslationKey + ".Name";
                    upgradeSlots[slot]._upgradeImage.sprite = building.WallUpgrade.Icon;
                    upgradeSlots[slot]._tooltip.SetMapElement(building, UITooltipTriggerUpgrade.UpgradeType.Wall);
                    slot++;
                }

                // Slots past the last filled one are hidden, so entries left over from a previous
                // refresh disappear.
                _addonsEmpty.SetActive(slot == 0);

                for (int i = slot; i < upgradeSlots.Length; i++)
                {
                    upgradeSlots[i]._upgradeObject.SetActive(false);
                }

                // Waits one frame before SetupTimer, which reads and toggles the slots filled
                // above.
                yield return null;

                SetupTimer(mapElement);
            }
            else
            {
                // Non-building elements have no upgrades, so the whole upgrades area is hidden.
                _addonsEmpty.SetActive(false);
                foreach (var upgradeSlot in upgradeSlots)
                {
                    upgradeSlot._upgradeObject.SetActive(false);
                }

                _upgradesContainer.SetActive(false);
                SetupTimer(mapElement);
            }
        }

        private void SetupTimer(MapElement element)
        {
            // Also shows or hides each upgrade slot's progress bar and remove button as a side
            // effect; returns true when any upgrade is being built.
            var inConstruction = IsBuildingInContruction(element);

            // The element's own construction blocks removal and shows the main progress bar, and
            // it also counts toward needing the timer.
            if (element.InConstruction)
            {
                inConstruction = true;
                _buildTimer.gameObject.SetActive(true);
                _removeButton.interactable = false;
            }
            else
            {
                _buildTimer.gameObject.SetActive(false);
                _removeButton.interactable = true;
            }

            // Attaches to the timer tick while anything is being built and detaches once nothing
            // is; the flag makes each direction safe to repeat.
            if (inConstruction)
            {
                if (_timerSubscribed)
                    return;

                if (_gameTimer == null)
                {
                    // Looked up in the scene on first need and cached for later calls.
                    _gameTimer = FindObjectOfType<GameTimer>();
                }

                    _gameTimer.OnTimerTick += UpdateConstructionTime;
                    _timerSubscribed = true;
            }
            else
            {
                if (!_timerSubscribed)
                    return;

                if (_gameTimer == null)
                {
                    _gameTimer = FindObjectOfType<GameTimer>();
                }


                _gameTimer.OnTimerTick -= UpdateConstructionTime;
                _timerSubscribed = false;
            }
        }

        /// <summary>
        /// Ustawia pozycję menu kontekstowego w miejscu kliknięcia.
        /// </summary>
        private void SetPosition()
        {
            // The first child is the panel that gets moved.
            _menuTransform = (RectTransform) transform.GetChild(0).transform;
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 0 is
            // the minimum corner and index 2 the maximum.
            Vector3[] spawnAreaCorners = new Vector3[4];
            _spawnArea.GetWorldCorners(spawnAreaCorners);
            // The pointer is clamped into the spawn area. Example: for an area spanning x 100 to
            // 900, a pointer at x 950 gives 900 and a pointer at 40 gives 100.
            var xPosition = System.MathF.Max(System.MathF.Min(spawnAreaCorners[2].x, Input.mousePosition.x),
                spawnAreaCorners[0].x);
            var yPosition = System.MathF.Max(System.MathF.Min(spawnAreaCorners[2].y, Input.mousePosition.y),
                spawnAreaCorners[0].y);
            _menuTransform.position = new Vector3(xPosition, yPosition, 0);
        }

        private void UpdateConstructionTime(float currentTime)
        {
            if (_element.InConstruction)
            {
                // The fraction done is 1 minus remaining time over total time. Example: BuildTime
                // 10, finish 50 and current 44 give 1 - 6/10 = 0.4.
                _buildTimer.value = 1 - (_element.ConstructionFinishTime - currentTime) / _element.BuildTime;
            }

            if (_element.GetType() != typeof(BuildingElement))
                return;

            var building = (BuildingElement) _element;

            // Walks the slots in the same PV, roof, wall order used when filling them, so each bar
            // matches its upgrade.
            var slot = 0;
            if (building.HasPVUpgrade)
            {
                if (building.IsPvInConstruction)
                {
                    // An upgrade's total time is area times the per-area build time plus a fixed
                    // delay. Example: roof area 20, per-area time 0.5 and delay 5 give 15; with
                    // finish 100 and current 94 this gives 1 - 6/15 = 0.6.
                    upgradeSlots[slot].ConstructionTime.value = 1 -
                                                                 (building.PvConstructionFinishTime - currentTime) /
                                                                 ((building.RoofArea *
                                                                   building.PvUpgrade.BuildTimeCalculated) +
                                                                  building.PvUpgrade.BuildTimeDelay);
                }

                slot++;
            }

            if (building.HasRoofUpgrade)
            {
                if (building.IsRoofInConstruction)
                {
                    upgradeSlots[slot].ConstructionTime.value = 1 -
                                                                 (building.RoofConstructionFinishTime - currentTime) /
                                                                 ((building.RoofArea *
                                                                   building.RoofUpgrade.BuildTimeCalculated) +
                                                                  building.RoofUpgrade.BuildTimeDelay);
                }

                slot++;
            }

            if (building.IsWallInConstruction)
            {
                upgradeSlots[slot].ConstructionTime.value = 1 -
                                                             (building.WallConstructionFinishTime - currentTime) /
                                                             ((building.WallArea *
                                                               building.WallUpgrade.BuildTimeCalculated) +
                                                              building.WallUpgrade.BuildTimeDelay);
            }
        }

        /// <summary>
        /// Raises OnClose first so listeners can still read Element, then destroys the menu; this
        /// method also handles the element's removal event.
        /// </summary>
        private void CloseMenu()
        {
            OnClose?.Invoke(this);
            Destroy(gameObject);
        }

        private void EnableCutTool()
        {
            // The cast holds because the cut button is shown only for AreaElement.
            FindObjectOfType<ToolSelector>().SelectCutingTool((AreaElement) _element);
            CloseMenu();
        }

        private void RemoveElement()
        {
            // Passing true lets FindObjectOfType return the tool even when its object is inactive.
            FindObjectOfType<DemolishTool>(true).ForceRemoveElement(_element);
            CloseMenu();
        }

        /// <summary>
        /// Maps a visible slot index back to an upgrade type using the gap-free PV, roof, wall
        /// order. Example: a building with PV and wall but no roof has PV in slot 0 and the wall in
        /// slot 1, so index 1 resolves to Wall. An index no case matches leaves the default Roof,
        /// and the menu stays open afterwards.
        /// </summary>
        private void RemoveUpgrade(int index)
        {
            var building = (BuildingElement) _element;
            var type = BuildingUpgradeTool.UpgradeType.Roof;
            switch (index)
            {
                case 0:
                    if (building.HasPVUpgrade)
                    {
                        type = BuildingUpgradeTool.UpgradeType.PV;
                    }
                    else if (building.HasRoofUpgrade)
                    {
                        type = BuildingUpgradeTool.UpgradeType.Roof;
                    }
                    else
                    {
                        type = BuildingUpgradeTool.UpgradeType.Wall;
                    }

                    break;
                case 1:
                    if (!building.HasPVUpgrade)
                    {
                        type = BuildingUpgradeTool.UpgradeType.Wall;
                    }
                    else if (building.HasRoofUpgrade)
                    {
                        type = BuildingUpgradeTool.UpgradeType.Roof;
                    }
                    else
                    {
                        type = BuildingUpgradeTool.UpgradeType.Wall;
                    }

                    break;
                case 2:
                    type = BuildingUpgradeTool.UpgradeType.Wall;
                    break;
            }

            FindObjectOfType<BuildingUpgradeTool>(true).RemoveElementFromBuilding(building, type);
        }

        /// <summary>
        /// Handler for the element's update event; it refreshes text, tools and upgrades but not
        /// the position, so the menu does not jump to the pointer.
        /// </summary>
        private void UpdateData()
        {
            SetParameters();
            SetTools(_element);
            StartCoroutine(SetBuildingUpgrades(_element));
        }

        /// <summary>
        /// The details button stays disabled while the details panel is open, and HideDetails
        /// enables it again.
        /// </summary>
        private void ShowDetails()
        {
            _detailsButton.interactable = false;
            _detailsContainer.SetActive(true);
            // Keys are the element data's translation key plus a suffix, in the same way as in
            // SetParameters.
            _detailsElementName.ConfigElementKey = _element.Data.TranslationKey + ".LongName";
            _description.ConfigElementKey = _element.Data.TranslationKey + ".Description";
            _parameters.ConfigElementKey = _element.Data.CarbonDioxideAbsorbtion.ToString();

        }

        private void HideDetails()
        {
            _detailsButton.interactable = true;
            _detailsContainer.SetActive(false);
        }

        private int GetRemovalCost()
        {
            if (_element.GetType() == typeof(PointElement))
            {
                return Mathf.CeilToInt(_element.Data.DemolishCost);
            }
            else
            {
                return Mathf.CeilToInt(_element.Data.DemolishCost * _element.Size);
            }
        }

        private bool IsBuildingInContruction(MapElement element)
        {
            if (element.GetType() != typeof(BuildingElement))
            {
                return false;
            }

            var building = (BuildingElement) element;

            var isInContruction = false;

            // Same slot walk as in UpdateConstructionTime; an upgrade in progress shows its bar
            // and locks its remove button.
            var slot = 0;
            if (building.HasPVUpgrade)
            {
                if (building.IsPvInConstruction)
                {
                    upgradeSlots[slot].ConstructionTime.gameObject.SetActive(true);
                    upgradeSlots[slot]._removeButton.interactable = false;
                    isInContruction = true;
                }
                else
                {
                    upgradeSlots[slot].ConstructionTime.gameObject.SetActive(false);
                    upgradeSlots[slot]._removeButton.interactable = true;
                }

                slot++;
            }

            if (building.HasRoofUpgrade)
            {
                if (building.IsRoofInConstruction)
                {
                    upgradeSlots[slot].ConstructionTime.gameObject.SetActive(true);
                    upgradeSlots[slot]._removeButton.interactable = false;
                    isInContruction = true;
                }
                else
                {
                    upgradeSlots[slot].ConstructionTime.gameObject.SetActive(false);
                    upgradeSlots[slot]._removeButton.interactable = true;
                }

                slot++;
            }

            if (building.IsWallInConstruction)
            {
                upgradeSlots[slot].ConstructionTime.gameObject.SetActive(true);
                upgradeSlots[slot]._removeButton.interactable = false;
                isInContruction = true;
            }
            else
            {
                upgradeSlots[slot].ConstructionTime.gameObject.SetActive(false);
                upgradeSlots[slot]._removeButton.interactable = true;
            }


            return isInContruction;
        }

        private bool HasItemsOnTop()
        {
            if (_element.GetType() != typeof(AreaElement))
            {
                return false;
            }

            var colisionHelper = _element.GetComponent<AreaColisionHelper>();
            List<MapElement> mapElementItems;
            return colisionHelper.HasElementWhichCantBePlacedOnTag("Ground", out mapElementItems);
        }

        private bool HasGoldForRemoval(int cost)
        {
            if (generalData == null)
            {
                generalData = FindObjectOfType<GeneralData>(true);
            }

            return generalData.HasEnoughMoneyForOperation(cost);
        }

        /// <summary>
        /// One UI slot for an upgrade; the order of elements in the serialized array defines the
        /// order of the slots.
        /// </summary>
        [Serializable] public struct UpgradeSlot
        {
            public GameObject _upgradeObject;
            public Image _upgradeImage;
            public TranslationTextElementScript _upgradeNameText;
            public UITooltipTriggerUpgrade _tooltip;
            public Button _removeButton;
            public Slider ConstructionTime;
        }
    }
}
