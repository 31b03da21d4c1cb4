/*
 * Each frame, Update reads the pointer's hit point. Before the press it snaps the start to a tile
 * corner; after the press only the end moves. UpdateGrid then checks every tile again, counts the
 * free ones, sets the block reason and redraws the preview mesh. Releasing the button builds the
 * grid through PlaceObject when there are free tiles and nothing blocks, and otherwise resets the
 * drawing. InitializeWithElement must come first and cannot be called again until Clear runs;
 * PlaceObject and OnDisable both call Clear. UpdateGrid writes the dimensions, holes, quantity and
 * base area, and PlaceObject reads them.
 */
using System;
using System.Collections.Generic;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.Extensions;
using Taldatec.CoAdapt.MapEditor.Data;
using UnityEngine;

namespace Taldatec.CoAdapt.MapEditor.Tools.Building
{
    /// <summary>
    /// Lays a grid element: a rectangle of tiles of the element's size, from the tile where the press starts to the
    /// tile where it ends. Tiles on something in the way, on ground the element may not stand on, or off the area the
    /// grid takes its place in are left as holes.
    /// </summary>
    public class GridBuildingTool : EditorTool
    {
        /// <summary>
        /// Shrinks each tile's check box on every side, so colliders that only touch the tile's
        /// edge do not count as in the way.
        /// </summary>
        private const float TILE_MARGIN = 0.01f;
        /// <summary>
        /// Height of each tile vertex above the area surface hit below it, so the quads sit just
        /// over the ground.
        /// </summary>
        private const float TILE_HEIGHT = 0.02f;

        public delegate void BuildingEvent(SpawningData spawningData);
        public delegate void PositionEvent(Vector3 position);
        public delegate void GridEvent(Vector3 position, Vector2Int dimensions, int quantity);

        /// <summary>
        /// Raised when an element is taken up and again after a release that builds nothing, so
        /// listeners can show the element anew.
        /// </summary>
        public BuildingEvent BuildingStarted;
        public PositionEvent StartPositionBroadcast;
        /// <summary>
        /// Sent every frame after the press, with the pointer point, the signed tile dimensions and
        /// the count of free tiles.
        /// </summary>
        public GridEvent EndPositionBroadcast;

        [SerializeField]
        private Transform _buildingParent;

        /// <summary>
        /// Null while no element is being laid; HandlePositionPlacingMouse and GetOperationCost
        /// both check it before using TileSize.
        /// </summary>
        private SpawningData _currentElement;
        private ObjectPreview _preview;
        /// <summary>
        /// True until the press. While it is true the start follows the pointer; after the press
        /// the start stays fixed and only the end moves.
        /// </summary>
        private bool _isSelectingStart;
        private Vector3 _startPosition;
        private Vector3 _endPosition;
        private Vector2Int _dimensions;
        /// <summary>
        /// One flag per tile, true for a hole, at index x * |dimensions.y| + y. GenerateGridMesh
        /// and the grid element read it in this same order.
        /// </summary>
        private bool[] _holes;
        private int _quantity;
        /// <summary>
        /// The area under the first open tile; every later tile must lie on this same area, and
        /// PlaceObject registers the grid on it.
        /// </summary>
        private AreaElement _baseArea;

        /// <summary>
        /// Side of one square tile in world units, taken from the element's data; only valid while
        /// _currentElement is set.
        /// </summary>
        private float TileSize => _currentElement.data.size;

        private void OnDisable()
        {
            Clear();
        }

        private void Update()
        {
            HandlePositionPlacingMouse();
        }

        public void Clear()
        {
            ClearPreview();
            if (_preview != null)
            {
                Destroy(_preview.gameObject);
            }
            _preview = null;
            // With the element cleared, InitializeWithElement will accept a new one.
            _currentElement = null;
        }

        /// <summary>Drops the grid drawn so far; the next press starts a new one.</summary>
        public void ClearPreview()
        {
            _isSelectingStart = true;
            _dimensions = new Vector2Int();
            _holes = new bool[0];
            _quantity = 0;
            _baseArea = null;
            if (_preview != null)
            {
                _preview.GetComponent<MeshFilter>().sharedMesh = new Mesh();
            }
        }

        public void InitializeWithElement(SpawningData elementToSpawn)
        {
            if (_currentElement != null)
            {
                // Each element instantiates its own preview, so Clear must run first to destroy
                // the old one.
                throw new InvalidOperationException("Cant start a new grid without clearing the previous one");
            }
            _currentElement = elementToSpawn;
            _preview = Instantiate(elementToSpawn.previewPrefab, _buildingParent).GetComponent<ObjectPreview>();
            ClearPreview();
            BuildingStarted?.Invoke(elementToSpawn);
        }

