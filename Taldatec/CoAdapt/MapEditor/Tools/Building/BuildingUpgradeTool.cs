/*
 * Applies roof, wall or PV upgrades to buildings picked with the mouse or a tap, using the
 * ElementData set through InitialieWithElement. Each frame HandleSelectionMouse raycasts, outlines
 * any BuildingElement under the cursor and reports it through BuildStarted. CanPlaceUpgrade then
 * grades the placement as 0 (free slot), 1 (replaces a different upgrade) or 2 (blocked), which
 * picks the outline color and decides what PlaceObject does. PlaceObject attaches the upgrade at
 * once and queues map, existence-grid and log-grid updates plus the construction finish on the
 * base class timer. Most paths read _currentData, so it must be set before the tool runs.
 */
using Taldatec.CoAdapt.Camera;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.Extensions;
using System;
using UnityEngine;

namespace Taldatec.CoAdapt.MapEditor.Tools.Building
{
    public class BuildingUpgradeTool : EditorTool
    {
        /// <summary>
        /// Upgrade slot that a data ID maps to. The capitalized names are aliases of the lowercase
        /// ones, and Ground shares the value of pv, so a switch on Ground lands in the pv case.
        /// </summary>
        public enum UpgradeType
        {
            roof,
            wall,
            pv,
            Roof = roof,
            Wall = wall,
            PV = pv,
            Ground = pv
        }
        /// <summary>
        /// Raised with the chosen data, the building under the pointer (null when there is none)
        /// and the slot type, on every hover frame and while the pointer is off buildings.
        /// </summary>
        public delegate void BuildingEvent(ElementData spawningData, BuildingElement areaElement, UpgradeType type);
        public BuildingEvent BuildStarted;
        [SerializeField]
        private ObjectHighlighter _objectHighlighter;
        /// <summary>
        /// Roof IDs with markings
        /// </summary>
        private readonly ID[] ROOF_IDS = new ID[] { ID.House_Roof_full_circle, ID.House_Roof_non_circle, ID.House_Roof_semicircle };
        /// <summary>
        /// Wall IDs with marking
        /// </summary>
        private readonly ID[] WALL_IDS = new ID[] { ID.House_Wall_full_circle, ID.House_Wall_non_circle_first, ID.House_Wall_non_circle_secund, ID.House_Wall_semicircle, ID.House_Side_Panels };
        /// <summary>
        /// The only ID that resolves to the pv slot; an ID absent from PV_ID and both arrays makes
        /// GetUpgradeType throw.
        /// </summary>
        private const ID PV_ID = ID.House_PV;
        /// <summary>
        /// Set by InitialieWithElement and nulled by ClearValues when the tool is disabled.
        /// </summary>
        private ElementData _currentData;
        /// <summary>
        /// Building picked by the previous tap; a touch places only when the same building is
        /// tapped twice in a row.
        /// </summary>
        private BuildingElement _lastElement;
        /// <summary>
        /// Building hit by the latest raycast, or null; GetOperationCost prices against this field
        /// rather than against a passed argument.
        /// </summary>
        private BuildingElement _hoveredElement;

        /// <summary>
        /// Drops the outline and the chosen data when the tool is switched off.
        /// </summary>
        private void OnDisable()
        {
            _objectHighlighter.DisableOutline();
            ClearValues();
        }

        void Update()
        {
            HandleSelectionMouse();
        }

        /// <summary>
        /// Clears _lastElement as well, so after a new selection the first tap on any building only
        /// selects it.
        /// </summary>
        public void InitialieWithElement(ElementData data)
        {
            _currentData = data;
            _lastElement = null;
        }

