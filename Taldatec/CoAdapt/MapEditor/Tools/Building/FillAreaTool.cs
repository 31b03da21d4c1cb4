/*
 * Replaces the type of an area element under the pointer with the SpawningData set through
 * InitializeWithData. Each frame the mouse handler raycasts and CheckIfObjectChanged tracks the
 * hovered AreaElement. A chain of checks then colors the outline: the type must differ, no
 * blocking elements or carving elements under construction may sit on it, gold must suffice, and
 * the area itself must not be under construction. The switch happens only when every check passes
 * and a click arrives. SwitchAreaType swaps the AreaElement component on the same GameObject and
 * defers the map-data, grid and finish updates by the new element's BuildTime.
 */
using Taldatec.CoAdapt.Camera;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.MapEditor.Data;
using System.Collections.Generic;
using UnityEngine;

namespace Taldatec.CoAdapt.MapEditor.Tools.Building
{
    public class FillAreaTool : EditorTool
    {
        /// <summary>
        /// Raised with the current data and the newly hovered area, or with null when the pointer
        /// leaves areas, and only when the hovered object changes.
        /// </summary>
        public delegate void BuildingEvent(SpawningData spawningData, AreaElement areaElement);
        public event BuildingEvent BuildStarted;
        [SerializeField]
        private ObjectHighlighter _objectHighlighter;
        private SpawningData _currentSpawningData;
        private AreaElement _currentElement;
        /// <summary>
        /// Collision helper of _currentElement, refreshed whenever the hovered area changes.
        /// </summary>
        private AreaColisionHelper _areaColisionHelper;
        /// <summary>
        /// Object hit by the previous tap; touch switches only on a second consecutive tap on the
        /// same object.
        /// </summary>
        private GameObject _lastTouchedObject;

        private void OnDisable()
        {
            _objectHighlighter.DisableOutline();
            _currentElement = null;
            _currentSpawningData = null;
        }

        private void Update()
        {
            HandleFillCheckMouse();
        }

        public void InitializeWithData(SpawningData spawningData)
        {
            _currentSpawningData = spawningData;
            _lastTouchedObject = null;
        }

        /// <summary>
        /// Size times BuildCost; for example, Size 50 at BuildCost 2 costs 100. Zero when nothing
        /// is hovered.
        /// </summary>
        protected override float GetOperationCost()
        {
            if (_currentElement == null)
                return 0f;
            return _currentElement.Size * _currentSpawningData.data.BuildCost;
        }

        private void HandleFillCheckMouse()
        {
            if (IsMouseOverUI)
                return;
            GetRaycastedObject(Input.mousePosition, out GameObject raycastedObject);
            CheckIfObjectChanged(raycastedObject);
            // The order matters: IsObjectDifferentType fails on a null element, so the later
            // checks, which dereference the element and its helper, run only over a hovered area.
            // Each later failure repaints the yellow outline red.
            if (IsObjectDifferentType() && CanSwitchObjectType() && CheckMoney() && CheckConstruction())
            {
                CheckForMouseInput();
            }
        }

        private void HandleFillCheckTouch(DigitalRubyShared.GestureRecognizer gesture)
        {
            if (!this.enabled)
                return;
            if (gesture.State == DigitalRubyShared.GestureRecognizerState.Ended && !IsMouseOverUI)
            {
                GetRaycastedObject(new Vector3(_gestureRecognizer.TapRecognizer.TapTouches[0].ScreenX, _gestureRecognizer.TapRecognizer.TapTouches[0].ScreenY), out GameObject raycastedObject);
                CheckIfObjectChanged(raycastedObject);
                if (IsObjectDifferentType() && CanSwitchObjectType() && CheckMoney() && CheckConstruction())
                {
                    // The first tap selects; a second tap on the same object switches.
                    if (_lastTouchedObject != raycastedObject)
                    {
                        _lastTouchedObject = raycastedObject;
                        return;
                    }
                    SwitchAreaType();
                }
            }
        }

        /// <summary>
        /// Returns early while the same object stays hovered, so the event and outline fire once
        /// per change. A hit without an AreaElement clears the selection the same way a miss does.
        /// </summary>
        private void CheckIfObjectChanged(GameObject raycastedObject)
        {
            if (_currentElement != null && _currentElement.gameObject == raycastedObject)
                return;
            if (raycastedObject != null && raycastedObject.TryGetComponent(out AreaElement areaElement))
            {
                _currentElement = areaElement;
                _areaColisionHelper = _currentElement.GetComponent<AreaColisionHelper>();
                BuildStarted?.Invoke(_currentSpawningData, areaElement);
                _objectHighlighter.OutlineObject(_currentElement.gameObject);
                return;
            }
            _currentElement = null;
            _objectHighlighter.DisableOutline();
            BuildStarted?.Invoke(_currentSpawningData, null);
        }

