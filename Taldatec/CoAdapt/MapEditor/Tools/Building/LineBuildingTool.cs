/*
 * Lets the user lay a straight line element in two phases: first a start point is fixed, then an
 * end point is dragged, with a LineArrow preview that is checked again every frame. Each frame the
 * cursor position is snapped toward nearby elements and held to a minimum length. It is then
 * written to the preview and checked for collisions, allowed surface tags, construction state and
 * gold, after which mouse input either moves to the next phase, places the line or restarts it.
 * Placing instantiates the element, shapes the terrain under it and schedules grid and map-data
 * updates on the timer queue. A carving path cuts a rectangle under the line out of the area
 * meshes beneath with DynamicMeshCutter plane cuts and merges the leftover pieces back into areas.
 * _currentElement and _lineArrow are the shared state: InitializeWithElement sets both, and Clear
 * or ClearValues must run before it is called again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicMeshCutter;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.Extensions;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapEditor.Data.MapElements;
using UnityEngine;

namespace Taldatec.CoAdapt.MapEditor.Tools.Building
{
    public class LineBuildingTool : EditorTool
    {
        /// <summary>
        /// These IDs pick the per-type branches: a hedge counts as placed on top (IsPlacedOnTop), a
        /// ditch or perennial counts as a hole (IsHole), and any other ID takes the default branch
        /// in the collision checks and in terrain hole generation.
        /// </summary>
        const ID HEDGE_ID = ID.Hedge;
        const ID DITCH_ID = ID.Ditch;
        const ID PERENNIAL_ID = ID.Perennial;
        /// <summary>
        /// BuildingEvent carries the element being built, and LineEvent carries the endpoint
        /// currently being moved and whether the line could be built there.
        /// </summary>
        public delegate void BuildingEvent(SpawningData spawningData);
        public delegate void LineEvent(Vector3 position, bool canBuild);

        /// <summary>
        /// Raised from InitializeWithElement, and again when a release over a blocked line sends
        /// the tool back to picking a start point.
        /// </summary>
        public LineBuildingTool.BuildingEvent BuildingStarted;
        /// <summary>
        /// StartPositionBroadcast fires every frame while the start is being chosen,
        /// EndPositionBroadcast every frame while the end is being dragged, never both in one
        /// frame.
        /// </summary>
        public LineBuildingTool.LineEvent StartPositionBroadcast;
        public LineBuildingTool.LineEvent EndPositionBroadcast;

        [SerializeField]
        private Transform _buildingParent;

        /// <summary>
        /// Replaced in InitializeWithElement by an instance of the element's preview prefab and
        /// destroyed in Clear; every position, orientation, centre and half size used by the checks
        /// and the carving is read from it.
        /// </summary>
        [SerializeField]
        LineArrow _lineArrow;
        [SerializeField]
        TerrainHoleGenerator _terrainHoleGenerator;


        /// <summary>
        /// Both properties read _currentElement, so they may only be used while an element is set;
        /// a null element makes them throw.
        /// </summary>
        bool IsPlacedOnTop => _currentElement.data.elementID == HEDGE_ID;
        bool IsHole => _currentElement.data.elementID == DITCH_ID ||
            _currentElement.data.elementID == PERENNIAL_ID;

        /// <summary>
        /// The element being placed; null means the tool is idle, which is what CheckIfCleared
        /// demands before a new element and what Clear uses to decide whether a preview exists.
        /// </summary>
        SpawningData _currentElement;
        /// <summary>
        /// True while the first click is pending and the cursor moves the start point; false while
        /// the end point is being dragged.
        /// </summary>
        bool _isSelectingStart;

        /// <summary>
        /// Disabling the component destroys the preview and drops the element, so re-enabling needs
        /// a new InitializeWithElement.
        /// </summary>
        void OnDisable()
        {
            Clear();
        }

        /// <summary>
        /// The early return makes a second call do nothing; unlike ClearValues this also destroys
        /// the preview arrow's GameObject.
        /// </summary>
        public void Clear()
        {
            if (_currentElement == null)
            {
                return;
            }
            Destroy(_lineArrow.gameObject);
            _currentElement = null;
        }

        /// <summary>
        /// Goes back to start selection and moves the arrow's start point to the world origin, but
        /// keeps the element and the arrow alive.
        /// </summary>
        public void ClearPreview()
        {
            _isSelectingStart = true;
            _lineArrow.SetStartPoint(Vector3.zero);
        }

        /// <summary>
        /// Unity calls Update only on enabled components, and the per-frame steps read
        /// _currentElement and _lineArrow, so InitializeWithElement has to run before the component
        /// is enabled.
        /// </summary>
        void Update()
        {
            HandlePositionPlacingMouse();
        }


        /// <summary>
        /// Throws InvalidOperationException through CheckIfCleared if the previous element was not
        /// cleared; the preview prefab must carry a LineArrow component, and BuildingStarted is
        /// raised only after the arrow exists.
        /// </summary>
        public void InitializeWithElement(SpawningData elementToSpawn)
        {
            CheckIfCleared();
            _currentElement = elementToSpawn;
            _isSelectingStart = true;
            _lineArrow = Instantiate(elementToSpawn.previewPrefab).GetComponent<LineArrow>();
            BuildingStarted?.Invoke(elementToSpawn);
        }

        /// <summary>
        /// Cost is line length times BuildCost per unit: start (0,0,0) and end (3,0,4) give
        /// distance 5, and with BuildCost 2 the cost is 10.
        /// </summary>
        protected override float GetOperationCost()
        {
            return Vector3.Distance(_lineArrow.StartPosition, _lineArrow.EndPosition) * _currentElement.data.BuildCost;
        }

        /// <summary>
        /// Same sequence as a valid mouse release in CheckForMouseInput, but without the collision
        /// or gold checks; ClearValues leaves the preview arrow in place.
        /// </summary>
        public void PlaceObject()
        {
            TryPlacingElement();
            InvokeUsageFinishedEvent();
            ClearValues();
        }

        /// <summary>
        /// The order matters: the position starts as the arrow's current start and is passed by ref
        /// to GetRaycastedScreenPointPosition, then snapped and length-limited. SetPreviewPosition
        /// must come before CheckCollision because the collision and gold checks read the arrow,
        /// not the local position. Input handling comes before the broadcast, so the broadcast
        /// already reflects a phase change made by this frame's click.
        /// </summary>
        private void HandlePositionPlacingMouse()
        {
            if (IsMouseOverUI) { return; }

            _lineArrow.GetStartPosition(out var position);
            GetRaycastedScreenPointPosition(Input.mousePosition, ref position);
            CheckIfPullingElementNearby(ref position);
            CheckDistanceGreaterThanMin(ref position);
            SetPreviewPosition(position);
            CheckCollision(out var canBuild);
            CheckIfHaveEnoughMoney(ref canBuild);
            CheckForMouseInput(canBuild);
            BroadcastLinePosition(canBuild);
        }

        private void HandlePositionPlacingTouch()
        {
            if (!enabled) { return; }
            if (_gestureRecognizer.TapRecognizer.State == DigitalRubyShared.GestureRecognizerState.Ended && !IsMouseOverUI)
            {
                _lineArrow.GetStartPosition(out var position);
                GetRaycastedScreenPointPosition(
                    new Vector3(
                        _gestureRecognizer.TapRecognizer.TapTouches[0].ScreenX,
                        _gestureRecognizer.TapRecognizer.TapTouches[0].ScreenY
                    ),
                    ref position
                );
                CheckIfPullingElementNearby(ref position);
                CheckDistanceGreaterThanMin(ref position);
                SetPreviewPosition(position);
                CheckCollision(out var canBuild);
                CheckIfHaveEnoughMoney(ref canBuild);
                BroadcastLinePosition(canBuild);
                CheckForTouchInput(canBuild);
            }
        }

        /// <summary>
        /// Only the endpoint of the current phase moves, so while the start is chosen the end point
        /// keeps its last value.
        /// </summary>
        private void SetPreviewPosition(Vector3 position)
        {
            if (_isSelectingStart)
            {
                _lineArrow.SetStartPoint(position);
            }
            else
            {
                _lineArrow.SetEndPoint(position);
            }
        }

        /// <summary>
        /// A press while choosing the start fixes it, and the return keeps that frame from also
        /// being treated as a release. A release while dragging either places the line and clears
        /// the element, or, when the line is blocked, returns to start selection and raises
        /// BuildingStarted again with the same element.
        /// </summary>
        private void CheckForMouseInput(bool canPlaceLine)
        {
            if (_isSelectingStart && Input.GetMouseButtonDown(0))
            {
                {
                    _isSelectingStart = false;
                    return;
                }
            }
            if (!_isSelectingStart && Input.GetMouseButtonUp(0))
            {
                if (canPlaceLine)
                {
                    TryPlacingElement();
                    InvokeUsageFinishedEvent();
                    ClearValues();
                }
                else
                {
                    _isSelectingStart = true;
                    BuildingStarted?.Invoke(_currentElement);
                }
            }
        }

        private void CheckForTouchInput(bool canPlaceLine)
        {
            if (_isSelectingStart)
            {
                {
                    _isSelectingStart = false;
                    return;
                }
            }
            if (!_isSelectingStart)
            {
            }
        }

        /// <summary>
        /// Sends the arrow's stored endpoint rather than the cursor position, so snapping and the
        /// minimum-length collapse are already applied.
        /// </summary>
        private void BroadcastLinePosition(bool canBuild)
        {
            if (_isSelectingStart)
            {
                StartPositionBroadcast?.Invoke(_lineArrow.StartPosition, canBuild);
            }
            else
            {
                EndPositionBroadcast?.Invoke(_lineArrow.EndPosition, canBuild);
            }
        }

        /// <summary>
        /// While dragging, an end closer to the start than data.size is collapsed onto the start.
        /// With size 2 and start (0,0,0), a cursor at (1.5,0,0) gives end = start, while (2.5,0,0)
        /// is kept. The zero-length line is then blocked by CheckCollision.
        /// </summary>
        private void CheckDistanceGreaterThanMin(ref Vector3 position)
        {
            if (_isSelectingStart)
            {
                return;
            }
            if (Vector3.Distance(position, _lineArrow.StartPosition) < _currentElement.data.size)
            {
                position = _lineArrow.StartPosition;
            }
        }

        /// <summary>
        /// The block reason is reset first so that a reason from the previous frame does not stay
        /// on a valid line. The start phase probes only the start point; the end phase probes a box
        /// along the whole arrow.
        /// </summary>
        private void CheckCollision(out bool canPlaceLine)
        {
            BlockReason(ActionBlockedReasonKey.none);
            //broke down to checking start and end points because LineArrow model is stretched weirdly
            //and with layermask didnt catch collisions
            if (_isSelectingStart)
            {
                {
                    // A sphere of radius 0.001 acts as a point test against the element's
                    // collision mask; any hit blocks with CollisionDetected.
                    canPlaceLine = !Physics.CheckSphere(_lineArrow.StartPosition, 0.001f, _currentElement.collisionMask);
                    if (canPlaceLine)
                    {
                        // Collects the area colliders under the start point; for a hedge, each of
                        // them must carry one of the element's AllowedTags, and a single other tag
                        // blocks with WrongLayer.
                        var hits = Physics.OverlapSphere(_lineArrow.StartPosition, 0.001f, (int)LayerMaskBase.AreaElementLayerMask);
                        if (IsPlacedOnTop)
                        {
                            if (Array.Exists(hits, hit => !Array.Exists(_currentElement.AllowedTags, tag => hit.gameObject.CompareTag(tag))))
                            {
                                canPlaceLine = false;
                                BlockReason(ActionBlockedReasonKey.WrongLayer);
                            }
                        }
                        else
                        {
                            // Array.Find returns the first collider that is under construction or
                            // has a disallowed tag, or null, which Unity's implicit bool turns
                            // into false. The lambda assigns inConstruction on every test, so
                            // after a match it holds the value for the matched collider and the
                            // reason fits that collider.
                            bool inConstruction = false;
                            if (Array.Find(hits, hit =>
                            (inConstruction = hit.TryGetComponent<AreaElement>(out var element) && element.InConstruction) || !Array.Exists(_currentElement.AllowedTags, tag => hit.gameObject.CompareTag(tag))))
                            {
                                canPlaceLine = false;
                                BlockReason(inConstruction ? ActionBlockedReasonKey.ParentUnderConstruction : ActionBlockedReasonKey.WrongLayer);
                            }
                        }
                    }
                    else
                    {
                        BlockReason(ActionBlockedReasonKey.CollisionDetected);
                    }
                }
            }
            else
            {
                // Lines shorter than data.size are blocked without setting a reason, so the reason
                // stays none.
                if (Vector3.Distance(_lineArrow.StartPosition, _lineArrow.EndPosition) < _currentElement.data.size)
                {
                    canPlaceLine = false;
                }
                else
                {
                    // The box follows the arrow but its half size is raised by 200 on Y, so
                    // anything in the collision mask far above or below the line blocks it.
                    canPlaceLine = !Physics.CheckBox(
                        _lineArrow.Center,
                        _lineArrow.HalfSize + Vector3.up * 200,
                        _lineArrow.Orientation,
                        _currentElement.collisionMask
                    );
                    if (canPlaceLine)
                    {
                        if (!IsPlacedOnTop)
                        {
                            // Half size is the arrow's plus 1 on Y and minus 0.01 on every axis,
                            // so colliders that reach less than 0.01 into the arrow's box are not
                            // reported.
                            Collider[] hitColliders = Physics.OverlapBox(
                                _lineArrow.Center,
                                _lineArrow.HalfSize + Vector3.up - Vector3.one * 0.01f,
                                _lineArrow.Orientation,
                                (int)LayerMaskBase.AreaElementLayerMask
                            );
                            bool inConstruction = false;
                            // Same capture of inConstruction as in the start phase; Array.Exists
                            // stops at the first match, so the reason belongs to that collider.
                            if (Array.Exists(hitColliders, hit =>
                            (inConstruction = hit.TryGetComponent<AreaElement>(out var element) && element.InConstruction) || !Array.Exists(_currentElement.AllowedTags, tag => hit.gameObject.CompareTag(tag))))
                            {
                                canPlaceLine = false;
                                BlockReason(inConstruction ? ActionBlockedReasonKey.ParentUnderConstruction : ActionBlockedReasonKey.WrongLayer);
                            }
                        }
                        else if (Array.Exists(Physics.OverlapBox(
                                _lineArrow.Center,
                                _lineArrow.HalfSize + Vector3.up - Vector3.one * 0.01f,
                                _lineArrow.Orientation,
                                (int)LayerMaskBase.AreaElementLayerMask),
                                hit => !Array.Exists(_currentElement.AllowedTags, tag => hit.gameObject.CompareTag(tag))))
                        {
                            canPlaceLine = false;
                            BlockReason(ActionBlockedReasonKey.WrongLayer);
                        }
                    }
                    else
                    {
                        BlockReason(ActionBlockedReasonKey.CollisionDetected);
                    }
                }

            }

            // Pushes the verdict to the preview; CheckIfHaveEnoughMoney may later override it.
            _lineArrow.SetAvailable(canPlaceLine);
        }

        /// <summary>
        /// Returns early when the line is already blocked, which keeps the collision reason. The
        /// cost formula matches GetOperationCost, and the arrow is updated only when gold is short.
        /// </summary>
        private void CheckIfHaveEnoughMoney(ref bool canPlaceLine)
        {
            if (!canPlaceLine)
            {
                return;
            }
            if (HasEnoughGold((_currentElement.data.BuildCost * Vector3.Distance(_lineArrow.StartPosition, _lineArrow.EndPosition))))
            {
                return;
            }
            else
            {
                canPlaceLine = false;
                BlockReason(ActionBlockedReasonKey.NotEnoughGold);
            }
            _lineArrow.SetAvailable(canPlaceLine);
        }

        /// <summary>
        /// A probe of half size 0.0001 by 1 by 0.0001 tests a thin vertical column two units tall
        /// at the candidate position. The first collider with a disallowed tag cancels snapping.
        /// Otherwise the first collider with an AreaElement supplies the data, and the position is
        /// pulled next to any different element found around it. Exceptions are logged and leave
        /// the position unchanged unless it was already assigned.
        /// </summary>
        private void CheckIfPullingElementNearby(ref Vector3 position)
        {
            try
            {
                var hits = Physics.OverlapBox(position, new Vector3(0.0001f, 1f, 0.0001f), Quaternion.identity, (int)LayerMaskBase.AreaElementLayerMask);
                if (hits.Length == 0)
                {
                    return;
                }
                ElementData attractingElementData = null;
                foreach (var hit in hits)
                {
                    GameObject objectUnder = hit.gameObject;
                    if (!Array.Exists(_currentElement.AllowedTags, tag => tag == objectUnder.tag))
                    {
                        //wrong layer to attract
                        return;
                    }
                    if (objectUnder.TryGetComponent<AreaElement>(out var areaElement))
                    {
                        attractingElementData = areaElement.Data;
                        break;
                    }
                }
                if (attractingElementData == null)
                {
                    return;
                }
                if (HasOtherAttractingElement(position, attractingElementData, out Vector3 raycastHit))
                {
                    // Rebuilds the position from the flattened hit point, a 0.51 step along the
                    // flattened direction from that hit toward the candidate, and the candidate's
                    // height part; 0.51 sits just inside the 0.52 sweep radius used to find the
                    // hit.
                    position = raycastHit.ToFlat3() + (position - raycastHit).ToFlat3().normalized * 0.51f + position.ToHeightOnly();
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Exception occured while trying to pull element \n" + e.Message);
            }
        }

        /// <summary>
        /// The sphere of radius 0.52 starts one unit above the position and sweeps one unit down,
        /// so it covers the span down to the position itself. The first hit whose AreaElement or
        /// LineElement data is not equal to the given data wins. A collider with an AreaElement
        /// holding equal data is skipped without checking for a LineElement. With no match the out
        /// value is Vector3.zero.
        /// </summary>
        bool HasOtherAttractingElement(Vector3 positon, ElementData data, out Vector3 raycastHit)
        {
            var sphereOverlap = Physics.SphereCastAll(positon + Vector3.up, 0.52f, Vector3.down, 1, (int)LayerMaskBase.AreaElementLayerMask);
            foreach (var over in sphereOverlap)
            {
                if (over.collider.TryGetComponent<AreaElement>(out var attractable))
                {
                    if (attractable.Data != data)
                    {
                        raycastHit = over.point;
                        return true;
                    }
                }
                else if (over.collider.TryGetComponent<LineElement>(out var lineElement))
                {
                    if (lineElement.Data != data)
                    {
                        raycastHit = over.point;
                        return true;
                    }
                }
            }
            raycastHit = Vector3.zero;
            return false;
        }


        private bool RoadPlaceCheck(Vector3 startPosition, Vector3 endPosition)
        {
            int currentHitCount = (CheckForRoadHitAtPoint(startPosition) ? 1 : 0) + (CheckForRoadHitAtPoint(endPosition) ? 1 : 0);
            return CheckIfRoadHitsExceed(currentHitCount, 0, _lineArrow.StartPosition, _lineArrow.EndPosition, 1);
        }


        bool CheckIfRoadHitsExceed(int maxHitCount, int currentHitCount, Vector3 startPoint, Vector3 endPoint, int currIter)
        {
            var hits = Physics.BoxCastAll(
                startPoint,
                new Vector3(0.01f, 5, 0.01f),
                endPoint - startPoint,
                Quaternion.identity,
                Vector3.Distance(startPoint, endPoint),
                (int)LayerMaskBase.AreaElementLayerMask
            );

            if (hits.Length == 0)
                return true;
            SortHitsByDistance(hits);
            if (_currentElement.TargetPrefab.CompareTag(hits[0].collider.tag))
            {
                currentHitCount++;
                if (currentHitCount > maxHitCount)
                {
                    return false;
                }
                if (hits.Length == 1)
                {
                    return true;
                }
                if (hits[1].collider.tag == _currentElement.TargetPrefab.tag)
                {
                    return false;
                }
                return CheckIfRoadHitsExceed(maxHitCount, currentHitCount, hits[1].point + (endPoint - startPoint).normalized * 0.05f, endPoint, ++currIter);
            }
            else
            {
                for (int i = 0; i < hits.Length; i++)
                {
                    if (_currentElement.TargetPrefab.CompareTag(hits[i].collider.tag) && hits[i].distance >= 0.05f)
                    {
                        return CheckIfRoadHitsExceed(maxHitCount, currentHitCount, hits[i].point + (endPoint - startPoint).normalized * 0.05f, endPoint, ++currIter);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The prefab must carry a LineElement, and it is rotated to the arrow's orientation.
        /// shapeLen is the whole number of cells that fit: length 5.7 with CellSize 1 gives 5 and
        /// shape (1,5), and a line shorter than one cell gives 0. The hole is centred half a cell
        /// along the line from the start, and each branch passes its own fixed parameters to
        /// GenerateHoleInShape.
        /// </summary>
        void TryPlacingElement()
        {
            var paveLine = Instantiate(_currentElement.TargetPrefab, _buildingParent).GetComponent<LineElement>();
            paveLine.transform.rotation = _lineArrow.Orientation;

            Vector3 placePosition = _lineArrow.StartPosition;
            int shapeLen = Mathf.FloorToInt(Vector3.Distance(_lineArrow.StartPosition, _lineArrow.EndPosition) / _mapData.CellSize);
            Vector2Int shape = new Vector2Int(1, shapeLen);
            if (IsPlacedOnTop)
            {
                _terrainHoleGenerator.GenerateHoleInShape(paveLine.gameObject, placePosition + (_lineArrow.EndPosition - _lineArrow.StartPosition).normalized * _mapData.CellSize / 2, shape, -1f, 0.1f, 0.1f, 0.25f);
            }
            else if (IsHole)
            {
                _terrainHoleGenerator.GenerateHoleInShape(paveLine.gameObject, placePosition + (_lineArrow.EndPosition - _lineArrow.StartPosition).normalized * _mapData.CellSize / 2, shape, 1f, 0.25f, 0.15f, 0.25f);
            }
            else
            {
                _terrainHoleGenerator.GenerateHoleInShape(paveLine.gameObject, placePosition + (_lineArrow.EndPosition - _lineArrow.StartPosition).normalized * _mapData.CellSize / 2, shape, 0.1f, 0.01f, 0.05f, 0.001f);
            }
            // The stored points trim the line to whole cells: in the 5.7 example the end becomes
            // start plus 5 units along the direction.
            paveLine.SetPoints(new Vector2[] { _lineArrow.StartPosition.ConvertToFlat2(), _lineArrow.StartPosition.ConvertToFlat2() + (_lineArrow.EndPosition.ConvertToFlat2() - _lineArrow.StartPosition.ConvertToFlat2()).normalized * shapeLen * _mapData.CellSize });
            // Map data, FinishConstruction and the log grid update after BuildTime through the
            // timer queue. The general data event, the delayed existence grid call and the
            // collision helpers are handled at once.
            paveLine.ConstructionFinishTime = paveLine.BuildTime + CurrentTime;
            EnqueueTimerOperation(paveLine.BuildTime, UpdateMapData, new Tuple<ElementData, float>(paveLine.Data, paveLine.Size));
            EnqueueTimerOperation(paveLine.BuildTime, paveLine.FinishConstruction, null);
            InvokeEventForGeralDataUpdate(paveLine.Data, paveLine.Size);
            AddToExistanceGridDelayed(paveLine);
            AddToAreaCollisionHelpers(paveLine);

            EnqueueTimerOperation(paveLine.BuildTime, UpdateLogGrid, new Tuple<Vector2Int[], ElementData>(paveLine.GetModifiedCellsDiscrete(), paveLine.Data));
        }

        /// <summary>
        /// The search box uses the same ±200 vertical extension as the end-phase collision check,
        /// and every area under the line that has an AreaColisionHelper records the new line as an
        /// element on top; GetElementsOnTop and RemoveAreasFromMapData read these helpers later.
        /// </summary>
        private void AddToAreaCollisionHelpers(LineElement lineElement)
        {
            var overlaps = Physics.OverlapBox(_lineArrow.Center, _lineArrow.HalfSize + Vector3.up * 200, _lineArrow.Orientation, (int)LayerMaskBase.AreaElementLayerMask);
            foreach (var overlap in overlaps)
            {
                if (overlap.TryGetComponent<AreaColisionHelper>(out var helper))
                {
                    helper.AddElementOnTop(lineElement);
                }
            }
        }
        /// <summary>
        /// The footprint is cut out of the areas underneath first, then the instantiated prefab's
        /// LineElement is swapped for an AreaElement carrying the same data and the centre mesh.
        /// The existence grid is updated both immediately and again after BuildTime.
        /// </summary>
        private void CarveElementInto()
        {
            Vector3[] bounds = GenerateBounds();
            Mesh centerMesh = CutBaseAndGetCenterMesh(bounds);
            MapElement paveLine = Instantiate(_currentElement.TargetPrefab, _buildingParent).GetComponent<LineElement>();
            var paveArea = paveLine.gameObject;
            var data = paveLine.Data;
            Destroy(paveLine);
            paveLine = paveArea.AddComponent<AreaElement>();
            paveArea.AddComponent<AreaColisionHelper>();
            ((AreaElement)paveLine).SetData(data);
            paveLine.GetComponent<MeshFilter>().sharedMesh = centerMesh;

            // The MeshFilter keeps the one-sided centre mesh, while the collider gets the copy
            // with both windings from GenerateTwoSidedCollider.
            paveLine.GetComponent<MeshCollider>().sharedMesh = GenerateTwoSidedCollider(centerMesh);
            InvokeEventForGeralDataUpdate(paveLine.Data, paveLine.Size);

            paveLine.ConstructionFinishTime = paveLine.BuildTime + CurrentTime;
            EnqueueTimerOperation(paveLine.BuildTime, paveLine.FinishConstruction, null);
            EnqueueTimerOperation(paveLine.BuildTime, UpdateMapData, new Tuple<ElementData, float>(paveLine.Data, paveLine.Size));
            UpdateExistanceGrid(paveLine.GetModifiedCells());
            EnqueueTimerOperation(paveLine.BuildTime, UpdateExistanceGrid, paveLine.GetModifiedCells());
            EnqueueTimerOperation(paveLine.BuildTime, UpdateLogGrid, new Tuple<Vector2Int[], ElementData>(paveLine.GetModifiedCellsDiscrete(), paveLine.Data));
        }

        /// <summary>
        /// Starts from the rectangle in BasicBoundArray, sweeps from each corner along the line,
        /// and lets CheckForLineCut move corners that lie on same-tag elements to where those
        /// elements end. The Debug lines draw the resulting outline one unit up in the Scene view.
        /// </summary>
        Vector3[] GenerateBounds()
        {
            var bounds = BasicBoundArray;
            GetHitArray(bounds, out var pointHit);

            RaycastHit[][] collisions = new RaycastHit[4][];
            // Corners 0 and 3 (start side) sweep toward the end and corners 1 and 2 (end side)
            // sweep toward the start, each over the full line length with a thin box five units
            // tall on each side.
            collisions[0] = Physics.BoxCastAll(
            bounds[0],
            new Vector3(0.02f, 5, 0.02f),
            _lineArrow.EndPosition - _lineArrow.StartPosition,
            Quaternion.identity,
            Vector3.Distance(_lineArrow.StartPosition, _lineArrow.EndPosition),
            (int)LayerMaskBase.AreaElementLayerMask
            );
            collisions[3] = Physics.BoxCastAll(
            bounds[3],
            new Vector3(0.02f, 5, 0.02f),
            _lineArrow.EndPosition - _lineArrow.StartPosition,
            Quaternion.identity,
            Vector3.Distance(_lineArrow.StartPosition, _lineArrow.EndPosition),
            (int)LayerMaskBase.AreaElementLayerMask
            );
            collisions[1] = Physics.BoxCastAll(
            bounds[1],
            new Vector3(0.02f, 5, 0.02f),
            _lineArrow.StartPosition - _lineArrow.EndPosition,
            Quaternion.identity,
            Vector3.Distance(_lineArrow.StartPosition, _lineArrow.EndPosition),
            (int)LayerMaskBase.AreaElementLayerMask
            );
            collisions[2] = Physics.BoxCastAll(
            bounds[2],
            new Vector3(0.02f, 5, 0.02f),
            _lineArrow.StartPosition - _lineArrow.EndPosition,
            Quaternion.identity,
            Vector3.Distance(_lineArrow.StartPosition, _lineArrow.EndPosition),
            (int)LayerMaskBase.AreaElementLayerMask
            );
            // CheckForLineCut relies on index 0 being the nearest hit, hence the sort of each
            // sweep.
            for (int i = 0; i < collisions.Length; i++)
            {
                SortHitsByDistance(collisions[i]);
            }
            CheckForLineCut(bounds, pointHit, collisions);
            Debug.DrawLine(bounds[0] + Vector3.up, bounds[1] + Vector3.up);
            Debug.DrawLine(bounds[1] + Vector3.up, bounds[2] + Vector3.up);
            Debug.DrawLine(bounds[2] + Vector3.up, bounds[3] + Vector3.up);
            Debug.DrawLine(bounds[3] + Vector3.up, bounds[0] + Vector3.up);
            return bounds;

        }

        /// <summary>
        /// pointHit[i] tells whether corner i sits on an element tagged like the target prefab.
        /// </summary>
        private void GetHitArray(Vector3[] bounds, out bool[] pointHit)
        {
            pointHit = new bool[4];
            for (int i = 0; i < bounds.Length; i++)
            {
                pointHit[i] = CheckForRoadHitAtPoint(bounds[i]);
            }
        }

        /// <summary>
        /// A thin box reaching two units above and below the point; only the first collider
        /// returned is compared, so an empty result gives false.
        /// </summary>
        private bool CheckForRoadHitAtPoint(Vector3 point)
        {
            var hits = Physics.OverlapBox(
                point,
                new Vector3(0.01f, 2f, 0.01f),
                Quaternion.identity,
                (int)LayerMaskBase.AreaElementLayerMask
            );
            if (hits.Length == 0)
            {
                return false;
            }
            else
            {
                return hits[0].gameObject.tag == _currentElement.TargetPrefab.tag;
            }
        }

        /// <summary>
        /// A rectangle of width data.size centred on the line, in order start-right, end-right,
        /// end-left, start-left. With size 2, start (0,0,0), end (0,0,10) and right vector (1,0,0)
        /// it gives (1,0,0), (1,0,10), (-1,0,10), (-1,0,0). A new array is built on each access, so
        /// callers may change it.
        /// </summary>
        Vector3[] BasicBoundArray => new Vector3[]
        {
            _lineArrow.StartPosition+0.5f*_currentElement.data.size*_lineArrow.RightVector,
            _lineArrow.EndPosition+0.5f*_currentElement.data.size*_lineArrow.RightVector,
            _lineArrow.EndPosition-0.5f*_currentElement.data.size*_lineArrow.RightVector,
            _lineArrow.StartPosition-0.5f*_currentElement.data.size*_lineArrow.RightVector
        };

        /// <summary>
        /// Corners on a same-tag element move to the first sweep hit that is not that element; when
        /// the nearest hit is same-tag, the second hit is used. A hit point of Vector3.zero, which
        /// Unity reports for colliders that already overlap at the start of a sweep, leaves the
        /// corner in place and clears its flag. before keeps the moved corners so the second pass
        /// uses unpushed partners.
        /// </summary>
        void CheckForLineCut(Vector3[] bounds, bool[] pointHit, RaycastHit[][] collisions)
        {
            Vector3[] before = new Vector3[bounds.Length];
            for (int i = 0; i < collisions.Length; i++)
            {
                Vector3 hitPoint = bounds[i];
                if (pointHit[i] && collisions[i].Length != 0)
                {
                    hitPoint = _currentElement.TargetPrefab.CompareTag(collisions[i][0].collider.tag) ? collisions[i][1].point : collisions[i][0].point;
                }
                if (hitPoint != Vector3.zero)
                {
                    bounds[i] = hitPoint;
                }
                else
                {
                    pointHit[i] = false;
                }
                before[i] = bounds[i];
            }
            for (int i = 0; i < collisions.Length; i++)
            {
                if (pointHit[i])
                {
                    // Corners are paired 0 with 1 and 2 with 3, and each moved corner is pushed
                    // 0.5 away from its partner. Corner 0 at (1,0,4) with partner (1,0,10) gives
                    // the direction (0,0,-1) and ends at (1,0,3.5).
                    bounds[i] += (bounds[i] - before[((i % 2) == 0) ? i + 1 : i - 1]).normalized * 0.5f;
                }
            }
        }


        /// <summary>
        /// In-place selection sort by ascending distance, O(n²); an empty array passes through
        /// unchanged.
        /// </summary>
        void SortHitsByDistance(RaycastHit[] hits)
        {
            for (int i = 0; i < hits.Length; i++)
            {
                int minIndex = i;
                for (int j = i; j < hits.Length; j++)
                {
                    if (hits[j].distance < hits[minIndex].distance)
                    {
                        minIndex = j;
                    }
                }
                SwapArrayElements(hits, i, minIndex);
            }
        }

        /// <summary>
        /// Map data for all areas under the footprint is reduced before any cutting, because
        /// RemoveAreasFromMapData reads the helpers that GetElementsOnTop then destroys. Each area
        /// is cut along the rectangle, its inside piece is kept as a centre, and its outside pieces
        /// are merged by contact. Elements on top are reattached and the data is added back. The
        /// centres are merged into one mesh, whose temporary GameObject is destroyed, and the mesh
        /// is returned.
        /// </summary>
        private Mesh CutBaseAndGetCenterMesh(Vector3[] bounds)
        {
            GetAreasUnder(bounds, out var areasUnder);
            RemoveAreasFromMapData(areasUnder);
            List<GameObject> centers = new List<GameObject>();
            for (int i = 0; i < areasUnder.Length; i++)
            {
                var data = areasUnder[i].Data;
                GetElementsOnTop(areasUnder[i], out var elementsOnTop);
                AddTargetToElement(areasUnder[i], out var target);
                GameObject[] cutedParts = CutTarget(target, bounds);
                centers.Add(FilterCenterPoint(ref cutedParts, bounds));
                ClearTargets(cutedParts);
                var merged = CheckAlignementAndMerge(cutedParts);
                AddElementsOnTop(merged, elementsOnTop, out var sizes);
                AddDataAndUpdate(merged, data, sizes);
            }
            centers.RemoveAll(center => center == null);
            var centerMerge = MergeAreas(GetFilters(centers.ToArray()));
            var centerMesh = centerMerge.GetComponent<MeshFilter>().sharedMesh;
            Destroy(centerMerge.gameObject);

            return centerMesh;
        }

        /// <summary>
        /// Two flat boxes follow the long edges (corners 0 to 1 and 2 to 3), start one unit below
        /// the edge midpoint and are swept 100 units upward, with LookRotation turning their Z
        /// extent (half the edge length) along the flattened edge. Areas crossed by either edge are
        /// collected once each.
        /// </summary>
        private void GetAreasUnder(Vector3[] bounds, out AreaElement[] areas)
        {

            RaycastHit[] left = Physics.BoxCastAll((bounds[0] + bounds[1]) / 2 - Vector3.up, new Vector3(0.1f, 0.01f, Vector3.Distance(bounds[0], bounds[1]) / 2f), Vector2.up, Quaternion.LookRotation((bounds[0].ConvertToFlat2().ToVector3Pos() - bounds[1].ConvertToFlat2().ToVector3Pos()).normalized), 100, (int)LayerMaskBase.AreaElementLayerMask);
            RaycastHit[] right = Physics.BoxCastAll((bounds[2] + bounds[3]) / 2 - Vector3.up, new Vector3(0.1f, 0.01f, Vector3.Distance(bounds[2], bounds[3]) / 2f), Vector2.up, Quaternion.LookRotation((bounds[2].ConvertToFlat2().ToVector3Pos() - bounds[3].ConvertToFlat2().ToVector3Pos()).normalized), 100, (int)LayerMaskBase.AreaElementLayerMask);
            List<AreaElement> areaList = new List<AreaElement>();
            AddElementsToList(areaList, left);
            AddElementsToList(areaList, right);

            areas = areaList.ToArray();
        }

        /// <summary>
        /// The helper's list is taken before the helper is destroyed, so the cut pieces get fresh
        /// helpers in AddElementsOnTop.
        /// </summary>
        private void GetElementsOnTop(AreaElement element, out List<MapElement> elementsOnTop)
        {
            var helper = element.GetComponent<AreaColisionHelper>();

            elementsOnTop = helper.GetElementsOnTop;
            Destroy(helper);
        }

        /// <summary>
        /// The change applied is minus the area's size plus CarvingElementsSize: size 50 with 5
        /// from the helper subtracts 45.
        /// </summary>
        private void RemoveAreasFromMapData(AreaElement[] areas)
        {
            foreach (var element in areas)
            {
                float elementOnTopsize = element.GetComponent<AreaColisionHelper>().CarvingElementsSize();
                UpdateMapData(element.Data, -element.Size + elementOnTopsize);
            }
        }

        /// <summary>
        /// Each element is matched to the piece that a downward ray from 999 above its position
        /// (1000 long) hits first on the area layer. No hit throws EntryPointNotFoundException, and
        /// a hit on a collider that is not one of the pieces gives index -1, so the array access
        /// throws. Only elements whose exact type is GridElement add their size to that piece's
        /// sizes entry.
        /// </summary>
        private void AddElementsOnTop(GameObject[] cutedParts, List<MapElement> elements, out float[] sizes)
        {
            sizes = new float[cutedParts.Length];
            AreaColisionHelper[] helpers = new AreaColisionHelper[cutedParts.Length];
            for (int i = 0; i < cutedParts.Length; i++)
            {
                helpers[i] = cutedParts[i].AddComponent<AreaColisionHelper>();
            }
            for (int i = 0; i < elements.Count; i++)
            {
                if (!Physics.Raycast(elements[i].Position + Vector3.up * 999, Vector3.down, out var hit, 1000, (int)LayerMaskBase.AreaElementLayerMask))
                {
                    throw new EntryPointNotFoundException();
                }
                int index = Array.FindIndex(cutedParts, part => part == hit.collider.gameObject);
                helpers[index].AddElementOnTop(elements[i]);
                if (typeof(GridElement) == elements[i].GetType())
                {
                    sizes[index] += (elements[i].Size);
                }
            }
        }

        /// <summary>
        /// The object becomes its own cut root, with separate meshes and all-false flag arrays of
        /// length two. It is moved under a new empty parent because CutTarget and MergeAreas later
        /// destroy a piece's parent. The AreaElement is destroyed after its data was read by the
        /// caller.
        /// </summary>
        private void AddTargetToElement(AreaElement element, out MeshTarget meshTarget)
        {
            meshTarget = element.gameObject.AddComponent<MeshTarget>();
            meshTarget.ApplyTranslation = false;
            meshTarget.CreateRigidbody = new bool[2];
            meshTarget.SeparateMeshes = true;
            meshTarget.GameobjectRoot = element.gameObject;
            meshTarget.CreateMeshCollider = new bool[2];
            element.transform.parent = new GameObject().transform;
            Destroy(element);
        }

        /// <summary>
        /// median holds the pieces that may still lie inside the rectangle and notMedian those
        /// outside. For edge i, the plane passes through corners i and i+1 and a point one unit
        /// above their midpoint, which makes it a vertical plane through that edge, and
        /// isInsideSide is the side of the opposite corner. Pieces added during a pass are not cut
        /// again by the same plane, because j is a snapshot of the count.
        /// </summary>
        private GameObject[] CutTarget(MeshTarget target, Vector3[] bounds)
        {
            List<MeshTarget> median = new List<MeshTarget>();
            List<MeshTarget> notMedian = new List<MeshTarget>();
            Material material = target.GetComponent<MeshRenderer>().material;
            median.Add(target);
            for (int i = 0; i < 4; i++)
            {
                Plane plane = new Plane(bounds[i], bounds[(i + 1) % 4], (bounds[i] + bounds[(i + 1) % 4]) / 2 + Vector3.up);
                bool isInsideSide = plane.GetSide(bounds[(i + 2) % 4]);
                for (int j = median.Count, k = 0; k < j; k++)
                {
                    if (HasPointsOnBothSides(median[k].GetComponent<MeshFilter>().mesh, plane, median[k].transform.position))
                    {
                        try
                        {

                            Info info = CutterBehaviour.GenerateCutInfo(median[k],
                                bounds[(i + 1) % 4],
                                plane.normal);

                            VirtualMesh[] createdMeshes = new MeshCutting().Cut(ref info);
                            info.CreatedMeshes = createdMeshes;

                            // A cut that would leave a half with total area of 0.1 or less is
                            // skipped, so the piece stays whole in median.
                            if (createdMeshes.Length == 2 &&
                                Array.Exists(createdMeshes, mesh => !AreaGreaterThan(mesh.Vertices, mesh.Triangles, 0.1f)))
                            {
                                continue;
                            }
                            if (createdMeshes != null)
                            {
                                MeshCreationData creationData = MeshCreation.CreateObjects(info,
                                                          material,
                                                          uvMapMode: 1);
                                // Destroy takes effect only at the end of the frame, so the
                                // collider is disabled first to keep the old piece out of later
                                // physics queries in this frame.
                                if (median[k].TryGetComponent<MeshCollider>(out var collider))
                                {
                                    collider.enabled = false;
                                }
                                Destroy(median[k].transform.parent.gameObject);
                                median.RemoveAt(k);
                                for (int create = 0; create < creationData.CreatedTargets.Length; create++)
                                {
                                    // Any piece with at least one vertex on the inside side goes
                                    // back to median; j and k are lowered so the loop stays on the
                                    // right indices after the removal at k.
                                    if (IsMeshOnTheSameSide(creationData.CreatedTargets[create], plane, isInsideSide))
                                    {
                                        median.Add(creationData.CreatedTargets[create]);
                                    }
                                    else
                                    {
                                        notMedian.Add(creationData.CreatedTargets[create]);
                                    }
                                }
                                j--;
                                k--;
                            }
                        }
                        catch (Exception e)
                        {
                            // A failed cut is logged and the piece stays in median unchanged.
                            Debug.LogError("Exception caught " + e.Message);
                        }
                    }
                }
            }
            GameObject[] targets = new GameObject[(median.Count + notMedian.Count)];
            for (int i = 0; i < median.Count; i++)
            {
                targets[i] = median[i].gameObject;
            }
            for (int i = 0; i < notMedian.Count; i++)
            {
                targets[(median.Count + i)] = notMedian[i].gameObject;
            }
            return targets;
        }

        private (float, float, float) GetArms(Vector3 point1, Vector3 point2, Vector3 point3)
        {
            return (Vector3.Distance(point1, point2), Vector3.Distance(point1, point3), Vector3.Distance(point2, point3));
        }

        /// <summary>
        /// Heron's formula: sides 3, 4 and 5 give a semi-perimeter of 6 and an area of
        /// sqrt(6·3·2·1) = 6.
        /// </summary>
        private float GetArea((float, float, float) triangle)
        {
            float semiPerimiter = (triangle.Item1 + triangle.Item2 + triangle.Item3) / 2;
            return Mathf.Sqrt(semiPerimiter * (semiPerimiter - triangle.Item1) * (semiPerimiter - triangle.Item2) * (semiPerimiter - triangle.Item3));
        }

        /// <summary>
        /// Sums triangle areas and returns true as soon as the running total exceeds value, so
        /// large meshes stop early.
        /// </summary>
        private bool AreaGreaterThan(Vector3[] vertices, int[] triangles, float value)
        {
            float sumArea = 0;
            for (int i = 0; i < triangles.Length; i += 3)
            {
                var dimArray = GetArms(vertices[triangles[i]], vertices[triangles[i + 1]], vertices[triangles[i + 2]]);
                sumArea += GetArea(dimArray);
                if (sumArea > value)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Vertices are moved to world space by the object's position only, not by its rotation or
        /// scale. Vertices within 0.01 of the plane are ignored, so a piece that only touches the
        /// plane from one side is not cut.
        /// </summary>
        private bool HasPointsOnBothSides(Mesh mesh, Plane plane, Vector3 offset)
        {
            bool hasInside = false;
            bool hasOutside = false;
            for (int i = 0; i < mesh.vertices.Length; i++)
            {
                if (Mathf.Abs(plane.GetDistanceToPoint(mesh.vertices[i] + offset)) < 0.01f)
                {
                    continue;
                }
                if (plane.GetSide(mesh.vertices[i] + offset))
                {
                    hasInside = true;
                }
                else
                {
                    hasOutside = true;
                }
                if (hasOutside && hasInside)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True as soon as any single vertex, offset by the position, is on the given side.
        /// </summary>
        private bool IsMeshOnTheSameSide(MeshTarget target, Plane plane, bool side)
        {
            var mesh = target.GetComponent<MeshFilter>().mesh;
            for (int i = 0; i < mesh.vertices.Length; i++)
            {
                if (plane.GetSide(mesh.vertices[i] + target.transform.position) == side)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The centroid of the first triangle decides whether a piece lies inside the rectangle,
        /// tested as the two triangles 0-1-2 and 0-2-3. The first match is swapped to the end, cut
        /// off the array (which changes the order of the rest) and returned; null means no piece
        /// was inside.
        /// </summary>
        private GameObject FilterCenterPoint(ref GameObject[] targets, Vector3[] bounds)
        {
            for (int i = 0; i < targets.Length; i++)
            {
                var currentMesh = targets[i].GetComponent<MeshFilter>().mesh;
                Vector3 triangleCenter = MeshOptimizer.GetAveragePosition(new Vector3[]
                {currentMesh.vertices[currentMesh.triangles[0]],
                 currentMesh.vertices[currentMesh.triangles[1]],
                 currentMesh.vertices[currentMesh.triangles[2]]})
                + targets[i].transform.position;
                if (MeshOptimizer.IsPointInTriangle(bounds[0], bounds[1], bounds[2], triangleCenter) ||
                    MeshOptimizer.IsPointInTriangle(bounds[0], bounds[2], bounds[3], triangleCenter))
                {
                    SwapArrayElements(targets, i, targets.Length - 1);
                    var value = targets[targets.Length - 1];
                    Array.Resize(ref targets, targets.Length - 1);
                    return value;
                }
            }
            return null;
        }

        /// <summary>
        /// Only the MeshTarget components are removed; the pieces and their meshes stay.
        /// </summary>
        private void ClearTargets(GameObject[] gameObjects)
        {
            foreach (var gameObject in gameObjects)
            {
                Destroy(gameObject.GetComponent<MeshTarget>());
            }
        }

        /// <summary>
        /// Groups pieces greedily by shared vertices. When a piece joins, current = -1 restarts the
        /// scan, because it may connect pieces rejected earlier. With A touching B, B touching C
        /// and remaining order [C, B], C first fails against A, B joins, and the restart lets C
        /// join through B. Each group becomes one object.
        /// </summary>
        private GameObject[] CheckAlignementAndMerge(GameObject[] gameObjects)
        {
            List<GameObject> groupedObjects = new List<GameObject>();
            List<MeshFilter> filters = new List<MeshFilter>();
            for (int i = 0; i < gameObjects.Length; i++)
            {
                filters.Add(gameObjects[i].GetComponent<MeshFilter>());
            }
            while (filters.Count > 0)
            {
                List<MeshFilter> group = new List<MeshFilter> { filters[0] };
                filters.RemoveAt(0);
                for (int current = 0; current < filters.Count; current++)
                {
                    for (int comparer = 0; comparer < group.Count; comparer++)
                    {
                        if (IsConnectedToFilter(filters[current], group[comparer]))
                        {
                            group.Add(filters[current]);
                            filters.RemoveAt(current);
                            current = -1;
                            break;
                        }
                    }
                }
                groupedObjects.Add(MergeAreas(group.ToArray()));
            }
            return groupedObjects.ToArray();
        }

        private MeshFilter[] GetFilters(GameObject[] gameObjects)
        {
            var filters = new MeshFilter[gameObjects.Length];
            for (int i = 0; i < gameObjects.Length; i++)
            {
                filters[i] = gameObjects[i].GetComponent<MeshFilter>();
            }
            return filters;
        }

        /// <summary>
        /// Compares the meshes' stored vertex arrays with no transform applied, after flattening to
        /// two dimensions; one pair closer than 0.01 counts as connected.
        /// </summary>
        private bool IsConnectedToFilter(MeshFilter filter, MeshFilter connectedFilter)
        {
            Vector3[] vertices = filter.mesh.vertices.Distinct().ToArray();
            Vector3[] meshVertices = connectedFilter.mesh.vertices.Distinct().ToArray();
            for (int i = 0; i < vertices.Length; i++)
            {
                for (int j = 0; j < meshVertices.Length; j++)
                {
                    if (Vector2.Distance(vertices[i].ConvertToFlat2(), meshVertices[j].ConvertToFlat2()) < 0.01f)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// With more than one filter, the shared meshes are combined with their world matrices and
        /// the optimized result goes onto the first filter. The other pieces' parents are
        /// destroyed, and the first piece is reset, moved under _buildingParent before its old
        /// parent is destroyed at the end of the frame, and given a non-convex collider with both
        /// windings. The renderer keeps only its first material.
        /// </summary>
        private GameObject MergeAreas(MeshFilter[] filters)
        {

            if (filters.Length > 1)
            {
                CombineInstance[] combine = new CombineInstance[filters.Length];
                for (int i = 0; i < filters.Length; i++)
                {
                    combine[i].mesh = filters[i].sharedMesh;
                    combine[i].transform = filters[i].transform.localToWorldMatrix;
                }
                Mesh mesh = new Mesh();
                mesh.CombineMeshes(combine);
                filters[0].sharedMesh = MeshOptimizer.OptimizeForAreaElement(mesh);
            }
            var renderer = filters[0].GetComponent<MeshRenderer>();
            var materials = renderer.materials;
            Array.Resize(ref materials, 1);
            renderer.materials = materials;
            for (int i = 1; i < filters.Length; i++)
            {
                Destroy(filters[i].transform.parent.gameObject);
            }
            filters[0].transform.ResetTransform();
            Destroy(filters[0].transform.parent.gameObject);
            filters[0].transform.parent = _buildingParent;
            var coll = filters[0].gameObject.AddComponent<MeshCollider>();
            coll.sharedMesh = GenerateTwoSidedCollider(filters[0].GetComponent<MeshFilter>().sharedMesh);
            coll.convex = false;
            coll.enabled = false;
            coll.enabled = true;

            filters[0].gameObject.layer = 8;
            return filters[0].gameObject;
        }

        //DynamicMeshCutter for some reason didnt let me cut mesh that had only one side so I did this, this also can fail because I dont overwrite collider if this happens and the mesh isnt updated
        //if overwriten the inside of mesh will be invisible and only outside visible
        private Mesh GenerateTwoSidedCollider(Mesh mesh)
        {
            // Reversing the whole index array reverses both the order of the triangles and the
            // vertex order inside each one, so every triangle appears again with the opposite
            // winding: [0,1,2,3,4,5] gains [5,4,3,2,1,0]. The new mesh holds only vertices and
            // triangles.
            var triangles = mesh.triangles;
            var reversedTriangels = new int[triangles.Length];
            Array.Copy(triangles, reversedTriangels, triangles.Length);
            Array.Reverse(reversedTriangels);
            triangles = triangles.Concat(reversedTriangels).ToArray();
            var newMesh = new Mesh { vertices = mesh.vertices, triangles = triangles };
            newMesh.RecalculateBounds();
            return newMesh;
        }

        /// <summary>
        /// sizeDiff is aligned by index with areas as filled by AddElementsOnTop, and each piece
        /// adds its own size minus that share to the map data before raising its modified event.
        /// </summary>
        private void AddDataAndUpdate(GameObject[] areas, ElementData data, float[] sizeDiff)
        {
            for (int i = 0; i < areas.Length; i++)
            {
                var element = areas[i].GetComponent<AreaElement>();
                element.SetData(data);
                UpdateMapData(element.Data, element.Size - sizeDiff[i]);
                element.InvokeModifiedEvent();
            }
        }

        /// <summary>
        /// Skips colliders tagged like the target prefab and adds each GameObject's AreaElement at
        /// most once, so areas crossed by both long edges appear once.
        /// </summary>
        private void AddElementsToList(List<AreaElement> areaList, RaycastHit[] hits)
        {
            for (int i = 0; i < hits.Length; i++)
            {
                if (hits[i].collider.tag != _currentElement.TargetPrefab.tag)//for non mutable area elements
                {
                    if (!areaList.Exists((area) => area.gameObject == hits[i].collider.gameObject))
                    {
                        areaList.Add(hits[i].collider.gameObject.GetComponent<AreaElement>());
                    }
                }
            }
        }

        /// <summary>
        /// Tuple swap; equal indices leave the array unchanged.
        /// </summary>
        private void SwapArrayElements<T>(T[] array, int i, int j)
        {
            (array[j], array[i]) = (array[i], array[j]);
        }

        private void CheckIfCleared()
        {
            if (_currentElement != null)
            {
                throw new InvalidOperationException("Cant create new line without clearing previous one");
            }
        }

        /// <summary>
        /// Drops only the element reference; unlike Clear it leaves the preview arrow alive, and
        /// the next InitializeWithElement replaces the _lineArrow reference with a new instance.
        /// </summary>
        void ClearValues()
        {
            _currentElement = null;
        }
    }
}