        protected override float GetOperationCost()
        {
            // Only free tiles are counted, so holes cost nothing. Example: 6 free tiles of size 2
            // with BuildCost 3 cost 6 * 2 * 2 * 3 = 72.
            return _currentElement == null ? 0f : _quantity * TileSize * TileSize * _currentElement.data.BuildCost;
        }

        public void PlaceObject()
        {
            // The same test the mouse release makes. When _quantity is above zero, CheckTile has
            // set _baseArea, and the line below relies on it.
            if (_currentElement == null || _quantity == 0 || _blockedReasonKey != ActionBlockedReasonKey.none)
            {
                return;
            }
            GridElement grid = Instantiate(_currentElement.TargetPrefab, _buildingParent).GetComponent<GridElement>();
            // The rotation is always 0 here, so the grid lies along the world axes, as the preview
            // was drawn.
            GenerateGrid(grid, _startPosition, 0f, _dimensions, _holes);
            grid.SetValues(_startPosition.ConvertToFlat2(), 0f, _dimensions, _holes);
            grid.ConstructionFinishTime = grid.BuildTime + CurrentTime;

            _baseArea.GetComponent<AreaColisionHelper>().AddElementOnTop(grid);
            // After the build time the base area loses the grid's size and the grid gains it,
            // while the general data update below is sent at once.
            EnqueueTimerOperation(grid.BuildTime, UpdateMapData, new Tuple<ElementData, float>(_baseArea.Data, -grid.Size));
            EnqueueTimerOperation(grid.BuildTime, UpdateMapData, new Tuple<ElementData, float>(grid.Data, grid.Size));
            InvokeEventForGeralDataUpdate(grid.Data, grid.Size);
            // The grid's cells reach the existence and log grids only when building ends, in the
            // same queue as FinishConstruction.
            EnqueueTimerOperation(grid.BuildTime, AddToExistanceGrid, new Tuple<Vector2Int[], ElementData>(grid.GetModifiedCells(), grid.Data));
            EnqueueTimerOperation(grid.BuildTime, UpdateLogGrid, new Tuple<Vector2Int[], ElementData>(grid.GetModifiedCellsDiscrete(), grid.Data));
            EnqueueTimerOperation(grid.BuildTime, grid.FinishConstruction, null);

            InvokeUsageFinishedEvent();
            // Clear drops the element, so the next grid needs InitializeWithElement again.
            Clear();
        }

        /// <summary>
        /// Gives the grid element the mesh of its tiles: tile (x, y) is the x-th along the grid's x axis and the y-th
        /// along its z axis from the corner at the position, towards the signs of the dimensions; holes are left out.
        /// </summary>
        public void GenerateGrid(GridElement gridElement, Vector3 position, float rotation, Vector2 dimensions, bool[] holes)
        {
            gridElement.transform.SetPositionAndRotation(position.ToFlat3(), Quaternion.Euler(0f, rotation, 0f));
            // Unit scale keeps each tileSize-wide quad the same width in the world.
            gridElement.transform.localScale = Vector3.one;
            Mesh mesh = GenerateGridMesh(gridElement.transform, gridElement.Data.size, dimensions, holes);
            gridElement.GetComponent<MeshFilter>().mesh = mesh;
            gridElement.GetComponent<MeshCollider>().sharedMesh = mesh.MakeDoubleSided();
            if (gridElement.TryGetComponent(out MaterialsTillingSetup tilling))
            {
                tilling.SetupMaterials(dimensions);
            }
        }

        private void HandlePositionPlacingMouse()
        {
            // Nothing moves while the pointer is over UI or before an element is set.
            if (IsMouseOverUI || _currentElement == null) { return; }

            // Starts from the last start or end, which the ref call then updates from the
            // pointer's hit.
            Vector3 position = _isSelectingStart ? _startPosition : _endPosition;
            GetRaycastedScreenPointPosition(Input.mousePosition, ref position);
            if (_isSelectingStart)
            {
                // Example with TileSize 2: a hit at x 5.3 gives a start x of 4, the lower corner
                // of its tile. The height comes from the hit.
                _startPosition = new Vector3(Mathf.FloorToInt(position.x / TileSize) * TileSize, position.y, Mathf.FloorToInt(position.z / TileSize) * TileSize);
            }
            // Before the press the end equals the start, so the grid is the single tile under the
            // pointer.
            _endPosition = position;
            UpdateGrid();

            if (_isSelectingStart)
            {
                StartPositionBroadcast?.Invoke(_startPosition);
            }
            else
            {
                EndPositionBroadcast?.Invoke(_endPosition, _dimensions, _quantity);
            }
            // Runs after UpdateGrid, so a release decides on this frame's quantity and block
            // reason.
            CheckForMouseInput();
        }

