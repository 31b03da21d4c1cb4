/*
 * Builds the map's simulation state from the elements placed in the scene. FindAndInitialize sets
 * up the fog effect and the building grid at once, then a coroutine waits and gathers the active
 * area, building, point, grid and line elements with FindObjectsOfType. It hands them to
 * InitializeFromElementList, which finishes each element's construction and records its quantity
 * and occupied cells in the shared MapData. Starting values and extreme values are then computed a
 * frame apart, and OnInitializationFinished is raised. Ground starts at the full world area and
 * shrinks by each area's size and each building's roof area. InitializeAfterLoad skips all element
 * counting.
 */
using System.Collections;
using System.Collections.Generic;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.Extensions;
using Taldatec.CoAdapt.MapEditor;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.Utilities;
using UnityEngine;
using UnityEngine.VFX;
using Debug = UnityEngine.Debug;

namespace Taldatec.CoAdapt.Simulator
{
    /// <summary>
    /// This class initializes all the required variable on the start of the map
    /// </summary>
    public class AreaInitializer : MonoBehaviour
    {
        /// <summary>
        /// Shared store that every step writes to: element quantities, the existence grid of
        /// occupied cells and the collision squares.
        /// </summary>
        [SerializeField] private MapData _mapData;
        /// <summary>
        /// Element whose quantity starts at the whole world area and is reduced by whatever covers
        /// the ground.
        /// </summary>
        [SerializeField] private ElementData _groundData;
        [SerializeField] private ExtremeValuesCalculator _extremeValuesCalculator;
        [SerializeField] private SimulationListener _simulationListener;
        [SerializeField] private VisualEffect _fogOfWar;
        [SerializeField] private CombineGridMeshes _gridMeshController;

        public delegate void FinishedAction();

        /// <summary>
        /// Raised at the end of both the coroutine path and InitializeAfterLoad, so subscribers get
        /// one signal whichever path ran.
        /// </summary>
        public event FinishedAction OnInitializationFinished;

