/*
 * Runs the map editor's tools in the game scene the way a player uses them, and checks the
 * elements each tool builds, the per-element quantities the map reports and the money left
 * afterwards. Every test first calls LoadMap, which starts the game, builds the ground, both lawns
 * and the building from hand-made meshes, waits for the area initializer, and then fills the
 * fields and sets the money. Each tool is chosen through the tool selector or a menu method. The
 * tests then aim the mouse at world points through the main camera with PointAt, Click and Drag,
 * and each of these advances the engine one frame per input change.
 */
using System.Linq;
using CoAdapt.Launcher;
using Taldatec.CoAdapt;
using Taldatec.CoAdapt.Camera;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapEditor.Tools;
using Taldatec.CoAdapt.MapEditor.Tools.Building;
using Taldatec.CoAdapt.Simulator;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Reason = Taldatec.CoAdapt.MapEditor.Tools.EditorTool.ActionBlockedReasonKey;

namespace CoAdapt.Tests
{
    /// <summary>
    /// The map editor's tools as "SampleScene 1" joins them, used as the player uses them: chosen through the tool
    /// selector, pointed with the mouse through the camera, or through the methods the menus call. The map is 20 x 20 m:
    /// bare ground, a lawn (x 2..12, z 8..18), a second lawn touching it (x 12..17) and a building (x 15..19, z 1..5).
    /// </summary>
    public class ToolTests
    {
        /// <summary>
        /// Supplies the element data for the lawns, the building, its roof and the green roof,
        /// looked up by ID.
        /// </summary>
        private readonly DataAssets _assets = new DataAssets();
        /// <summary>
        /// These fields are only set by LoadMap, so every test must call it before using them.
        /// </summary>
        private MapData _map;
        private GeneralData _general;
        private ToolSelector _selector;
        private AreaElement _lawn;
        private AreaElement _secondLawn;
        private BuildingElement _building;

        private void LoadMap(int money)
        {
            Game.Start();
            SceneManager.LoadSceneNow(Scenes.GAME_SCENE);
            _map = Object.FindObjectOfType<MapData>();
            // The world is set to 20 x 20 m, matching the ground quad below that spans x and z
            // from 0 to 20.
            _map.WorldSize = new Vector2(20, 20);
            // This is the bare ground under everything, tagged "Ground"; a tree clicked on it at
            // (6, 0, 4) is refused with WrongLayer.
            var ground = new GameObject("Surface Solid", typeof(MeshFilter), typeof(MeshCollider)) { layer = 8, tag = "Ground" };
            ground.GetComponent<MeshFilter>().sharedMesh = Quad(0, 0, 20, 20, 0f);
            // The lawn is 10 x 10 = 100 m2 and the second lawn 5 x 10 = 50 m2; they share the edge
            // at x 12, which is what lets the merge test join them into 150 m2.
            _lawn = Area(2, 8, 12, 18);
            _secondLawn = Area(12, 8, 17, 18);
            // The building's footprint is 4 x 4 m, so its roof area is 16 m2 and its roof lies at
            // height 6, where the upgrade and demolish clicks aim.
            _building = Building(15, 1, 19, 5, 6f);
            AreaInitializer initializer = Object.FindObjectOfType<AreaInitializer>();
            bool initialized = false;
            // The handler is subscribed before FindAndInitialize, so a finish raised during that
            // call still sets the flag.
            initializer.OnInitializationFinished += () => initialized = true;
            initializer.FindAndInitialize();
            // The camera over the map, settled before the player points at it.
            Object.FindObjectOfType<CameraController>().Setup(new Vector3(10f, 0f, -3f), new Vector3(50f, 0f, 0f), 40f);
            // This runs at least 300 frames, then keeps going while the map is not yet
            // initialized, up to 3000 frames in all. For example, a map that is ready at frame 50
            // still gets 300 frames, and one that is ready at frame 1200 stops there.
            for (int i = 0; i < 300 || !initialized && i < 3000; i++)
            {
                Engine.Step();
            }
            // The test fails here with a clear message rather than later on a missing object.
            Assert.True(initialized, "the map did not initialize");
            _general = Object.FindObjectOfType<GeneralData>();
            _selector = Object.FindObjectOfType<ToolSelector>();
            // The money is set last, after the map has initialized and the data objects have been
            // found.
            Object.FindObjectOfType<GeneralDataCalculator>().InitializeWithStaticMoney(money);
        }

        #region Map

