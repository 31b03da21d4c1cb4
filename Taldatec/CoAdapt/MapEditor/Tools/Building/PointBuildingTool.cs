/*
 * Places point elements on the map from a SpawningData. InitializeWithElement spawns a preview and
 * sets a per-frame handler that follows the mouse, checks collisions and area tags, and broadcasts
 * the position. Pressing the left button switches to a rotation handler driven by horizontal drag.
 * Releasing the button fixes the yaw and places the element if the spot was valid. PlaceObject
 * spawns the target prefab, defers its map, grid and construction-finish updates by its build
 * time, and registers it with the areas beneath it. The tool stays armed while the cost is still
 * affordable.
 */
using DigitalRubyShared;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.Costs;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.Extensions;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapEditor.Gestures;
using System;
using UnityEngine;

namespace Taldatec.CoAdapt.MapEditor.Tools.Building
{
    public class PointBuildingTool : EditorTool
    {
        public delegate void BuildingEvent(SpawningData spawningData, Vector3 position, bool canBuild);
        public delegate void ToolInitEvent();

        public BuildingEvent BuildPositionBroadcast;
        public ToolInitEvent OnToolInit;

        [SerializeField]
        private Transform _buildingParent;
    
        /// <summary>
        /// Active element being placed; null when nothing is selected.
        /// </summary>
        private SpawningData _currentElement;
        private ObjectPreview _spawnedElementPreview;

        /// <summary>
        /// Result of the last HandleCollisionCheck; the rotation state never rechecks, so the
        /// release decision uses the last position frame.
        /// </summary>
        private bool _isColliding;

        /// <summary>
        /// Screen point where the rotating drag began; only its x is used.
        /// </summary>
        private Vector2 _pressPoint;
        /// <summary>
        /// Accumulated yaw in degrees from RotatePreview steps and finished drags; reset by
        /// ClearPreview and InitializeWithElement but not by Clear.
        /// </summary>
        private float _currentYRotation;

        /// <summary>
        /// Either PositionStateHandler or RotationStateHandler; null until the first
        /// InitializeWithElement, so Update does nothing before then.
        /// </summary>
        private StateHandler onHandleState;
        private delegate void StateHandler();

        private void OnDisable()
        {
            Clear();
        }

        private void Update()
        {
            onHandleState?.Invoke();
        }

        public void Clear()
        {
            _currentElement = null;
            if (_spawnedElementPreview != null)
            {
                Destroy(_spawnedElementPreview.gameObject);
            }
            _spawnedElementPreview = null;
        }

        public void ClearPreview()
        {
            if(_spawnedElementPreview != null)
            {
                Destroy(_spawnedElementPreview.gameObject);
            }
            _spawnedElementPreview = null;
            _currentYRotation = 0;
        }

        /// <summary>
        /// Switching to a different SpawningData clears the old one first; passing the active one
        /// again leaves it set, so CheckIfCleared throws unless Clear ran before.
        /// </summary>
        public void InitializeWithElement(SpawningData elementToSpawn)
        {
            ClearPreviousIfDifferent(elementToSpawn);
            CheckIfCleared();

            _currentElement = elementToSpawn;
            // The preview shares _buildingParent with the elements PlaceObject creates.
            GameObject instantiatedElement = Instantiate(_currentElement.previewPrefab, _buildingParent);
            _spawnedElementPreview = instantiatedElement.GetComponent<ObjectPreview>();
            onHandleState = PositionStateHandler;
            _currentYRotation = 0;
            if (OnToolInit != null)
                OnToolInit();

        }

        /// <summary>
        /// Needs an initialized element, since it reads the active data's BuildCost.
        /// </summary>
        protected override float GetOperationCost()
        {
            return _currentElement.data.BuildCost;
        }

        private void ClearPreviousIfDifferent(SpawningData spawningData)
        {
            if (spawningData != _currentElement)
            {
                if(_spawnedElementPreview != null)
                    Destroy(_spawnedElementPreview.gameObject);
                ClearValues();
            }
        }

        private void PositionStateHandler()
        {
            PositionStateHandlerMouse();
        }