        /// <summary>
        /// PV pays BuildCost per unit of RoofArea. A roof adds the old roof's DemolishCost per
        /// RoofArea when one exists. A wall prices FullWallArea for the semicircle ID and
        /// ClampedWallArea otherwise, plus demolition of the current wall over WallArea. Example:
        /// BuildCost 5, RoofArea 40 and an existing roof with DemolishCost 2 give 5*40 + 2*40 =
        /// 280.
        /// </summary>
        protected override float GetOperationCost()
        {
            if (_hoveredElement == null)
                return 0f;
            if(_currentData.elementID == PV_ID)
                return _hoveredElement.RoofArea * _currentData.BuildCost;
            else if (Array.Exists(ROOF_IDS, (ID id) => { return id == _currentData.elementID; }))
                return _currentData.BuildCost * _hoveredElement.RoofArea + (_hoveredElement.HasRoofUpgrade? _hoveredElement.RoofData.DemolishCost*_hoveredElement.RoofArea:0);
            else if(Array.Exists(WALL_IDS, (ID id) => { return id == _currentData.elementID; }))
                return _currentData.BuildCost * (_currentData.elementID==ID.House_Wall_semicircle?_hoveredElement.FullWallArea:_hoveredElement.ClampedWallArea) + (_hoveredElement.HasWallUpgrade?_hoveredElement.WallUpgrade.DemolishCost*_hoveredElement.WallArea:0);
            // Reached only for IDs outside every set, which GetUpgradeType would reject anyway.
            return 0f;
        }

        /// <summary>
        /// Runs every frame while enabled and does nothing while the cursor is over UI.
        /// </summary>
        private void HandleSelectionMouse()
        {
            if (IsMouseOverUI)
                return;
            GetRaycastedObject(Input.mousePosition, out GameObject raycastedObject);
            // CheckIfBuilding rewrites _hoveredElement on every call, nulling it on a miss, so
            // cost and status always read the current hover.
            if (CheckIfBuilding(raycastedObject, ref _hoveredElement))
            {
                SwitchCurrentElement(_hoveredElement);
                int canPlace = CanPlaceUpgrade(_hoveredElement);
                // Status 1 paints yellow (replace), 0 green (free), and any other status red.
                _objectHighlighter.SetOutlineColor(canPlace==1?OutlineRenderer.OutlineColor.yellow:canPlace==0?OutlineRenderer.OutlineColor.green:OutlineRenderer.OutlineColor.red);
                // Placement is attempted on the frame the button goes down; status 2 is rejected
                // inside PlaceObject.
                if (SelectionInputRecived)
                    PlaceObject(_hoveredElement, canPlace);
                return;
            }
            else
            {
                _objectHighlighter.DisableOutline();
                // Announced with a null building so listeners can drop the last hover; this
                // repeats every frame the pointer is off buildings.
                BuildStarted?.Invoke(_currentData, null, GetUpgradeType(_currentData.elementID));
            }
        }

        /// <summary>
        /// Touch counterpart that acts only when a gesture ends. It checks enabled itself because
        /// it is not driven by Update, and it casts the ray from the first tap touch.
        /// </summary>
        private void HandleSelectionTouch(DigitalRubyShared.GestureRecognizer gesture)
        {
            if (!this.enabled || IsMouseOverUI)
                return;
            if (gesture.State == DigitalRubyShared.GestureRecognizerState.Ended)
            {
                GetRaycastedObject(new Vector3(_gestureRecognizer.TapRecognizer.TapTouches[0].ScreenX, _gestureRecognizer.TapRecognizer.TapTouches[0].ScreenY), out GameObject raycastedObject);
                if (CheckIfBuilding(raycastedObject, ref _hoveredElement))
                {
                    SwitchCurrentElement(_hoveredElement);
                    int canPlace = CanPlaceUpgrade(_hoveredElement);
                    _objectHighlighter.SetOutlineColor(canPlace == 1 ? OutlineRenderer.OutlineColor.yellow : canPlace == 0 ? OutlineRenderer.OutlineColor.green : OutlineRenderer.OutlineColor.red);
                    // The first tap on a building only selects and colors it; a second tap on the
                    // same building places.
                    if (_hoveredElement != _lastElement)
                    {
                        _lastElement = _hoveredElement;
                        return;
                    }
                    PlaceObject(_hoveredElement, canPlace);
                    return;
                }
                else
                {
                    _objectHighlighter.DisableOutline();
                    BuildStarted?.Invoke(_currentData, null, GetUpgradeType(_currentData.elementID));
                }
            }
        }

