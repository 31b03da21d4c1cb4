/*
 * Drives the game's screens through Device input lines, the way a player would, after loading a
 * sandbox game on the save and load tests' map. The tests check what the screens show and what the
 * game does in return. Each test calls LoadMap first. The helpers Run, ClickMap and PickElement
 * turn a placement or a menu choice into a series of lines, and Run fails the test if any line
 * writes output. Engine.Step advances frames so fades, menus and delayed actions can happen before
 * the asserts. One test points the game at a local MapServices.Server and clears the port in a
 * finally block whether it passes or not.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CoAdapt.Launcher;
using Taldatec.CoAdapt;
using Taldatec.CoAdapt.Camera;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.Settings;
using Taldatec.CoAdapt.Simulator;
using Taldatec.CoAdapt.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace CoAdapt.Tests
{
    /// <summary>
    /// The game's screens in "SampleScene 1", used through the device as a player uses them, on a sandbox game's
    /// 20 x 20 m map: a lawn (x 2..12, z 8..18) and a box building (x 15..19, z 1..5, 6 m).
    /// </summary>
    public class HudTests : OwnDataFolderTests
    {
        /// <summary>
        /// Path prefix of the context menu's panel; the tests add the name of a container and a
        /// button below it.
        /// </summary>
        private const string MENU = "HUD/ContextMenus/ContextMenu(Clone)/Panel/";

        /// <summary>A sandbox game on the save and load tests' map.</summary>
        private static void LoadMap()
        {
            Game.Start();
            // Loads the map into the game scene with no scenario (ID.none), which makes the game a
            // sandbox one.
            SaveLoadTests.LoadMap(Scenes.GAME_SCENE, Taldatec.CoAdapt.StoryMode.Scenario.ID.none);
        }

        /// <summary>Input lines; the screen refuses none.</summary>
        private static void Run(params string[] lines)
        {
            // Every line writes into one writer, so text from any line fails the assert at the
            // end, even if later lines succeed.
            var output = new StringWriter();
            foreach (string line in lines)
            {
                Device.Run(line, output);
            }
            Assert.Equal("", output.ToString());
        }

        private static void ClickMap(Vector3 world)
        {
            // The world point goes through the main camera to a screen position, so the click
            // lands on whatever is drawn there. Invariant formatting keeps '.' decimals in the
            // line whatever the culture. The waits between moving, pressing and releasing button 0
            // give the game frames to see each step.
            Vector3 point = UnityEngine.Camera.main.WorldToScreenPoint(world);
            Run(FormattableString.Invariant($"mouse {point.x} {point.y}"), "wait 2", "press 0", "wait 1", "release 0", "wait 3");
        }

        /// <summary>The first element of a building group's first list.</summary>
        private static void PickElement(int group)
        {
            // The category is opened in its own Run before the element button inside its list is
            // clicked.
            Run("click HUD/BuildingGroups/Category" + group);
            Run("click HUD/BuildingGroups/_listGroup/_listParent/ElementButton(Clone)");
        }

        /// <summary>
        /// Device.Find gives null for a missing path, so this throws on a missing object rather
        /// than returning empty text.
        /// </summary>
        private static string Text(string path) => Device.Find(path).GetComponent<TextMeshProUGUI>().text;

        [Fact]
        public void EndingASandboxGameShowsTheLoggedStartAndEndValuesAndSendsTheLog()
        {
            // Port 0 lets the system pick a free port, which is read back from server.Port.
            // Received logs go into a folder in the test's data folder, which the wait below
            // watches.
            using var server = new MapServices.Server();
            server.Logs.Folder = Path.Combine(Application.persistentDataPath, "received");
            server.Start(0);
            Services.MapServicesPort = server.Port;
            try
            {
                LoadMap();
                GameSettingsManager.Instance.ChangeValue_Logging(false, true);
                var simulation = Object.FindObjectOfType<SimulationData>();
                StartingSimulationData start = simulation.StartingData;
                // The starting values, in the same order as the summary table's first eight rows.
                // Energy and maintenance are compared with the simulation's totals after the
                // change.
                float[] before = { start.AverageTemperature, start.OxygenProduction, start.CarbonDioxideAbsorbtion, start.EnergyConsumption,
                    start.WaterInterception, start.BiologicalDiversityAverage, start.SocialBenefitsAverage, start.MaintanceCosts };
                PickElement(0);
                ClickMap(new Vector3(4f, 0f, 11f));
                float[] after = { simulation.AverageTemperature, simulation.OxygenProduction, simulation.CarbonDioxideAbsorbtion, simulation.TotalEnergyConsumption,
                    simulation.WaterInterception, simulation.BiologicalDiversityAverage, simulation.SocialBenefitsAverage, simulation.TotalMaintanceCosts };
                // Placing the tree must change oxygen production. Otherwise before and after would
                // be equal, the difference would read 0.00%, and the percentage check below would
                // prove nothing.
                Assert.NotEqual(before[1], after[1]);

                // Pause, then the pause panel's main menu button ends the game. The stepped frames
                // give the panel time to open and the summary time to be built.
                Run("click HUD/PauseButton");
                Engine.Step(15);
                Run("click HUD/PausePanel/_mainMenuButton");
                Engine.Step(40);

                // A row for each indicator, then the temperature maps; values with '.' decimals whatever the culture.
                Transform[] rows = Device.Find("HUD/SummaryPanel/Table").transform.Cast<Transform>().ToArray();
                Assert.Equal(9, rows.Length);
                // Both sides are compared as two-decimal invariant text followed by a space. For
                // example, 3.2 gives "3.20 ", and the space keeps "3.20" from matching a row
                // reading "3.205".
                string Number(float value) => value.ToString("0.00", CultureInfo.InvariantCulture);
                for (int i = 0; i < 8; i++)
                {
                    Assert.StartsWith(Number(before[i]) + " ", rows[i].Find("_previousValue").GetComponent<TextMeshProUGUI>().text);
                    Assert.StartsWith(Number(after[i]) + " ", rows[i].Find("_newValue").GetComponent<TextMeshProUGUI>().text);
                }
                // The expected percentage is worked out from the rounded, displayed values, not
                // the raw floats. For example, 2.00 before and 2.50 after give (2.50 / 2.00 - 1) *
                // 100 = 25, shown as 25.00% in the current culture's N2 format.
                float change = (float.Parse(Number(after[1]), CultureInfo.InvariantCulture) / float.Parse(Number(before[1]), CultureInfo.InvariantCulture) - 1) * 100;
                Assert.Equal(change.ToString("N2") + "%", rows[1].Find("_difference").GetComponent<TextMeshProUGUI>().text);

                // The log, written and sent, holds the tree where it stands.
                for (var clock = Stopwatch.StartNew(); !Directory.Exists(server.Logs.Folder) && clock.Elapsed.TotalSeconds < 10;)
                {
                    // Frames keep running while the test waits, up to 10 s, for the received-logs
                    // folder to appear; the short sleep gives the server time between frames.
                    Engine.Step();
                    System.Threading.Thread.Sleep(10);
                }
                using ZipArchive zip = ZipFile.OpenRead(Assert.Single(Directory.GetFiles(server.Logs.Folder)));
                // One archive arrives, holding the log plus a map and a heat map from both the
                // start and the end. The names are sorted, so their order inside the zip doesn't
                // matter.
                Assert.Equal(new[] { "end_heatmap.png", "end_map.png", "log.json", "start_heatmap.png", "start_map.png" }, zip.Entries.Select(e => e.Name).OrderBy(n => n));
                string log = new StreamReader(zip.GetEntry("log.json").Open()).ReadToEnd();
                // Plain substring checks, so they rely on the log writing a space after each
                // colon.
                Assert.Contains("\"x\": 4", log);
                Assert.Contains("\"bigDecidousTree\"", log);
                Engine.Step(2);
                // Two more frames let the summary show the sending status. The status is compared
                // in Polish, the language the other tests set back.
                Assert.Equal("Dane wysłano na serwer.", Text("HUD/SummaryPanel/_logsSendingStatus"));
            }
            finally
            {
                // Cleared in finally so no other test uses the port of a server disposed with this
                // test.
                Services.MapServicesPort = null;
            }
        }

        [Fact]
        public void AButtonsClickAndAFinishedConstructionEachPlayTheirClipUnderTheAudioManager()
        {
            LoadMap();
            Transform audio = GameObject.Find("AudioManager").transform;
            // Names the clips of the AudioPlayer copies under the AudioManager at the moment of
            // the call.
            string[] Playing() => audio.GetComponentsInChildren<AudioSource>().Where(s => s.name == "AudioPlayer(Clone)").Select(s => s.clip.name).ToArray();

            Run("click HUD/Tools/_selectionToolButton");
            // One tool button click plays the click clip alone; 15 frames later its player is
            // gone.
            Assert.Equal(new[] { "Click" }, Playing());
            Engine.Step(15);
            Assert.Empty(Playing());

            PickElement(0);
            ClickMap(new Vector3(4f, 0f, 11f));
            // Contains rather than Equal, since the buttons clicked to pick the element play clips
            // of their own.
            Assert.Contains("ConstructionFinished", Playing());
        }

        [Fact]
        public void TheCameraZoomsWithTheWheelAndMovesByThePauseMenusSensitivityWithinTheMap()
        {
            LoadMap();
            // A map wider than the camera's 25 m margins, the view over its middle.
            Object.FindObjectOfType<MapData>().WorldSize = new Vector2(100f, 100f);
            var camera = Object.FindObjectOfType<CameraController>();
            // The zoom starts at 40, so one wheel step brings it to 40 minus the zoom sensitivity,
            // as the assert below works out.
            camera.Setup(new Vector3(50f, 0f, 50f), new Vector3(50f, 0f, 0f), 40f);
            // The move sensitivity is set to 0.1 on the pause menu's settings slider, and the game
            // is continued before any drag.
            Run("scroll 1", "wait 1", "click HUD/PauseButton", "wait 15", "click HUD/PausePanel/_settingsButton", "wait 1",
                "select HUD/PausePanel/_settingsPanel/CameraMoveSensitivity/_slider 0.1", "click HUD/PausePanel/_continueButton");
            Assert.Equal(40f - GameSettingsManager.Instance.CameraZoomSensitivity, camera.CurrentZoom, 3);

            // A middle-button drag of 100 pixels to the left moves the view right, by the new sensitivity.
            Run("mouse 960 540", "press 2", "wait 1", "mouse 860 540", "wait 1", "release 2", "wait 1");
            // Expected move = pixels * sensitivity * (zoom * 0.025 + 1). For example, at zoom 38
            // the factor is 1.95, so 100 px moves 100 * 0.1 * 1.95 = 19.5 m, to x 69.5.
            Assert.Equal(50f + 100f * 0.1f * (camera.CurrentZoom * 0.025f + 1f), camera.transform.position.x, 3);
            Run("press 2", "wait 1", "mouse 60 540", "wait 1", "release 2", "wait 1");
            // A 900 pixel drag would pass the map's edge; the view stops at 75, the 100 m map less
            // its 25 m margin.
            Assert.Equal(75f, camera.transform.position.x);
        }

        [Fact]
        public void APopupFadesOutAtTheEndOfItsLifetime()
        {
            LoadMap();
            // A message of the workshop's host, shown for three seconds.
            Object.FindObjectOfType<LogPopupsDisplayer>().MakeLogPopup(new LogPopupsDisplayer.PopupData("Host Message", "Sadzimy drzewa", 3f));
            // 30 frames in, the popup is fully shown; the 90 further frames take it past its 3 s
            // lifetime and through its fade.
            Engine.Step(30);
            Assert.Equal("Sadzimy drzewa", Text("HUD/LogPopups/_popupsParent/LogPopup(Clone)/_descriptionText"));
            CanvasGroup popup = Device.Find("HUD/LogPopups/_popupsParent/LogPopup(Clone)").GetComponent<CanvasGroup>();
            Assert.Equal(1f, popup.alpha);

            Engine.Step(90);
            Assert.Equal(0f, popup.alpha);
        }

        [Fact]
        public void TheContextMenuRemovesAnElementAndABuildingsUpgrade()
        {
            LoadMap();
            // The map's one building, whose roof upgrade the test follows.
            BuildingElement building = Object.FindObjectOfType<BuildingElement>();
            PickElement(0);
            ClickMap(new Vector3(4f, 0f, 11f));
            // Group 2's first element is placed at y 6, on the building's roof, which gives the
            // building its roof upgrade.
            PickElement(2);
            ClickMap(new Vector3(17f, 6f, 3f));
            Assert.True(building.HasRoofUpgrade);

            // The selection tool opens the menu of the element clicked.
            ClickMap(new Vector3(4f, 0f, 11f));
            // Remove on the tree's menu deletes the tree and closes the menu.
            Run("click " + MENU + "_toolsContainer/_removeButton");
            Engine.Step(3);
            Assert.Empty(Object.FindObjectsOfType<PointElement>());
            Assert.Null(Device.Find("HUD/ContextMenus/ContextMenu(Clone)"));

            // Clicking the roof opens the building's menu, whose first upgrade row is the green
            // roof.
            ClickMap(new Vector3(17f, 6f, 3f));
            Assert.Equal("Zielony dach", Text(MENU + "_upgradesContainer/Upgrade0/_upgradeNameText"));
            Run("click " + MENU + "_upgradesContainer/Upgrade0/_removeButton");
            Engine.Step(2);

            Assert.False(building.HasRoofUpgrade);
            // SimpleList pairs an ID with an amount. No green roof entry may keep a positive
            // amount, whether or not the entry is still listed.
            Assert.DoesNotContain(Object.FindObjectOfType<MapData>().SimpleList(), entry => entry.Item1 == ID.greenRoofExtensive && entry.Item2 > 0f);
            // The emptied upgrade list shows its empty-state object.
            Assert.NotNull(Device.Find(MENU + "_upgradesContainer/_addonsEmpty"));
        }

        [Fact]
        public void TheCutMenuCutsTheLawnOnceTheCutIsConfirmed()
        {
            LoadMap();
            // Clicking the lawn at (7, 13) opens its menu. The cut is then drawn from (5, 7) to
            // (5, 19), a line at x 5 crossing the lawn's whole z range of 8..18.
            ClickMap(new Vector3(7f, 0f, 13f));
            Run("click " + MENU + "_toolsContainer/_cutButton");
            ClickMap(new Vector3(5f, 0f, 7f));
            ClickMap(new Vector3(5f, 0f, 19f));
            // Nothing is cut before the confirmation.
            Assert.Single(Object.FindObjectsOfType<AreaElement>());

            Run("click HUD/CutMenu/_confirmationPopup/_cutButton");
            Engine.Step(2);

            // The lawn is 10 x 10 = 100 m². A cut at x 5 leaves 3 x 10 = 30 and 7 x 10 = 70,
            // rounded to two places and sorted.
            Assert.Equal(new[] { 30f, 70f }, Object.FindObjectsOfType<AreaElement>().Select(area => (float)Math.Round(area.Size, 2)).OrderBy(size => size));
            Assert.Null(Device.Find("HUD/CutMenu/_confirmationPopup"));
        }
    }
}
