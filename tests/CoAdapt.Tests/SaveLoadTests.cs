using System;
using System.IO;
using System.Linq;
using CoAdapt.Launcher;
using Taldatec.CoAdapt;
using Taldatec.CoAdapt.Camera;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapEditor.Tools;
using Taldatec.CoAdapt.Saver;
using Taldatec.CoAdapt.Simulator;
using Taldatec.CoAdapt.StoryMode;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;
using Scenario = Taldatec.CoAdapt.StoryMode.Scenario;

namespace CoAdapt.Tests
{
    /// <summary>
    /// Saving and loading as the scenes join them: a game or a map built with the tools is written by the GameSaver,
    /// listed and read back by the GameLoader, and started in a fresh scene by the map initializer the menu made.
    /// Each test keeps its files in a folder of its own.
    /// </summary>
    public class SaveLoadTests : OwnDataFolderTests
    {
        private static readonly DataAssets Assets = new DataAssets();

        #region Map

        /// <summary>
        /// A 20 x 20 m map as the map generator leaves it, with its preview: the ground, a lawn (x 2..12, z 8..18) and a
        /// box building (x 15..19, z 1..5, 6 m); the story controller gets the scenario the menu chose, and the map initializes.
        /// </summary>
        internal static StoryModeController LoadMap(string scene, Scenario.ID scenario)
        {
            SceneManager.LoadSceneNow(scene);
            Object.FindObjectOfType<MapData>().WorldSize = new Vector2(20, 20);
            var ground = new GameObject("Surface Solid", typeof(MeshFilter), typeof(MeshCollider)) { layer = 8, tag = "Ground" };
            ground.GetComponent<MeshFilter>().sharedMesh = Box(0, 0, 20, 20, 0f, 0f);
            var lawn = new GameObject("Lawn", typeof(MeshRenderer), typeof(MeshFilter), typeof(MeshCollider)) { layer = 8, tag = "Grass" };
            lawn.GetComponent<MeshFilter>().sharedMesh = Box(2, 8, 12, 18, 0.05f, 0.05f);
            lawn.AddComponent<AreaElement>().SetData(Assets.Elements[ID.lawn]);
            lawn.AddComponent<AreaColisionHelper>();
            var building = new GameObject("Building", typeof(MeshRenderer), typeof(MeshFilter), typeof(MeshCollider)) { layer = 6 };
            building.GetComponent<MeshFilter>().sharedMesh = Box(15, 1, 19, 5, 0f, 6f);
            building.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            building.AddComponent<BuildingElement>().SetData(Assets.Elements[ID.Building]);
            building.GetComponent<BuildingElement>().SetRoofData(Assets.Elements[ID.Roof]);
            Directory.CreateDirectory(Application.persistentDataPath + "/tmp");
            File.WriteAllBytes(Application.persistentDataPath + "/tmp/map_preview.png", new Texture2D(8, 8).EncodeToPNG());

            StoryModeController story = Object.FindObjectOfType<StoryModeController>();
            // None leaves the controller without a scenario; any other ID indexes the scenes'
            // scenario list.
            story.SetScenario(scenario == Scenario.ID.none ? null : Scenes.Scenarios[(int)scenario]);
            Object.FindObjectOfType<AreaInitializer>().FindAndInitialize();
            // The camera looks over the map, so that map points turn into screen points for the
            // clicks.
            Object.FindObjectOfType<CameraController>().Setup(new Vector3(10f, 0f, -3f), new Vector3(50f, 0f, 0f), 40f);
            // Frames for the map to initialize.
            Engine.Step(300);
            return story;
        }