        private void CheckForMouseInput()
        {
            if (_isSelectingStart && Input.GetMouseButtonDown(0))
            {
                _isSelectingStart = false;
                // The press only fixes the start; returning here keeps a release in the same call
                // from being read.
                return;
            }
            if (!_isSelectingStart && Input.GetMouseButtonUp(0))
            {
                if (_quantity > 0 && _blockedReasonKey == ActionBlockedReasonKey.none)
                {
                    PlaceObject();
                }
                else
                {
                    ClearPreview();
                    BuildingStarted?.Invoke(_currentElement);
                }
            }
        }

        /// <summary>Works out the tiles from the start to the pointer, their holes, the quantity and what blocks it.</summary>
        private void UpdateGrid()
        {
            // Signed tile counts along x and z; a negative count means the grid runs from the
            // start towards smaller coordinates.
            _dimensions = new Vector2Int(TileCount(_startPosition.x, _endPosition.x), TileCount(_startPosition.z, _endPosition.z));
            Vector2Int count = new Vector2Int(Mathf.Abs(_dimensions.x), Mathf.Abs(_dimensions.y));
            _holes = new bool[count.x * count.y];
            _quantity = 0;
            _baseArea = null;
            ActionBlockedReasonKey firstReason = ActionBlockedReasonKey.none;
            for (int x = 0; x < count.x; x++)
            {
                for (int y = 0; y < count.y; y++)
                {
                    // Tile corners step away from the start in the sign of each dimension. The
                    // centre is half a tile towards +x and +z, which is where GenerateGridMesh
                    // draws that tile's quad.
                    Vector3 corner = _startPosition + new Vector3(x * TileSize * Math.Sign(_dimensions.x), 0f, y * TileSize * Math.Sign(_dimensions.y));
                    ActionBlockedReasonKey reason = CheckTile(corner + new Vector3(TileSize, 0f, TileSize) * 0.5f);
                    // With x outer and y inner, the first open tile in this order sets _baseArea,
                    // which every later tile must match.
                    _holes[x * count.y + y] = reason != ActionBlockedReasonKey.none;
                    if (reason == ActionBlockedReasonKey.none)
                    {
                        _quantity++;
                    }
                    else if (firstReason == ActionBlockedReasonKey.none)
                    {
                        firstReason = reason;
                    }
                }
            }
            // With no free tile, the first blocked tile's reason is shown. Otherwise holes are
            // allowed and only the gold check can block.
            if (_quantity == 0)
            {
                BlockReason(firstReason);
            }
            else
            {
                BlockReason(HasEnoughGold(GetOperationCost()) ? ActionBlockedReasonKey.none : ActionBlockedReasonKey.NotEnoughGold);
            }

            if (_preview != null)
            {
                _preview.transform.position = _startPosition.ToFlat3();
                // The last preview mesh is destroyed before the new one replaces it, so meshes do
                // not build up frame after frame.
                Destroy(_preview.GetComponent<MeshFilter>().sharedMesh);
                _preview.GetComponent<MeshFilter>().sharedMesh = GenerateGridMesh(_preview.transform, TileSize, _dimensions, _holes);
                _preview.SetAvailable(_blockedReasonKey == ActionBlockedReasonKey.none);
            }
        }

        /// <summary>Tiles from the start corner's tile to the tile of the end, signed by direction.</summary>
        private int TileCount(float start, float end)
        {
            // The start is already a tile corner, so rounding gives its exact index; the end is
            // floored to the tile it lies in. With TileSize 2 and start 4: end 9.3 gives 4 - 2 =
            // 2, so 3 tiles; end 3.5 gives 1 - 2 = -1, so -2 tiles.
            int difference = Mathf.FloorToInt(end / TileSize) - Mathf.RoundToInt(start / TileSize);
            // Zero never comes back: the same tile gives 1, and each direction counts both end
            // tiles.
            return difference >= 0 ? difference + 1 : difference - 1;
        }