        private IEnumerator Start()
        {
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// The coroutine runs synchronously only up to its first one-second wait, so the fog and
        /// grid setup below finish before any element is counted. Data is ready only once
        /// OnInitializationFinished fires.
        /// </summary>
        public void FindAndInitialize()
        {
            StartCoroutine(InitializeCoroutine());

            SetupFogOfWar();

            // Needs an active object named "Surface Solid" in the scene, because the building grid
            // is set up under its transform.
            _gridMeshController.SetupBuildingGrid(GameObject.Find("Surface Solid").transform);
        }

        /// <summary>
        /// The main class for initializing map values. Should be the first call for the init.
        /// </summary>
        public void InitializeFromElementList(AreaElement[] areas, BuildingElement[] buildings,
            PointElement[] pointElements, GridElement[] gridElements, LineElement[] lineElements)
        {
            // Ground must be set first so that the later area and roof subtractions apply to the
            // full world area. Collision helpers come after grids, because they take grid sizes
            // back off area quantities. The squares are recalculated last, after every
            // existence-grid write.
            InitializeGround();
            InitializeAreas(areas);
            InitializeBuildings(buildings);
            InitializePoints(pointElements);
            InitializeGrids(gridElements);
            InitializeLines(lineElements);
            InitializeAreaCollisionHelpers(pointElements, gridElements, lineElements);
            RecalculateMapCollisionGrid();
        }

        private void InitializeGround()
        {
            // For example, a 100 by 80 world starts the ground quantity at 8000.
            _mapData.UpdateElementQuantity(_groundData,
                _mapData.WorldSize.x * _mapData.WorldSize.y,
                false);
        }

        private void InitializeAreas(AreaElement[] areas)
        {
            foreach (var areaElement in areas)
            {
                //Finish up the construction
                areaElement.FinishConstruction();

                // The area's size is added to its own element and removed from ground, so an area
                // of 200 in that world leaves 7800 ground.
                _mapData.UpdateElementQuantity(areaElement.Data, areaElement.Size, false);
                _mapData.UpdateElementQuantity(_groundData, -areaElement.Size, true);
            }
        }

        private void InitializeBuildings(BuildingElement[] buildings)
        {
            foreach (var buildingElement in buildings)
            {
                // Roof, wall, volume and height are measured from the mesh and passed to the
                // building before its Volume, RoofArea and WallArea are read below.
                var size = CalculateBuildingSize(buildingElement);
                buildingElement.SetSize(size.roof, size.wall, size.volume, size.height);

                _mapData.UpdateElementQuantity(buildingElement.Data, buildingElement.Volume, false);
                _mapData.UpdateElementQuantity(buildingElement.RoofData, buildingElement.RoofArea, false);
                // Only the roof footprint covers ground, so it is subtracted the same way an
                // area's size is.
                _mapData.UpdateElementQuantity(_groundData, -buildingElement.RoofArea, true);

                // One cell set is reused for the building and for each upgrade, so all of them
                // occupy the same footprint in the existence grid.
                Vector2Int[] modifiedCells = buildingElement.GetModifiedCells();
                _mapData.AddToExistanceGrid(modifiedCells, buildingElement.Data);

                // Each upgrade is counted on its own. PV and roof upgrades are measured by roof
                // area and the wall upgrade by wall area.
                if (buildingElement.HasPVUpgrade)
                {
                    buildingElement.FinishPvConstruction();
                    _mapData.UpdateElementQuantity(buildingElement.PvUpgrade, buildingElement.RoofArea, false);
                    _mapData.AddToExistanceGrid(modifiedCells, buildingElement.PvUpgrade);
                }

                if (buildingElement.HasRoofUpgrade)
                {
                    buildingElement.FinishRoofConstruction();
                    _mapData.UpdateElementQuantity(buildingElement.RoofUpgrade, buildingElement.RoofArea, false);
                    _mapData.AddToExistanceGrid(modifiedCells, buildingElement.RoofUpgrade);
                }

                if (buildingElement.HasWallUpgrade)
                {
                    buildingElement.FinishWallConstrucion();
                    _mapData.UpdateElementQuantity(buildingElement.WallUpgrade, buildingElement.WallArea, false);
                    _mapData.AddToExistanceGrid(modifiedCells, buildingElement.WallUpgrade);
                }
            }
        }

        private void InitializePoints(PointElement[] pointElements)
        {
            foreach (var pointElement in pointElements)
            {
                // Convert from 3D coordinates to flat Vector 2;
                pointElement.SetPositionAndRotation(pointElement.transform.position.ConvertToFlat2(),
                    pointElement.transform.rotation.eulerAngles.y);
                // Position and Y rotation are taken from the transform and flattened before
                // construction is finished.
                pointElement.FinishConstruction();
                _mapData.UpdateElementQuantity(pointElement.Data, pointElement.Size, false);
                _mapData.AddToExistanceGrid(pointElement.GetModifiedCells(), pointElement.Data);
            }
        }

        private void InitializeGrids(GridElement[] gridElements)
        {
            foreach (var gridElement in gridElements)
            {
                gridElement.FinishConstruction();
                _mapData.UpdateElementQuantity(gridElement.Data, gridElement.Size, false);
                _mapData.AddToExistanceGrid(gridElement.GetModifiedCells(), gridElement.Data);
            }
        }

        private void InitializeLines(LineElement[] lineElements)
        {
            foreach (var lineElement in lineElements)
            {
                lineElement.FinishConstruction();
                _mapData.UpdateElementQuantity(lineElement.Data, lineElement.Size, false);
                _mapData.AddToExistanceGrid(lineElement.GetModifiedCells(), lineElement.Data);
            }
        }

        private void InitializeAreaCollisionHelpers(PointElement[] pointElements, GridElement[] gridElements,
            LineElement[] lineElements)
        {
            // Setup Collision helpers

            for (int i = 0; i < gridElements.Length; i++)
            {
                // The box has half-extents of 0.5, so it is a unit cube turned by the grid
                // element's Y rotation and tested only against the area-element layer. The first
                // overlapping area takes the grid's size off its quantity and records the element,
                // and the break stops any other area from being charged.
                foreach (Collider col in Physics.OverlapBox(gridElements[i].Position, Vector3.one * 0.5f,
                             Quaternion.Euler(0, gridElements[i].Rotation, 0), (int)LayerMaskBase.AreaElementLayerMask))
                {
                    if (col.TryGetComponent(out AreaElement area))
                    {
                        _mapData.UpdateElementQuantity(area.Data, -gridElements[i].Size, false);
                        area.GetComponent<AreaColisionHelper>().AddElementOnTop(gridElements[i]);
                        break;
                    }
                }
            }

            for (int i = 0; i < pointElements.Length; i++)
            {
                // Points use a box of half-extent 1 with no rotation. Every overlapping area
                // records the point, and no quantity changes.
                foreach (Collider col in Physics.OverlapBox(pointElements[i].Position, Vector3.one,
                             Quaternion.identity,
                             (int)LayerMaskBase.AreaElementLayerMask))
                {
                    if (col.TryGetComponent(out AreaElement area))
                    {
                        area.GetComponent<AreaColisionHelper>().AddElementOnTop(pointElements[i]);
                    }
                }
            }
        }

        private void RecalculateMapCollisionGrid()
        {
            // Passes every cell of the world, so the whole collision grid is rebuilt rather than
            // only the cells that changed.
            _mapData.UpdateSquares(GetAllSquares(_mapData.WorldSize));
        }

        private Vector2Int[] GetAllSquares(Vector2 worldSize)
        {
            // Partial cells round up. A 100 by 80 world with cell size 3 gives 34 by 27, which is
            // 918 squares.
            var gridSize = new Vector2Int(Mathf.CeilToInt(worldSize.x / _mapData.CellSize),
                Mathf.CeilToInt(worldSize.y / _mapData.CellSize));

            Vector2Int[] squaresArray = new Vector2Int[gridSize.x * gridSize.y];

            // Fills the array column by column, so index equals i * gridSize.y + j, giving (0,0),
            // (0,1) and onward.
            for (int i = 0, index = 0; i < gridSize.x; i++)
            for (int j = 0; j < gridSize.y; j++, index++)
            {
                squaresArray[index] = new Vector2Int(i, j);
            }

            return squaresArray;
        }

        /// <summary>
        /// A triangle whose three vertices share the exact same y counts as roof, so any flat face
        /// at any height does, including a bottom face. All others count as wall, and only wall
        /// vertices set the height range. Volume is roof area times height: a box with a 10 by 10
        /// top and 6-high walls gives roof 100, height 6 and volume 600.
        /// </summary>
        private (float roof, float wall, float volume, float height) CalculateBuildingSize(
            BuildingElement building)
        {
            // Item1 to Item4 match the named return order of roof, wall, volume and height.
            var returnValue = (0f, 0f, 0f, 0f);
            // Get mesh from building
            var mesh = building.GetComponent<MeshFilter>().mesh;

            // Find all the roof triangles
            List<(int, int, int)> roofTriangles = new List<(int, int, int)>();
            List<(int, int, int)> wallTriangles = new List<(int, int, int)>();

            float minHeight = float.PositiveInfinity;
            float maxHeight = float.NegativeInfinity;

            for (int i = 0; i < mesh.triangles.Length; i += 3)
            {
                if (mesh.vertices[mesh.triangles[i]].y == mesh.vertices[mesh.triangles[i + 1]].y &&
                    mesh.vertices[mesh.triangles[i]].y == mesh.vertices[mesh.triangles[i + 2]].y)
                {
                    roofTriangles.Add((mesh.triangles[i], mesh.triangles[i + 1], mesh.triangles[i + 2]));
                }
                else
                {
                    wallTriangles.Add((mesh.triangles[i], mesh.triangles[i + 1], mesh.triangles[i + 2]));

                    CheckMinMax(mesh.vertices[mesh.triangles[i]].y, ref minHeight, ref maxHeight);
                    CheckMinMax(mesh.vertices[mesh.triangles[i + 1]].y, ref minHeight, ref maxHeight);
                    CheckMinMax(mesh.vertices[mesh.triangles[i + 2]].y, ref minHeight, ref maxHeight);
                }
            }

            returnValue.Item1 = mesh.vertices.CalculateMeshArea(roofTriangles);
            returnValue.Item4 = maxHeight - minHeight;
            returnValue.Item3 = returnValue.Item1 * returnValue.Item4;
            returnValue.Item2 = mesh.vertices.CalculateMeshArea(wallTriangles);


            return returnValue;
        }


        /// <summary>
        /// The two checks are independent, so the first value sets both min and max.
        /// </summary>
        void CheckMinMax(float val, ref float min, ref float max)
        {
            if (val < min)
            {
                min = val;
            }

            if (val > max)
            {
                max = val;
            }
        }

        private void SetupFogOfWar()
        {
            // The world size goes to the effect's "WorldBounds" property before the object is
            // activated, so the effect starts with its bounds already set.
            _fogOfWar.SetVector2("WorldBounds", _mapData.WorldSize);
            _fogOfWar.gameObject.SetActive(true);
        }

        private IEnumerator InitializeCoroutine()
        {
            // Waits one second of scaled game time before the listener prepares its parameters and
            // the scene is searched.
            yield return new WaitForSeconds(1);
            _simulationListener.InitializeParameters();

            AreaElement[] areaElements = FindObjectsOfType<AreaElement>();
            BuildingElement[] buildingElements = FindObjectsOfType<BuildingElement>();
            PointElement[] pointElements = FindObjectsOfType<PointElement>();
            GridElement[] gridElements = FindObjectsOfType<GridElement>();
            LineElement[] lineElements = FindObjectsOfType<LineElement>();

            InitializeFromElementList(areaElements, buildingElements, pointElements, gridElements, lineElements);
            // Starting values are set half a second after counting, and extremes one frame after
            // that, so each step reads the results of the step before it.
            yield return new WaitForSeconds(0.5f);
            _simulationListener.SetupStartingValues();
           
            yield return null;
            _extremeValuesCalculator.CalculateExtremeValues();
            
            yield return null;
            OnInitializationFinished?.Invoke();
        }

        /// <summary>
        /// Sets the global shader float "_Reflection" to 0 and raises the finished event
        /// synchronously. It does not gather elements or touch MapData quantities.
        /// </summary>
        public void InitializeAfterLoad()
        {
            SetupFogOfWar();
            Shader.SetGlobalFloat("_Reflection", 0);
            _gridMeshController.SetupBuildingGrid(GameObject.Find("Surface Solid").transform);
            OnInitializationFinished?.Invoke();
        }
    }
}