        /// <summary>
        /// Handles Desktop
        /// </summary>
        private void PositionStateHandlerMouse()
        {
            //this prevents dragging on UI to invoke collision check
            //and then after release of the dragging on UI will move the content of the UI
            if (IsMouseOverUI) return;

            GetObjectPosition(out Vector3 objectPosition);

            // The position is seeded from the preview and handed by reference to the raycast
            // helper.
            GetRaycastedScreenPointPosition(Input.mousePosition, ref objectPosition);

            MovePreviewToRaycastedPosition(objectPosition);
            HandleCollisionCheck();

            // Runs after the collision test so a press on this frame starts rotating with a
            // current _isColliding.
            CheckForStartMouseDrag();

            //send event we want to update transform of building tool
            BuildPositionBroadcast?.Invoke(_currentElement, objectPosition, !_isColliding);

        }

        /// <summary>
        /// Handles Mobile
        /// </summary>
        private void PositionStateHandlerTouch()
        {
            if (!enabled)
            {
                return;
            }

            if (_gestureRecognizer.TapRecognizer.State == GestureRecognizerState.Ended && !IsMouseOverUI)
            {
                //delete preview because we dont want that position to count in mobile
                ClearPreview();

                GameObject instantiatedElement = Instantiate(_currentElement.previewPrefab, _buildingParent);
                _spawnedElementPreview = instantiatedElement.GetComponent<ObjectPreview>();

                GetObjectPosition(out Vector3 objectPosition);
                GetRaycastedScreenPointPosition(new Vector3(_gestureRecognizer.TapRecognizer.TapTouches[0].ScreenX, _gestureRecognizer.TapRecognizer.TapTouches[0].ScreenY), ref objectPosition);

                MovePreviewToRaycastedPosition(objectPosition);
                HandleCollisionCheck();

                //send event we want to update transform of building tool
                BuildPositionBroadcast?.Invoke(_currentElement, objectPosition, !_isColliding);
            }
        }
    
        public void RotatePreview()
        {
            // Each call adds a fixed 30 degrees to the absolute yaw, so three calls give 90.
            float rotation = 30f;
            _currentYRotation += rotation;
            _spawnedElementPreview.transform.rotation = Quaternion.Euler(0, _currentYRotation, 0);
        }

        private void RotationStateHandler()
        {
            CalculateRotation();
            CheckForEndMouseDrag();
        }

        private void GetObjectPosition(out Vector3 pos)
        {
            pos = _spawnedElementPreview.transform.position;
        }

        private void MovePreviewToRaycastedPosition(Vector3 position)
        {
            _spawnedElementPreview.transform.position = position;
        }

        /// <summary>
        /// Checks if we are colliding with something and marks the preview accordingly
        /// </summary>
        private void HandleCollisionCheck()
        {
            BlockReason(ActionBlockedReasonKey.none);
            // Radius is half the element size: size 4 tests a sphere of radius 2 against
            // collisionMask.
            _isColliding = Physics.CheckSphere(_spawnedElementPreview.transform.position, _currentElement.data.size / 2f,
                                                 _currentElement.collisionMask);

            if (!_isColliding)
            {
                // A thin probe 0.2 wide and 4 tall (half extents 0.1, 2, 0.1) collects whatever
                // lies under the preview's centre on the area layer.
                Collider[] objectsUnder = Physics.OverlapBox(_spawnedElementPreview.transform.position, new Vector3(0.1f, 2, 0.1f), Quaternion.identity,
                                                            (int)LayerMaskBase.AreaElementLayerMask);

                Collider[] areaOnly = Array.FindAll(objectsUnder, objectU => objectU.TryGetComponent(out AreaElement element));

                // Blocked when nothing is under the preview, when no hit is an AreaElement and the
                // first hit's tag is not allowed, or when any area's tag is not allowed; with
                // AllowedTags ["Grass"], a "Grass" area plus a "Water" area blocks.
                _isColliding = objectsUnder.Length == 0 ||
                               (areaOnly.Length == 0 && !Array.Exists(_currentElement.AllowedTags, tag => objectsUnder[0].CompareTag(tag))) ||
                               Array.Exists(areaOnly, area => !Array.Exists(_currentElement.AllowedTags, tag => area.gameObject.CompareTag(tag)));

                if (_isColliding)
                {
                    BlockReason(ActionBlockedReasonKey.WrongLayer);
                }
            }
            else
            {
                BlockReason(ActionBlockedReasonKey.CollisionDetected);
            }

            // The preview shows the final verdict from either branch.
            _spawnedElementPreview.SetAvailable(!_isColliding);

        }