        /// <summary>
        /// A tile may be laid when nothing of the collision mask stands on it and it lies on one area only, of an
        /// allowed tag, not under construction, and the same area as the grid's other tiles.
        /// </summary>
        private ActionBlockedReasonKey CheckTile(Vector3 centre)
        {
            // Half a tile less the margin across, and 2 units above and below the centre.
            Vector3 halfSize = new Vector3(TileSize / 2f - TILE_MARGIN, 2f, TileSize / 2f - TILE_MARGIN);
            if (Physics.CheckBox(centre, halfSize, Quaternion.identity, _currentElement.collisionMask))
            {
                return ActionBlockedReasonKey.CollisionDetected;
            }
            List<AreaElement> areas = new List<AreaElement>();
            // Only colliders on the area layer that carry an AreaElement count as ground.
            foreach (Collider collider in Physics.OverlapBox(centre, halfSize, Quaternion.identity, (int)LayerMaskBase.AreaElementLayerMask))
            {
                if (collider.TryGetComponent(out AreaElement area))
                {
                    areas.Add(area);
                }
            }
            // A tile over no area or over two, off the allowed tags, on another area than the
            // base, or on an area without AreaColisionHelper (which PlaceObject needs) becomes a
            // hole.
            if (areas.Count != 1 || !Array.Exists(_currentElement.AllowedTags, tag => areas[0].CompareTag(tag))
                || (_baseArea != null && areas[0] != _baseArea) || !areas[0].TryGetComponent(out AreaColisionHelper _))
            {
                return ActionBlockedReasonKey.WrongLayer;
            }
            if (areas[0].InConstruction)
            {
                return ActionBlockedReasonKey.ParentUnderConstruction;
            }
            // The first tile that passes fixes _baseArea; UpdateGrid resets it to null before each
            // pass.
            _baseArea = areas[0];
            return ActionBlockedReasonKey.none;
        }

        /// <summary>One quad per tile, in the space of the transform, lying on the areas under it.</summary>
        private Mesh GenerateGridMesh(Transform gridTransform, float tileSize, Vector2 dimensions, bool[] holes)
        {
            Vector2Int count = new Vector2Int(Mathf.Abs((int)dimensions.x), Mathf.Abs((int)dimensions.y));
            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<int> triangles = new List<int>();
            for (int x = 0; x < count.x; x++)
            {
                for (int y = 0; y < count.y; y++)
                {
                    if (holes[x * count.y + y])
                    {
                        continue;
                    }
                    // Same corner layout as UpdateGrid, but local to the given transform, so each
                    // quad always extends towards +x and +z from its corner.
                    Vector3 corner = new Vector3(x * tileSize * Math.Sign(dimensions.x), 0f, y * tileSize * Math.Sign(dimensions.y));
                    int first = vertices.Count;
                    vertices.Add(OnGround(gridTransform, corner));
                    // Corners go corner, +z, +x+z, +x. With the triangles below they wind
                    // clockwise seen from above, so the faces point up in Unity.
                    vertices.Add(OnGround(gridTransform, corner + new Vector3(0f, 0f, tileSize)));
                    vertices.Add(OnGround(gridTransform, corner + new Vector3(tileSize, 0f, tileSize)));
                    vertices.Add(OnGround(gridTransform, corner + new Vector3(tileSize, 0f, 0f)));
                    // Each tile gets the full 0 to 1 UV square, so the texture repeats once per
                    // tile.
                    uvs.AddRange(new[] { Vector2.zero, Vector2.up, Vector2.one, Vector2.right });
                    triangles.AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
                }
            }
            Mesh mesh = new Mesh { vertices = vertices.ToArray(), uv = uvs.ToArray(), triangles = triangles.ToArray() };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>The local point raised onto the area under it, just above it.</summary>
        private Vector3 OnGround(Transform gridTransform, Vector3 localPoint)
        {
            Vector3 world = gridTransform.TransformPoint(localPoint);
            // Casts from 100 units above, down over 200 units, so area surfaces up to 100 units
            // above or below the point are found.
            if (Physics.Raycast(new Vector3(world.x, world.y + 100f, world.z), Vector3.down, out RaycastHit hit, 200f, (int)LayerMaskBase.AreaElementLayerMask))
            {
                localPoint.y = gridTransform.InverseTransformPoint(hit.point).y + TILE_HEIGHT;
            }
            // On a miss the point keeps its given local height.
            return localPoint;
        }
    }
}