        /// <summary>
        /// Red when the helper reports elements that cannot sit under the target prefab's tag, or a
        /// carving element still under construction on top.
        /// </summary>
        private bool CanSwitchObjectType()
        {
            if (_areaColisionHelper.HasElementWhichCantBePlacedOnTag(_currentSpawningData.TargetPrefab.tag, out List<MapElement> colidedElements))
            {
                _objectHighlighter.SetOutlineColor(OutlineRenderer.OutlineColor.red);
                return false;
            }
            if (_areaColisionHelper.HasCarvingElementInConstructionOnTop())
            {
                _objectHighlighter.SetOutlineColor(OutlineRenderer.OutlineColor.red);
                return false;
            }
            return true;
        }

        private bool CheckMoney()
        {
            if (!HasEnoughGold(GetOperationCost()))
            {
                _objectHighlighter.SetOutlineColor(OutlineRenderer.OutlineColor.red);
                return false;
            }
            else
                return true;
        }
        /// <summary>
        /// Yellow means the area holds other data and can be switched; equal data paints red and
        /// stops the chain.
        /// </summary>
        private bool IsObjectDifferentType()
        {
            if (_currentElement == null)
                return false;
            if (_currentElement.Data != _currentSpawningData.data)
            {
                _objectHighlighter.SetOutlineColor(OutlineRenderer.OutlineColor.yellow);
                return true;
            }
            else
            {
                _objectHighlighter.SetOutlineColor(OutlineRenderer.OutlineColor.red);
                return false;
            }
        }

        private void CheckForMouseInput()
        {
            if (Input.GetMouseButtonDown(0))
            {
                SwitchAreaType();
            }
        }

        /// <summary>
        /// In map data, old data is removed net of carving elements (Size 50 with carving 10
        /// subtracts 40), but the general event subtracts the full Size; the new data is added the
        /// same way. The old AreaElement is destroyed and a new one is added to the same
        /// GameObject. The new one keeps the circuit and takes its materials and tag from the
        /// target prefab. The existence grid updates now and again when BuildTime elapses, and map
        /// data, the log grid and FinishConstruction are queued for that time too.
        /// </summary>
        private void SwitchAreaType()
        {
            var colliderHelper = _currentElement.GetComponent<AreaColisionHelper>();
            float carvingElementsSize = colliderHelper.CarvingElementsSize();
            UpdateMapData(_currentElement.Data, -(_currentElement.Size - carvingElementsSize));
            InvokeEventForGeralDataUpdate(_currentElement.Data, -_currentElement.Size);
            var circuit = _currentElement.Circuit;
            // Captured before _currentElement is nulled so that the new component lands on the
            // same object.
            GameObject gameObjectToDestroy = _currentElement.gameObject;
            Destroy(_currentElement);
            _currentElement = null;
            var element = gameObjectToDestroy.AddComponent<AreaElement>();
            element.SetNewMaterials(_currentSpawningData.TargetPrefab.GetComponent<MeshRenderer>().sharedMaterials);
            element.SetData(_currentSpawningData.data, circuit);
            element.gameObject.tag = _currentSpawningData.TargetPrefab.tag;
            EnqueueTimerOperation(element.BuildTime, UpdateMapData, new System.Tuple<ElementData, float>(element.Data, element.Size - carvingElementsSize));
            EnqueueTimerOperation(element.BuildTime, element.FinishConstruction);
            element.ConstructionFinishTime = element.BuildTime + CurrentTime;
            InvokeEventForGeralDataUpdate(element.Data, element.Size);
            UpdateExistanceGrid(element.GetModifiedCells());
            EnqueueTimerOperation(element.BuildTime, UpdateExistanceGrid, element.GetModifiedCells());
            EnqueueTimerOperation(element.BuildTime, UpdateLogGrid,new System.Tuple<Vector2Int[],ElementData>(element.GetModifiedCellsDiscrete(), element.Data));
            InvokeUsageFinishedEvent();
        }

        /// <summary>
        /// Also paints the outline red when the area is still being built.
        /// </summary>
        private bool CheckConstruction()
        {
            if (_currentElement.InConstruction)
                _objectHighlighter.SetOutlineColor(OutlineRenderer.OutlineColor.red);
            return !_currentElement.InConstruction;
        }
    }
}