        private float CalculateRotation()
        {

            // Pixels of horizontal drag become degrees: press at x 500, now at 440, stored yaw 30
            // gives 60 + 30 = 90.
            float distance = _pressPoint.x - Input.mousePosition.x;
            _spawnedElementPreview.transform.rotation = Quaternion.Euler(0, distance + _currentYRotation, 0);
            return distance + _currentYRotation;
        }

        /// <summary>
        /// Checks for first pressing mouse button
        /// </summary>
        private void CheckForStartMouseDrag()
        {
            if (Input.GetMouseButtonDown(0))
            {
                _pressPoint = Input.mousePosition;
                // From now on the position and collision result stay frozen until release.
                onHandleState = RotationStateHandler;
            }
        }

        /// <summary>
        /// Checks for end press of button to end rotating, or to build
        /// </summary>
        private void CheckForEndMouseDrag()
        {
            if (Input.GetMouseButtonUp(0))
            {
                // Folds the drag into the stored yaw so the next drag or RotatePreview continues
                // from it.
                _currentYRotation = CalculateRotation();
                if (!_isColliding)
                {
                    PlaceObject();
                }
                // Returns to following the mouse whether or not anything was placed.
                onHandleState = PositionStateHandler;
            }
        }

        public void PlaceObject()
        {
            if (_isColliding) return;
            MapElement element = Instantiate(_currentElement.TargetPrefab, _spawnedElementPreview.transform.position,
                                             _spawnedElementPreview.transform.rotation, _buildingParent).GetComponent<MapElement>();

            // Map data, existence grid, log grid and FinishConstruction all run after BuildTime
            // through the timer queue, while the general data event fires immediately.
            EnqueueTimerOperation(element.BuildTime, UpdateMapData, new Tuple<ElementData, float>(element.Data, element.Size));
            InvokeEventForGeralDataUpdate(element.Data, element.Size);

            ((PointElement)element).SetPositionAndRotation(element.transform.position.ConvertToFlat2(), _currentYRotation);
            EnqueueTimerOperation(element.BuildTime, AddToExistanceGrid, new Tuple<Vector2Int[], ElementData>(element.GetModifiedCells(), element.Data));
            EnqueueTimerOperation(element.BuildTime, UpdateLogGrid, new Tuple<Vector2Int[], ElementData>(element.GetModifiedCellsDiscrete(), element.Data));
            EnqueueTimerOperation(element.BuildTime, element.FinishConstruction, null);
            // Finish time is the current time plus the build time, the same delay given to the
            // queued operations.
            element.ConstructionFinishTime = element.BuildTime + CurrentTime;

            // Areas learn about the element right away, not after the build time.
            AddToCollisionHelper(element);

            // While another placement is affordable, the same element and preview stay active for
            // the next one.
            if (HasEnoughGold(_currentElement.data.BuildCost))
            {
                return;
            }
            // Otherwise the preview is destroyed, both fields are nulled and listeners are told
            // the tool's use has ended.
            Clear();
            ClearValues();

            InvokeUsageFinishedEvent();
        }

        private void AddToCollisionHelper(MapElement element)
        {
            // A 2 by 100 by 2 box around the element's position reaches areas far above or below
            // it, and each helper found fires its own modified event.
            foreach (var obj in Physics.OverlapBox(element.Position, new Vector3(1f, 50, 1f), Quaternion.identity, (int)LayerMaskBase.AreaElementLayerMask))
            {
                if (obj.TryGetComponent(out AreaColisionHelper helper))
                {
                    helper.AddElementOnTop(element);
                }
            }
        }

        private void ClearValues()
        {
            // Only nulls the fields and destroys nothing, so callers destroy the preview first.
            _spawnedElementPreview = null;
            _currentElement = null;
        }

        private void CheckIfCleared()
        {
            if (_currentElement != null)
                throw new InvalidOperationException("You cannot initialize placing point object before clearing previous one");

            if (_spawnedElementPreview != null)
                throw new InvalidOperationException("You cannot initialize placing point object before clearing previous one");

        }

    }
}