        /// <summary>A box (x0, z0)..(x1, z1) from y0 to y1, its top and walls; flat when y0 == y1.</summary>
        private static Mesh Box(float x0, float z0, float x1, float z1, float y0, float y1)
        {
            // The corners run clockwise seen from above, so the top faces up.
            Vector3[] corners = { new Vector3(x0, y0, z0), new Vector3(x0, y0, z1), new Vector3(x1, y0, z1), new Vector3(x1, y0, z0) };
            var vertices = corners.Select(c => new Vector3(c.x, y1, c.z)).ToList();
            var triangles = new System.Collections.Generic.List<int> { 0, 1, 2, 0, 2, 3 };
            if (y1 > y0)
            {
                vertices.AddRange(corners);
                for (int i = 0; i < 4; i++)
                {
                    int next = (i + 1) % 4;
                    // Each wall is two triangles joining the bottom corners (index + 4) to the top
                    // ones.
                    triangles.AddRange(new[] { i + 4, next + 4, next, i + 4, next, i });
                }
            }
            var mesh = new Mesh { vertices = vertices.ToArray(), triangles = triangles.ToArray() };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        #endregion

        #region Player

        private static void Click(Vector3 world) => Drag(world, world);

        /// <summary>Presses the mouse over one point of the map and lets it go over another, a frame each.</summary>
        private static void Drag(Vector3 from, Vector3 to)
        {
            // Each step takes its own frame, so the tool sees hover, press, move and release
            // apart.
            Input.SetMousePosition(UnityEngine.Camera.main.WorldToScreenPoint(from));
            Engine.Step();
            Input.Press(KeyCode.Mouse0);
            Engine.Step();
            Input.SetMousePosition(UnityEngine.Camera.main.WorldToScreenPoint(to));
            Engine.Step();
            Input.Release(KeyCode.Mouse0);
            Engine.Step();
        }

        /// <summary>A tree, a hedge, a flower bed and a green roof, placed with the tools.</summary>
        private static void Build()
        {
            ToolSelector selector = Object.FindObjectOfType<ToolSelector>();
            selector.SelectedElementToPlace(Scenes.Spawning[ID.bigDecidousTree]);
            // The tree, hedge and flower bed all lie on the lawn (x 2..12, z 8..18).
            Click(new Vector3(4f, 0f, 11f));
            selector.SelectedElementToPlace(Scenes.Spawning[ID.Hedge]);
            Drag(new Vector3(8.5f, 0f, 10.5f), new Vector3(8.5f, 0f, 17f));
            selector.SelectedElementToPlace(Scenes.Spawning[ID.flowerBed]);
            Drag(new Vector3(10.5f, 0f, 14.5f), new Vector3(11.5f, 0f, 15.5f));
            selector.EnableUpgradeTool(Assets.Elements[ID.greenRoofExtensive]);
            // The top of the building (x 15..19, z 1..5, 6 m high).
            Click(new Vector3(17f, 6f, 3f));
        }

        /// <summary>Lets the clock run (again) until the game day.</summary>
        private static void RunUntil(StoryModeController story, float day)
        {
            story.ResumeTime();
            // Capped at 100000 frames; the caller's next assertion shows whether the day was
            // reached.
            for (int i = 0; i < 100000 && story.CurrentTime < day; i++)
            {
                Engine.Step();
            }
        }

        internal static void Save(Action<GameSaver> save)
        {
            GameSaver saver = Object.FindObjectOfType<GameSaver>();
            bool saved = false;
            // Subscribed before saving, so a quick finish is not missed.
            saver.OnSaveFinished += () => saved = true;
            save(saver);
            // The file is written in the background while the frames run.
            for (int i = 0; i < 5000 && !saved; i++)
            {
                Engine.Step();
                System.Threading.Thread.Sleep(1);
            }
            Assert.True(saved);
        }

        #endregion

        /// <summary>The map: its elements where they stand, and the quantities of each element on it.</summary>
        private static string[] Map()
        {
            // Sorted text, so the order in which objects are found does not matter.
            string[] elements = Object.FindObjectsOfType<MapElement>().Select(element => element switch
            {
                BuildingElement building => $"building roof {building.RoofArea:0.#} {building.HasRoofUpgrade && building.GetRoofID == ID.greenRoofExtensive}",
                LineElement line => $"line {line.Data.elementID} {string.Join(" ", line.Points)} {line.Size:0.##}",
                GridElement grid => $"grid {grid.Data.elementID} {grid.Position} {grid.GetBounds} {string.Join("", grid.HoleMap.Select(hole => hole ? 1 : 0))}",
                _ => $"{element.GetType().Name} {element.Data.elementID} {element.transform.position} {element.Size:0.##} {element.InConstruction}"
            }).OrderBy(text => text).ToArray();
            // Quantities within 0.001 of zero are left out, so an element missing on one side and
            // near zero on the other compares equal.
            string[] quantities = Object.FindObjectOfType<MapData>().SimpleList().Where(entry => Math.Abs(entry.Item2) > 0.001f)
                .Select(entry => $"{entry.Item1} {entry.Item2:0.##}").OrderBy(text => text).ToArray();
            return elements.Concat(quantities).ToArray();
        }

        /// <summary>What the player sees of the game: the map, money, indicators, clock and camera.</summary>
        private static string[] State()
        {
            var simulation = Object.FindObjectOfType<SimulationData>();
            var story = Object.FindObjectOfType<StoryModeController>();
            var camera = Object.FindObjectOfType<CameraController>();
            return Map().Concat(new[]
            {
                $"money {Object.FindObjectOfType<GeneralData>().Money}",
                $"indicators {simulation.AverageTemperature:0.##} {simulation.OxygenProduction:0.##} {simulation.CarbonDioxideAbsorbtion:0.##} {simulation.WaterInterception:0.##} "
                    + $"{simulation.MaintanceCosts:0.##} {simulation.EnergyConsumption:0.##} {simulation.BiologicalDiversityAverage:0.##} {simulation.SocialBenefitsAverage:0.##}",
                $"story {story.ScenarioId} tick {story.CurrentTick} effect {story.ScenarioEffectMultiplier:0.##}",
                $"camera {camera.transform.position} {camera.EulerAngles} {camera.CurrentZoom}"
            }).ToArray();
        }

        [Fact]
        public void ASavedGameLoadsBackInAFreshSceneAsItWasSaved()
        {
            Game.Start();
            StoryModeController story = LoadMap(Scenes.GAME_SCENE, Scenario.ID.taxRaise);
            Object.FindObjectOfType<GeneralDataCalculator>().InitializeWithStaticMoney(20000);
            Build();
            // A month and more: everything is built and the tax has risen once.
            RunUntil(story, 35f);
            // Moved away from where LoadMap put it, so the load has to restore this view and not
            // the scene's default.
            Object.FindObjectOfType<CameraController>().Setup(new Vector3(8f, 0f, 6f), new Vector3(60f, 30f, 0f), 25f);
            // The pause menu stops the clock, then saves.
            story.PauseTime();
            // One frame after pausing, before the state is read.
            Engine.Step();
            string[] saved = State();
            Save(saver => saver.SaveGameState());

            SceneManager.LoadSceneNow(Scenes.GAME_SCENE);
            GameLoader.SaveHeader header = Assert.Single(Object.FindObjectOfType<GameLoader>().GetGameSaveFiles());
            Assert.Equal((int)Scenario.ID.taxRaise, header.ScenarioId);
            MapInitializer.Instance.FindLoaderAndLoad(header.File.FullName);
            // The pause menu starts out closed, with the clock running: the player opens it again.
            Engine.Step();
            Object.FindObjectOfType<StoryModeController>().PauseTime();
            Engine.Step(2);

            Assert.Equal(saved, State());
            // The clock runs on from where it stopped: the tax rises again after its second month.
            story = Object.FindObjectOfType<StoryModeController>();
            RunUntil(story, 65f);
            // Two raises of 5%: 1.1025.
            Assert.Equal(1.05f * 1.05f, story.ScenarioEffectMultiplier, 3);
        }

        [Fact]
        public void ATreeStillGrowingWhenSavedGrowsOnAfterLoadingUntilItsDay()
        {
            Game.Start();
            StoryModeController story = LoadMap(Scenes.GAME_SCENE, Scenario.ID.taxRaise);
            Object.FindObjectOfType<GeneralDataCalculator>().InitializeWithStaticMoney(20000);
            Object.FindObjectOfType<ToolSelector>().SelectedElementToPlace(Scenes.Spawning[ID.bigDecidousTree]);
            Click(new Vector3(4f, 0f, 11f));
            // Read before saving, to compare with the loaded tree to two decimals.
            float finish = Object.FindObjectOfType<PointElement>().ConstructionFinishTime;
            RunUntil(story, 3f);
            story.PauseTime();
            Save(saver => saver.SaveGameState());
            // The save is loaded where no map preview was kept yet, as on another computer.
            Directory.Delete(Path.Combine(Application.persistentDataPath, "tmp"), true);

            SceneManager.LoadSceneNow(Scenes.GAME_SCENE);
            MapInitializer.Instance.FindLoaderAndLoad(Object.FindObjectOfType<GameLoader>().GetGameSaveFiles()[0].File.FullName);
            story = Object.FindObjectOfType<StoryModeController>();
            PointElement tree = Object.FindObjectOfType<PointElement>();
            Assert.True(tree.InConstruction);
            Assert.Equal(finish, tree.ConstructionFinishTime, 2);
            // Just before its day, the tree is still growing and not yet counted.
            RunUntil(story, finish - 0.1f);
            Assert.True(tree.InConstruction);
            Assert.DoesNotContain(Object.FindObjectOfType<MapData>().SimpleList(), entry => entry.Item1 == ID.bigDecidousTree && entry.Item2 > 0f);
            RunUntil(story, finish + 0.1f);

            Assert.False(tree.InConstruction);
            // Once grown, it counts at its full size.
            Assert.Contains((ID.bigDecidousTree, Assets.Elements[ID.bigDecidousTree].size), Object.FindObjectOfType<MapData>().SimpleList());
        }

        [Fact]
        public void ASaveThatCouldNotWriteItsFileKeepsThePreviousSaveAndTheNextSaveWritesIt()
        {
            Game.Start();
            LoadMap(Scenes.GAME_SCENE, Scenario.ID.taxRaise);
            Save(saver => saver.SaveGameState());
            string file = Assert.Single(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "SaveFiles")));
            byte[] previous = File.ReadAllBytes(file);