        /// <summary>
        /// Resets the ref first, so a miss leaves building null; returns true only when the object
        /// carries a BuildingElement.
        /// </summary>
        private bool CheckIfBuilding(GameObject raycastedMouseObject, ref BuildingElement building)
        {
            building = null;
            if (raycastedMouseObject == null)
                return false;

            return raycastedMouseObject.TryGetComponent(out building);
        }

        /// <summary>
        /// Public removal path for one slot. Areas are passed negated, so map and general data
        /// shrink by the area the upgrade covered, and its cells leave both the existence and the
        /// log grid. The wall case reads building.WallUpgrade before RemoveWallUpgrade runs, while
        /// roof and pv use the data returned by the removal. Other types do nothing.
        /// </summary>
        public void RemoveElementFromBuilding(BuildingElement building, UpgradeType type)
        {
            switch (type)
            {
                case UpgradeType.pv:
                    var pvData = building.RemovePVUpgrade();
                    base.UpdateMapData(pvData, -building.RoofArea);
                    InvokeEventForGeralDataUpdate(pvData, -building.RoofArea);
                    RemoveFromExistanceGrid(building.GetModifiedCells(), pvData);
                    RemoveFromLogGrid(building.GetModifiedCellsDiscrete(), pvData.elementID);
                    break;
                case UpgradeType.roof:
                    var roofUpgrade = building.RemoveRoofUpgrade();
                    UpdateMapData(roofUpgrade, -building.RoofArea);
                    InvokeEventForGeralDataUpdate(roofUpgrade, -building.RoofArea);
                    RemoveFromExistanceGrid(building.GetModifiedCells(), roofUpgrade);
                    RemoveFromLogGrid(building.GetModifiedCellsDiscrete(), roofUpgrade.elementID);
                    break;
                case UpgradeType.wall:
                    UpdateMapData(building.WallUpgrade, -building.WallArea);
                    InvokeEventForGeralDataUpdate(building.WallUpgrade, -building.WallArea);
                    var wallUpgrade = building.RemoveWallUpgrade();
                    RemoveFromExistanceGrid(building.GetModifiedCells(), wallUpgrade);
                    RemoveFromLogGrid(building.GetModifiedCellsDiscrete(), wallUpgrade.elementID);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Status 2 ends here. Status 1 first tears down the differing roof or wall; pv never gets
        /// 1 from CanPlaceUpgrade. The new upgrade and the general data event apply at once, but
        /// map data, grids and the finish call wait for BuildTimeDelay + BuildTimeCalculated *
        /// area. Example: delay 3, per-unit time 0.5 and RoofArea 40 give 23, and with CurrentTime
        /// 100 the finish time is 123.
        /// </summary>
        private void PlaceObject(BuildingElement building, int status)
        {
            if (status == 2)
                return;
            if (status == 1)
            {
                //Removal of existing construction
                switch (GetUpgradeType(_currentData.elementID))
                {
                    case UpgradeType.roof:
                        {
                            // In this replacement path only the existence grid is cleared, not the
                            // log grid.
                            var data = building.RemoveRoofUpgrade(false);
                            InvokeEventForGeralDataUpdate(data, -building.RoofArea);
                            UpdateMapData(data, -building.RoofArea);
                            RemoveFromExistanceGrid(building.GetModifiedCells(), data);
                        }
                        break;
                    case UpgradeType.wall:
                        // Wall data is read before removal, in the same order as in
                        // RemoveElementFromBuilding.
                        UpdateMapData(building.WallUpgrade, -building.WallArea);
                        InvokeEventForGeralDataUpdate(building.WallUpgrade, -building.WallArea);
                        var toRemove = building.RemoveWallUpgrade(false);
                        RemoveFromExistanceGrid(building.GetModifiedCells(), toRemove);
                        break;
                    default:
                        break;
                }
            }
            //Start new construction
            switch (GetUpgradeType(_currentData.elementID))
            {
                case UpgradeType.pv:
                    building.AddPVUpgrade(_currentData);
                    // The stored finish time is absolute (duration plus CurrentTime), while the
                    // queued operations take the relative duration.
                    building.PvConstructionFinishTime = _currentData.BuildTimeDelay + _currentData.BuildTimeCalculated * building.RoofArea + CurrentTime;
                    this.EnqueueTimerOperation(_currentData.BuildTimeDelay + _currentData.BuildTimeCalculated * building.RoofArea, base.UpdateMapData, new System.Tuple<ElementData, float>(_currentData, building.RoofArea));
                    InvokeEventForGeralDataUpdate(_currentData, building.RoofArea);
                    this.EnqueueTimerOperation(_currentData.BuildTimeDelay + _currentData.BuildTimeCalculated * building.RoofArea, base.AddToExistanceGrid, new System.Tuple<UnityEngine.Vector2Int[], ElementData>(building.GetModifiedCells(), _currentData));
                    this.EnqueueTimerOperation(_currentData.BuildTimeDelay + _currentData.BuildTimeCalculated * building.RoofArea, base.UpdateLogGrid, new System.Tuple<UnityEngine.Vector2Int[], ElementData>(building.GetModifiedCellsDiscrete(), _currentData));
                    this.EnqueueTimerOperation(_currentData.BuildTimeDelay + _currentData.BuildTimeCalculated * building.RoofArea, building.FinishPvConstruction);
                    break;
                case UpgradeType.roof:
                    building.AddRoofUpgrade(_currentData);
                    building.RoofConstructionFinishTime = _currentData.BuildTimeDelay + _currentData.BuildTimeCalculated * building.RoofArea + CurrentTime;
                    this.EnqueueTimerOperation(_currentData.BuildTimeDelay + _currentData.BuildTimeCalculated * building.RoofArea, base.UpdateMapData, new System.Tuple<ElementData, float>(_currentData, building.RoofArea));
                    InvokeEventForGeralDataUpdate(_currentData, building.RoofArea);
                    this.EnqueueTimerOperation(_currentData.BuildTimeDelay + _currentData.BuildTimeCalculated * building.RoofArea, base.AddToExistanceGrid, new System.Tuple<UnityEngine.Vector2Int[], ElementData>(building.GetModifiedCells(), _currentData));
                    this.EnqueueTimerOperation(_currentData.BuildTimeDelay + _currentData.BuildTimeCalculated * building.RoofArea, base.UpdateLogGrid,new System.Tuple<UnityEngine.Vector2Int[],ElementData>(building.GetModifiedCellsDiscrete(),_currentData));
                    this.EnqueueTimerOperation(_currentData.BuildTimeDelay + _currentData.BuildTimeCalculated * building.RoofArea, building.FinishRoofConstruction);
                    break;
                case UpgradeType.wall:
                    building.AddWallUpgrade(_currentData);
                    building.WallConstructionFinishTime = _currentData.BuildTimeDelay + _currentData.BuildTimeCalculated * building.WallArea + CurrentTime;
                    this.EnqueueTimerOperation(_currentData.BuildTimeDelay + _currentData.BuildTimeCalculated * building.WallArea, base.UpdateMapData, new System.Tuple<ElementData, float>(_currentData, building.WallArea));
                    InvokeEventForGeralDataUpdate(_currentData, building.WallArea);
                    this.EnqueueTimerOperation(_currentData.BuildTimeDelay + _currentData.BuildTimeCalculated * building.WallArea, base.AddToExistanceGrid, new System.Tuple<UnityEngine.Vector2Int[], ElementData>(building.GetModifiedCells(), _currentData));
                    this.EnqueueTimerOperation(_currentData.BuildTimeDelay + _currentData.BuildTimeCalculated * building.WallArea, base.UpdateLogGrid, new System.Tuple<UnityEngine.Vector2Int[], ElementData>(building.GetModifiedCellsDiscrete(), _currentData));
                    this.EnqueueTimerOperation(_currentData.BuildTimeDelay + _currentData.BuildTimeCalculated * building.WallArea, building.FinishWallConstrucion);
                    break;
            }
            // Signals the base class after each placement that gets past status 2.
            InvokeUsageFinishedEvent();
        }

        /// <summary>
        /// Outlines the building and announces it as the current target with the slot type of the
        /// chosen data.
        /// </summary>
        private void SwitchCurrentElement(BuildingElement buildingElement)
        {
            SetHighlightMesh(buildingElement);
            BuildStarted?.Invoke(_currentData, buildingElement, GetUpgradeType(_currentData.elementID));
        }

        private void SetHighlightMesh(MapElement element)
        {
            _objectHighlighter.OutlineObject(element.gameObject);
        }
        /// <summary>
        /// PV is tested first, then roof, then wall; an ID in none of them throws
        /// InvalidOperationException.
        /// </summary>
        private UpgradeType GetUpgradeType(ID iD)
        {
            if (iD == ID.House_PV)
                return UpgradeType.pv;
            else if (Array.Exists(ROOF_IDS, (ID id) => { return id == iD; }))
                return UpgradeType.roof;
            else if (Array.Exists(WALL_IDS, (ID id) => { return id == iD; }))
                return UpgradeType.wall;
            throw new System.InvalidOperationException("Trying to upgrade building with element which is not upgrade type");
        }

        /// <summary>
        /// Returns 0 for an empty slot, 1 for a slot holding a different finished upgrade and 2
        /// when blocked, recording the reason through BlockReason. The reason is reset to none
        /// first, so a passing check does not keep an old reason. Gold is checked before slot
        /// state, so lacking gold outranks every other reason. An existing PV always blocks, so PV
        /// never yields 1.
        /// </summary>
        private int CanPlaceUpgrade(BuildingElement mapElement)
        {
            base.BlockReason(ActionBlockedReasonKey.none);
            if (!HasEnoughGold(GetOperationCost()))
            {
                base.BlockReason(ActionBlockedReasonKey.NotEnoughGold);
                return 2;
            }
            if (_currentData.elementID == PV_ID)
            {
                if (!mapElement.HasPVUpgrade)
                    return 0;
                base.BlockReason(ActionBlockedReasonKey.EqualObjectDetected);
                return 2;
            }
            else if (Array.Exists(ROOF_IDS, (ID id) => { return id == _currentData.elementID; }))
            {
                if (!mapElement.HasRoofUpgrade)
                    return 0;
                // A roof with the same ID as the present one is blocked even while that roof is
                // still under construction.
                if (mapElement.GetRoofID == _currentData.elementID)
                {
                    base.BlockReason(ActionBlockedReasonKey.EqualObjectDetected);
                    return 2;
                }
                // A different roof can replace the existing one only after that roof's
                // construction has finished.
                if (!mapElement.IsRoofInConstruction)
                    return 1;
                base.BlockReason(ActionBlockedReasonKey.UnderConstruction);
                return 2;
            } else if(Array.Exists(WALL_IDS, (ID id) => { return id == _currentData.elementID; }))
            {
                if (!mapElement.HasWallUpgrade)
                    return 0;
                if (mapElement.GetWallID == _currentData.elementID)
                {
                    BlockReason(ActionBlockedReasonKey.EqualObjectDetected);
                    return 2;
                }
                if (!mapElement.IsWallInConstruction)
                    return 1;
                base.BlockReason(ActionBlockedReasonKey.UnderConstruction);
                return 2;
            }
            // IDs outside every set count as free.
            return 0;
        }
        private void ClearValues()
        {
            _currentData = null;
        }
        /// <summary>
        /// True only on the frame the left mouse button goes down, so holding it places once.
        /// </summary>
        private bool SelectionInputRecived { get => Input.GetMouseButtonDown(0); }
    }
}