        /// <summary>
        /// Builds a flat rectangle at height y. Its corners run (x0,z0), (x0,z1), (x1,z1), (x1,z0),
        /// and the triangles 0,1,2 and 0,2,3 wind clockwise seen from above, which Unity treats as
        /// the front, so the face points up.
        /// </summary>
        private static Mesh Quad(float x0, float z0, float x1, float z1, float y)
        {
            var mesh = new Mesh
            {
                vertices = new[] { new Vector3(x0, y, z0), new Vector3(x0, y, z1), new Vector3(x1, y, z1), new Vector3(x1, y, z0) },
                triangles = new[] { 0, 1, 2, 0, 2, 3 }
            };
            // The vertices were assigned directly, so the normals and bounds are computed here for
            // the renderer and the collider.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>A lawn as the map generator makes an area: its mesh in world space, finished, with its collision helper.</summary>
        private AreaElement Area(float x0, float z0, float x1, float z1)
        {
            // The lawn sits 0.05 m above the ground quad, so a ray from above hits the lawn first.
            var area = new GameObject("Lawn", typeof(MeshRenderer), typeof(MeshFilter), typeof(MeshCollider)) { layer = 8, tag = "Grass" };
            area.GetComponent<MeshFilter>().sharedMesh = Quad(x0, z0, x1, z1, 0.05f);
            AreaElement element = area.AddComponent<AreaElement>();
            element.SetData(_assets.Elements[ID.lawn]);
            element.FinishConstruction();
            area.AddComponent<AreaColisionHelper>();
            return element;
        }

        /// <summary>A box building, walls and roof, as the map generator makes one.</summary>
        private BuildingElement Building(float x0, float z0, float x1, float z1, float height)
        {
            // Indices 0..3 are the ground corners, and the same corners raised by the height
            // become indices 4..7.
            Vector3[] corners = { new Vector3(x0, 0, z0), new Vector3(x0, 0, z1), new Vector3(x1, 0, z1), new Vector3(x1, 0, z0) };
            var vertices = corners.Concat(corners.Select(c => c + Vector3.up * height)).ToList();
            // The roof uses the same winding as Quad on the raised corners, so it faces up; the
            // box has no bottom face.
            var triangles = new System.Collections.Generic.List<int> { 4, 5, 6, 4, 6, 7 };
            for (int i = 0; i < 4; i++)
            {
                // The next index wraps around, so for i = 3 next is 0. For i = 0 the wall
                // triangles are 0,1,5 and 0,5,4, the wall along x0 from z0 to z1.
                int next = (i + 1) % 4;
                triangles.AddRange(new[] { i, next, next + 4, i, next + 4, i + 4 });
            }
            var mesh = new Mesh { vertices = vertices.ToArray(), triangles = triangles.ToArray() };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            var building = new GameObject("Building", typeof(MeshRenderer), typeof(MeshFilter), typeof(MeshCollider)) { layer = 6 };
            building.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            building.GetComponent<MeshFilter>().sharedMesh = mesh;
            BuildingElement element = building.AddComponent<BuildingElement>();
            element.SetData(_assets.Elements[ID.Building]);
            // The building carries both its own data and the roof data, and the upgrade tool later
            // puts the green roof on top of that roof.
            element.SetRoofData(_assets.Elements[ID.Roof]);
            return element;
        }

        /// <summary>
        /// Sums the second item of every SimpleList entry whose first item is the id, giving 0 when
        /// there is none. After two trees, for example, this is 2 x tree.size.
        /// </summary>
        private float Quantity(ID id) => _map.SimpleList().Where(entry => entry.Item1 == id).Sum(entry => entry.Item2);

        /// <summary>
        /// This is the data of the spawning entry the tests hand to the selector, so it is the same
        /// data the tool places and charges for.
        /// </summary>
        private static ElementData Data(ID id) => Scenes.Spawning[id].data;

        #endregion

        #region Player

        /// <summary>
        /// The world point is projected through the main camera and must land at least 20 pixels
        /// inside every screen edge; otherwise the test fails rather than clicking off-screen.
        /// </summary>
        private static void PointAt(Vector3 world)
        {
            Vector3 screen = UnityEngine.Camera.main.WorldToScreenPoint(world);
            Assert.InRange(screen.x, 20f, Screen.width - 20f);
            Assert.InRange(screen.y, 20f, Screen.height - 20f);
            Input.SetMousePosition(screen);
            Engine.Step();
        }

        /// <summary>
        /// Each press and each release gets its own frame, so the tool sees the button go down and
        /// come up separately.
        /// </summary>
        private static void Press(bool down)
        {
            if (down)
            {
                Input.Press(KeyCode.Mouse0);
            }
            else
            {
                Input.Release(KeyCode.Mouse0);
            }
            Engine.Step();
        }

        /// <summary>
        /// A click has no movement between the press and the release.
        /// </summary>
        private static void Click(Vector3 world)
        {
            PointAt(world);
            Press(true);
            Press(false);
        }

        /// <summary>
        /// The tool reads the start point at the press and the end point at the release, one frame
        /// after the move.
        /// </summary>
        private static void Drag(Vector3 from, Vector3 to)
        {
            PointAt(from);
            Press(true);
            PointAt(to);
            Press(false);
        }

        #endregion

        [Fact]
        public void PointToolPlantsOnAllowedGroundRefusesBareGroundAndCollisionsAndStopsWhenMoneyRunsOut()
        {
            LoadMap(2000);
            var point = Object.FindObjectOfType<PointBuildingTool>(true);
            ElementData tree = Data(ID.bigDecidousTree);
            System.Type tool = null;
            // Keeps the last tool type the selector reports, so the test can see whether the point
            // tool is still active.
            _selector.OnToolChanged += type => tool = type;
            _selector.SelectedElementToPlace(Scenes.Spawning[ID.bigDecidousTree]);

            Click(new Vector3(6f, 0f, 4f));
            Assert.Equal(Reason.WrongLayer, point.OperationBlockedReasonKey);
            // The point (4, 11) lies inside the lawn (x 2..12, z 8..18), so the first tree is
            // placed there.
            Click(new Vector3(4f, 0f, 11f));
            Assert.Equal(Reason.none, point.OperationBlockedReasonKey);
            // This point is only about 1.4 m from the first tree, so the tree is refused as a
            // collision.
            Click(new Vector3(5f, 0f, 12f));
            Assert.Equal(Reason.CollisionDetected, point.OperationBlockedReasonKey);
            // Refusals leave the point tool selected.
            Assert.Equal(typeof(PointBuildingTool), tool);
            Click(new Vector3(8f, 0f, 15f));

            Assert.Equal(2, Object.FindObjectsOfType<PointElement>().Length);
            Assert.Equal(2 * tree.size, Quantity(ID.bigDecidousTree));
            Assert.Equal(2000 - 2 * (int)tree.BuildCost, _general.Money);
            // 400 left cannot pay for a third tree: the selector is back on the selection tool.
            Assert.Equal(typeof(SelectionTool), tool);
        }

        [Fact]
        public void PointToolPlantsTheTreeTurnedAsThePressWasDragged()
        {
            LoadMap(5000);
            _selector.SelectedElementToPlace(Scenes.Spawning[ID.bigDecidousTree]);

            // Dragged 60 pixels to the right before the release, the tree turns by 60 degrees.
            PointAt(new Vector3(4f, 0f, 11f));
            Press(true);
            // The mouse moves by exactly 60 screen pixels instead of through PointAt, so the turn
            // does not depend on the camera.
            Input.SetMousePosition(Input.mousePosition + new Vector3(60f, 0f, 0f));
            Engine.Step();
            Press(false);

            PointElement tree = Assert.Single(Object.FindObjectsOfType<PointElement>());
            // A drag to the right is stored as a negative angle.
            Assert.Equal(-60f, tree.Rotation, 3);
            // An absolute dot product of 1 holds for both q and -q, so this checks that the
            // transform's yaw equals Rotation regardless of quaternion sign.
            Assert.Equal(1f, Mathf.Abs(Quaternion.Dot(Quaternion.Euler(0f, tree.Rotation, 0f), tree.transform.rotation)), 4);
        }

        [Theory]
        [InlineData(1f)]
        [InlineData(2f)]
        public void LineToolBuildsAHedgeBetweenTwoPointsAndRefusesWithoutMoney(float cellSize)
        {
            // 100 is not enough for the hedge, so the first drag must be refused with nothing
            // built.
            LoadMap(100);
            _map.SetCellSize(cellSize);
            var line = Object.FindObjectOfType<LineBuildingTool>(true);
            ElementData hedge = Data(ID.Hedge);
            _selector.SelectedElementToPlace(Scenes.Spawning[ID.Hedge]);

            // The drag runs along x 4.5 inside the lawn, from z 10.5 to z 17.
            Drag(new Vector3(4.5f, 0f, 10.5f), new Vector3(4.5f, 0f, 17f));
            Assert.Equal(Reason.NotEnoughGold, line.OperationBlockedReasonKey);
            Assert.Empty(Object.FindObjectsOfType<LineElement>());

            // The same drag is repeated with 1000.
            Object.FindObjectOfType<GeneralDataCalculator>().InitializeWithStaticMoney(1000);
            Drag(new Vector3(4.5f, 0f, 10.5f), new Vector3(4.5f, 0f, 17f));

            LineElement built = Assert.Single(Object.FindObjectsOfType<LineElement>());
            // The built size is 6 m for both cell sizes.
            Assert.Equal(6f, built.Size, 3);
            Assert.Equal(6f, Quantity(ID.Hedge), 3);
            // The line is charged its size times the build cost, rounded up.
            Assert.Equal(1000 - Mathf.CeilToInt(built.Size * hedge.BuildCost), _general.Money);
        }

        [Fact]
        public void GridToolLaysTilesOnTheLawnLeavingHolesOffItAndRefusesWithoutMoney()
        {
            LoadMap(100);
            var grid = Object.FindObjectOfType<GridBuildingTool>(true);
            ElementData bed = Data(ID.flowerBed);
            float lawn = Quantity(ID.lawn);
            _selector.SelectedElementToPlace(Scenes.Spawning[ID.flowerBed]);
            (Vector3 position, Vector2Int dimensions, int quantity) broadcast = default;
            // Keeps the last dimensions and quantity the grid tool broadcasts for its end
            // position.
            grid.EndPositionBroadcast += (position, dimensions, quantity) => broadcast = (position, dimensions, quantity);

            // The preview's tiles are made again each frame, and the mesh of the frame before is released.
            PointAt(new Vector3(10.5f, 0f, 9.5f));
            MeshFilter preview = Object.FindObjectOfType<Taldatec.CoAdapt.MapEditor.ObjectPreview>().GetComponent<MeshFilter>();
            Mesh previous = preview.sharedMesh;
            Engine.Step();
            // Unity's == reports a destroyed object as null, so this shows the earlier mesh was
            // released and a new one is in place.
            Assert.True(previous == null && preview.sharedMesh != null);

            // Two rows of four tiles from x 10 to 14: those on the lawn are laid; those on the second lawn are holes, a grid lies on one area.
            Drag(new Vector3(10.5f, 0f, 9.5f), new Vector3(13.5f, 0f, 10.5f));
            // The tiles from x 10 to 12 lie on the lawn: 2 columns x 2 rows = 4 tiles, out of a 4
            // x 2 grid.
            Assert.Equal((new Vector2Int(4, 2), 4), (broadcast.dimensions, broadcast.quantity));
            Assert.Equal(Reason.NotEnoughGold, grid.OperationBlockedReasonKey);
            Assert.Empty(Object.FindObjectsOfType<GridElement>());

            Object.FindObjectOfType<GeneralDataCalculator>().InitializeWithStaticMoney(1000);
            Drag(new Vector3(10.5f, 0f, 9.5f), new Vector3(13.5f, 0f, 10.5f));

            GridElement built = Assert.Single(Object.FindObjectsOfType<GridElement>());
            Assert.Equal(new Vector2(4, 2), built.GetBounds);
            // False entries in HoleMap are the laid tiles.
            Assert.Equal(4, built.HoleMap.Count(hole => !hole));
            Assert.Equal(4f, built.Size);
            Assert.Equal(4f, Quantity(ID.flowerBed));
            // The lawn's quantity drops by the 4 m2 the tiles cover.
            Assert.Equal(lawn - 4f, Quantity(ID.lawn), 3);
            // The grid cost is truncated with an int cast, unlike the rounding up used for lines
            // and areas.
            Assert.Equal(1000 - (int)(4 * bed.BuildCost), _general.Money);
            // The grid is registered with the lawn's collision helper, the area it lies on.
            Assert.Contains(built, _lawn.GetComponent<AreaColisionHelper>().GridElements);
        }

        [Fact]
        public void FillToolReSurfacesTheLawnAsAMeadow()
        {
            LoadMap(5000);
            ElementData lawnData = Data(ID.lawn), meadow = Data(ID.flowerMeadow);
            float lawn = Quantity(ID.lawn), size = _lawn.Size;
            GameObject surface = _lawn.gameObject;
            _selector.SelectedElementToPlace(Scenes.Spawning[ID.flowerMeadow]);

            // The point (7, 13) is inside the lawn.
            Click(new Vector3(7f, 0f, 13f));
            Engine.Step();

            Assert.Equal(meadow, surface.GetComponent<AreaElement>().Data);
            // The meadow takes over the whole 10 x 10 m lawn.
            Assert.Equal(100f, Quantity(ID.flowerMeadow), 3);
            Assert.Equal(lawn - 100f, Quantity(ID.lawn), 3);
            // Re-surfacing pays to demolish the old surface and to build the new one, each rounded
            // up separately.
            Assert.Equal(5000 - Mathf.CeilToInt(size * lawnData.DemolishCost) - Mathf.CeilToInt(size * meadow.BuildCost), _general.Money);
        }

        [Fact]
        public void FillToolRefusesAnAreaItCannotPayForOrWhoseTreeCannotStandOnTheNewGround()
        {
            LoadMap(1000);
            ElementData lawn = _lawn.Data;
            GameObject surface = _lawn.gameObject;
            _selector.SelectedElementToPlace(Scenes.Spawning[ID.bigDecidousTree]);
            Click(new Vector3(4f, 0f, 11f));

            // 200 left; a meadow ("Grass", where trees stand) over the 100 m2 lawn costs 100 x 15.
            _selector.SelectedElementToPlace(Scenes.Spawning[ID.flowerMeadow]);
            Click(new Vector3(7f, 0f, 13f));
            // A refused fill leaves the surface's data and the money unchanged.
            Assert.Equal(lawn, surface.GetComponent<AreaElement>().Data);
            Assert.Equal(200, _general.Money);

            // Enough for a pavement (100 x 80), but a tree stands only on "Grass" or "Ground", not on "Pavement".
            Object.FindObjectOfType<GeneralDataCalculator>().InitializeWithStaticMoney(10000);
            _selector.SelectedElementToPlace(Scenes.Spawning[ID.pavementPermable]);
            Click(new Vector3(7f, 0f, 13f));
            Assert.Equal(lawn, surface.GetComponent<AreaElement>().Data);
            Assert.Equal(10000, _general.Money);
        }

        [Fact]
        public void UpgradeToolGivesTheBuildingAGreenRoofAndTheUpgradeIsRemoved()
        {
            LoadMap(10000);
            ElementData roof = _assets.Elements[ID.greenRoofExtensive];
            _selector.EnableUpgradeTool(roof);

            // The point (17, 6, 3) is the middle of the roof, at the building's height of 6 m.
            Click(new Vector3(17f, 6f, 3f));

            Assert.True(_building.HasRoofUpgrade);
            // The roof area is the 4 x 4 m footprint.
            Assert.Equal(16f, _building.RoofArea, 3);
            Assert.Equal(16f, Quantity(ID.greenRoofExtensive), 3);
            int bought = Mathf.CeilToInt(_building.RoofArea * roof.BuildCost);
            Assert.Equal(10000 - bought, _general.Money);

            // The removal goes through the method the menus call, not through a click.
            Object.FindObjectOfType<BuildingUpgradeTool>(true).RemoveElementFromBuilding(_building, BuildingUpgradeTool.UpgradeType.Roof);

            Assert.False(_building.HasRoofUpgrade);
            Assert.Equal(0f, Quantity(ID.greenRoofExtensive), 3);
            // The removal charges the roof area times the demolish cost, rounded up, on top of the
            // earlier purchase.
            Assert.Equal(10000 - bought - Mathf.CeilToInt(_building.RoofArea * roof.DemolishCost), _general.Money);
        }

        [Fact]
        public void MoneyExactlyEqualToACostIsNotEnoughOneMoreIs()
        {
            // The test starts with no money; the exact cost is set once the building's roof area
            // is known.
            LoadMap(0);
            ElementData roof = _assets.Elements[ID.greenRoofExtensive];
            var upgrade = Object.FindObjectOfType<BuildingUpgradeTool>(true);
            var calculator = Object.FindObjectOfType<GeneralDataCalculator>();
            // A green roof costs its roof area (16 m2) x 150, rounded up; money must stay above zero after paying.
            int cost = Mathf.CeilToInt(_building.RoofArea * roof.BuildCost);
            calculator.InitializeWithStaticMoney(cost);
            _selector.EnableUpgradeTool(roof);

            Click(new Vector3(17f, 6f, 3f));
            Assert.Equal(Reason.NotEnoughGold, upgrade.OperationBlockedReasonKey);
            Assert.False(_building.HasRoofUpgrade);
            Assert.Equal(cost, _general.Money);

            calculator.InitializeWithStaticMoney(cost + 1);
            Click(new Vector3(17f, 6f, 3f));
            Assert.True(_building.HasRoofUpgrade);
            // After paying the cost from cost + 1, exactly 1 is left.
            Assert.Equal(1, _general.Money);
        }

        [Fact]
        public void DemolishToolRemovesATreeAndRefusesTheBuilding()
        {
            LoadMap(5000);
            ElementData tree = Data(ID.bigDecidousTree);
            _selector.SelectedElementToPlace(Scenes.Spawning[ID.bigDecidousTree]);
            Click(new Vector3(4f, 0f, 11f));
            var demolish = Object.FindObjectOfType<DemolishTool>(true);
            _selector.EnableDemolishTool();

            // The building is clicked first, so the refusal is checked before the tree is removed.
            Click(new Vector3(17f, 6f, 3f));
            Assert.Equal(Reason.CantRemoveBuildings, demolish.OperationBlockedReasonKey);
            Assert.False(demolish.CanRemoveCurrent);
            // Unity's != null is false for a destroyed object, so this shows the building still
            // exists.
            Assert.True(_building != null);

            Click(new Vector3(4f, 0f, 11f));
            // The engine runs one more frame before anything is checked.
            Engine.Step();

            Assert.Empty(Object.FindObjectsOfType<PointElement>());
            Assert.Equal(0f, Quantity(ID.bigDecidousTree));
            // Removing the tree also empties the lawn's list of elements on top.
            Assert.Empty(_lawn.GetComponent<AreaColisionHelper>().GetElementsOnTop);
            // The tree's build cost and demolish cost are each truncated to int.
            Assert.Equal(5000 - (int)tree.BuildCost - (int)tree.DemolishCost, _general.Money);
        }

        [Fact]
        public void CutingToolCutsTheLawnInTwoAlongTheLineAndThePartsKeepItsSize()
        {
            LoadMap(5000);
            float lawn = Quantity(ID.lawn);
            var cut = Object.FindObjectOfType<CutingTool>(true);
            bool placed = false;
            Object.FindObjectOfType<Taldatec.CoAdapt.MapEditor.CutIndicator>(true).OnFullyPlaced += () => placed = true;
            _selector.SelectCutingTool(_lawn);

            // Both clicks at x 5 lie just outside the lawn (z 8..18), so the cut line crosses it
            // from edge to edge.
            Click(new Vector3(5f, 0f, 7f));
            Click(new Vector3(5f, 0f, 19f));
            Assert.True(placed);
            // The cut only happens when this is called after the indicator is fully placed.
            cut.MakeObjectCut();
            Engine.Step();

            AreaElement[] parts = Object.FindObjectsOfType<AreaElement>().Where(area => area != _secondLawn).OrderBy(area => area.Size).ToArray();
            Assert.Equal(2, parts.Length);
            // The lawn spans x 2..12 and the cut is at x 5, so the parts are 3 x 10 = 30 m2 and 7
            // x 10 = 70 m2.
            Assert.Equal(30f, parts[0].Size, 3);
            Assert.Equal(70f, parts[1].Size, 3);
            Assert.All(parts, part => Assert.Equal(ID.lawn, part.Data.elementID));
            Assert.Equal(lawn, Quantity(ID.lawn), 3);
            // Cutting costs nothing.
            Assert.Equal(5000, _general.Money);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void MergingToolMergesTheTwoTouchingLawns(bool secondLawnPlaced)
        {
            LoadMap(5000);
            float lawn = Quantity(ID.lawn);
            if (secondLawnPlaced)
            {
                // The same lawn placed at (12, 0, 8) with its mesh around that point.
                _secondLawn.GetComponent<MeshFilter>().sharedMesh = Quad(0, 0, 5, 10, 0.05f);
                // The collider gets the same mesh, so rays hit the new shape.
                _secondLawn.GetComponent<MeshCollider>().sharedMesh = _secondLawn.GetComponent<MeshFilter>().sharedMesh;
                _secondLawn.transform.position = new Vector3(12f, 0f, 8f);
            }

            // The merge runs from the HUD button through the device's click line, and its output
            // is discarded.
            Device.Run("click HUD/Tools/MergeButton", System.IO.TextWriter.Null);
            Engine.Step();

            AreaElement merged = Assert.Single(Object.FindObjectsOfType<AreaElement>());
            // The merged area is 100 m2 of lawn plus 50 m2 of second lawn.
            Assert.Equal(150f, merged.Size, 3);
            Assert.Equal(lawn, Quantity(ID.lawn), 3);
            Assert.Equal(5000, _general.Money);
        }
    }
}