            // Another program reads the save while the game saves again: the file cannot be written.
            bool failed = false;
            // Only this exact error text counts as the failure.
            Action<string, LogType> onMessage = (text, type) => failed |= type == LogType.Error && text == "Saving file failed";
            Debug.MessageLogged += onMessage;
            // FileShare.Read lets others read but not write, so the save's write fails while the
            // stream is open.
            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Object.FindObjectOfType<GameSaver>().SaveGameState();
                // Waits inside the using block, so the file stays open until the failure is
                // logged.
                for (int i = 0; i < 5000 && !failed; i++)
                {
                    Engine.Step();
                    System.Threading.Thread.Sleep(1);
                }
            }
            Debug.MessageLogged -= onMessage;
            Assert.True(failed);
            Assert.Equal(previous, File.ReadAllBytes(file));

            // A new amount, so the next file differs from the previous one.
            Object.FindObjectOfType<GeneralDataCalculator>().InitializeWithStaticMoney(12345);
            Save(saver => saver.SaveGameState());
            // The same file, rewritten: still exactly one.
            Assert.Equal(file, Assert.Single(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "SaveFiles"))));
            Assert.Equal(12345, Object.FindObjectOfType<GameLoader>().LoadFilePath(file).compressedSaveData.m);
        }

        [Fact]
        public void AMapSavedInTheEditorStartsTheModeChosenForTheNewGame()
        {
            Game.Start();
            LoadMap(Scenes.EDITOR_SCENE, Scenario.ID.none);
            Build();
            string[] map = Map();
            Save(saver => saver.SaveMapState("Osiedle"));
            // The editor goes back to the main menu.
            Engine.Step();

            SceneManager.LoadSceneNow(Scenes.GAME_SCENE);
            GameLoader.SaveHeader header = Assert.Single(Object.FindObjectOfType<GameLoader>().GetMapSaveFiles());
            Assert.Equal(("Osiedle", (int)Scenario.ID.none), (header.MapName, header.ScenarioId));
            StoryModeController story = Object.FindObjectOfType<StoryModeController>();
            // Set before the load, which then takes the menu's scenario and not the map's.
            story.SetScenario(Scenes.Scenarios[(int)Scenario.ID.rain]);
            MapInitializer.Instance.FindLoaderAndLoadOverrideScenario(header.File.FullName);
            Engine.Step(3);

            Assert.Equal(map, Map());
            // A new game starts at tick 0.
            Assert.Equal((Scenario.ID.rain, 0), (story.ScenarioId, (int)story.CurrentTick));
            // The editor's unlimited money gives way to the story's starting money.
            Assert.InRange(Object.FindObjectOfType<GeneralData>().Money, 1, int.MaxValue - 1);
            Assert.Equal("Osiedle", MapInitializer.Instance.MapName);
        }

        [Fact]
        public void AFolderWithNoSavesGivesAnEmptyList()
        {
            Game.Start();
            SceneManager.LoadSceneNow(Scenes.GAME_SCENE);
            GameLoader loader = Object.FindObjectOfType<GameLoader>();

            // No save has been made in this test's folder.
            Assert.Empty(loader.GetGameSaveFiles());
            // An existing but empty maps folder lists nothing either.
            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "SaveMaps"));
            Assert.Empty(loader.GetMapSaveFiles());
        }
    }
}
