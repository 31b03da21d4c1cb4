/*
 * Drives the main menu through Device lines and follows each way it leads into a scene. These are
 * a new area marked on the boundaries map, a prepared or player's map in sandbox or story mode,
 * and a saved game from the load panel. Run steps one frame after each line and returns what the
 * lines wrote, so a test can check a refusal. Until steps frames for up to 30 s while a download
 * or a scene load runs its course. StartGame chains the new game panel's clicks and returns the
 * game scene's story controller.
 */
using System;
using System.Diagnostics;
using System.IO;
using CoAdapt.Launcher;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.MapGenerator;
using Taldatec.CoAdapt.Saver;
using Taldatec.CoAdapt.Settings;
using Taldatec.CoAdapt.StoryMode;
using Taldatec.CoAdapt.UI;
using Taldatec.Localization_v2;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace CoAdapt.Tests
{
    /// <summary>The main menu as a player uses it, by the device's input lines: each way it starts a scene.</summary>
    public class MainMenuTests : OwnDataFolderTests
    {
        private const string NEW_GAME = "Canvas/MainOptions/_newGamePanel";
        private const string BOUNDARIES = NEW_GAME + "/_mapBoundariesChoice";
        /// <summary>
        /// The boundaries map's top right pin, dragged to set the area's corner.
        /// </summary>
        private const string PIN = BOUNDARIES + "/Map/_mapRectTransform/_topRightPin";
        private const string LOAD_GAME = "Canvas/MainOptions/_loadGamePanel";

        private static string Run(params string[] lines)
        {
            var output = new StringWriter();
            foreach (string line in lines)
            {
                Device.Run(line, output);
                // A frame after each line lets the panel react before the next line.
                Engine.Step();
            }
            return output.ToString();
        }

        /// <summary>Runs frames until done, at most 30 s; what the game waits for (a download) goes on meanwhile.</summary>
        private static void Until(Func<bool> done)
        {
            // Stops after 30 s without failing; the assert that follows then reports what did not
            // happen.
            for (var clock = Stopwatch.StartNew(); !done() && clock.Elapsed.TotalSeconds < 30;)
            {
                Engine.Step();
                System.Threading.Thread.Sleep(1);
            }
        }

        private static T At<T>(string path) => Device.Find(path).GetComponent<T>();

        /// <summary>Starts a game on the map of the prepared or the player's maps: a sandbox, or the first scenario.</summary>
        private static StoryModeController StartGame(string mapChoice, bool story)
        {
            // The prepared and the player's map panels name their row and choose buttons
            // differently, hence the two spellings.
            bool prepared = mapChoice == "PreparedMapChoice";
            string choice = $"{NEW_GAME}/_mapChoice/{mapChoice}";
            Run("click Canvas/MainOptions/_newGameButton", $"click {choice}/_mapsContainer/{(prepared ? "PreparedMapRow" : "UserMapRow")}(Clone)/_rowButton",
                $"click {choice}/{(prepared ? "_chooseMapButton" : "_chooseButton")}", $"click {NEW_GAME}/_gameModeChoice/{(story ? "_storyModeButton" : "_sandboxModeButton")}");
            if (story)
            {
                Run($"click {NEW_GAME}/_scenarioChoice/_scenariosContainer/ScenarioRow(Clone)[0]/_rowButton");
            }
            Until(() => SceneManager.GetActiveScene().name == Scenes.GAME_SCENE);
            // 30 frames once the scene is active, for its objects to set up before the controller
            // is looked up.
            Engine.Step(30);
            return Object.FindObjectOfType<StoryModeController>();
        }

        [Fact]
        public void TheAreaIsRefusedOutsidePolandOrOverOneSquareKilometreAndTheEditorGeneratesAChosenOne()
        {
            // Local map services server on a free port, answering the search and the map download.
            using var server = new MapServices.Server();
            server.Start(0);
            Services.MapServicesPort = server.Port;
            try
            {
                Game.Start();
                Run("click Canvas/MainOptions/_newGameButton", $"click {NEW_GAME}/_mapChoice/_addNewMapButton", $"type {BOUNDARIES}/_searchInputField Berlin");
                // The search for Berlin finds a place outside Poland, which the panel refuses with
                // an error.
                Until(() => Device.Find($"{BOUNDARIES}/_errorMessage") != null);
                Assert.Equal("UI.mainMenu.newGamePanel.mapBoundariesChoice.AreaNotInPoland", At<TranslationTextElementScript>($"{BOUNDARIES}/_errorMessage").ConfigElementKey);

                Run($"type {BOUNDARIES}/_searchInputField Łąkowa");
                // Waits until a Polish street is found and the choose button becomes usable.
                Until(() => At<Button>($"{BOUNDARIES}/_chooseButton").interactable);
                // The top right pin to the map's corner: about 1.1 x 1.1 km.
                Assert.Contains("cannot be used", Run($"drag {PIN} 1200 780", $"click {BOUNDARIES}/_chooseButton"));
                // Besides the refusal text the device printed, the panel shows the too-large
                // error.
                Assert.Equal("UI.mainMenu.newGamePanel.mapBoundariesChoice.AreaTooLarge", At<TranslationTextElementScript>($"{BOUNDARIES}/_errorMessage").ConfigElementKey);

                // A smaller drag keeps the area within the limit; empty output means nothing was
                // refused, and the editor scene loads.
                Assert.Equal("", Run($"drag {PIN} 1010 590", $"click {BOUNDARIES}/_chooseButton"));
                Until(() => SceneManager.GetActiveScene().name == Scenes.EDITOR_SCENE);
                MapGenerator.Result? result = null;
                // Subscribed before waiting, so the generator's result can't be missed.
                Object.FindObjectOfType<MapGenerator>().OnGeneratorComplete += r => result = r;
                Until(() => result != null);
                // The middle tile at zoom 16 around the street found, as the pins marked it.
                MapInitializer.AreaCords area = MapInitializer.Instance.CurrentCords;
                Assert.Equal(50.0501f, area.Latitude1, 0.0001f);
                Assert.Equal(19.9347f, area.Longitude2, 0.0001f);
                Assert.Equal(MapGenerator.Result.Success, result);
                // A building object from the downloaded data is in the scene.
                Assert.NotNull(GameObject.Find("Building 110"));
            }
            finally
            {
                Services.MapServicesPort = null;
            }
        }

        [Theory]
        [InlineData("PreparedMapChoice", false)]
        [InlineData("PreparedMapChoice", true)]
        [InlineData("UserMapChoice", false)]
        [InlineData("UserMapChoice", true)]
        public void AMapFromTheNewGamePanelStartsASandboxOrTheChosenScenario(string mapChoice, bool story)
        {
            // The prepared map is also copied into the player's SaveMaps folder, so both map
            // choices offer the same map.
            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "SaveMaps"));
            File.Copy(Path.Combine(Application.GameRoot, "config", "PreparedMaps", "Lakowa.coadapt"), Path.Combine(Application.persistentDataPath, "SaveMaps", "Lakowa.coadapt"));
            Game.Start();

            StoryModeController storyMode = StartGame(mapChoice, story);

            Assert.Equal("Osiedle Łąkowa", MapInitializer.Instance.MapName);
            // The map's three buildings are loaded in every case.
            Assert.Equal(3, Object.FindObjectsOfType<BuildingElement>().Length);
            Assert.Equal(story ? Scenario.ID.rain : Scenario.ID.none, storyMode.ScenarioId);
        }

        [Fact]
        public void ASavedGameIsLoadedFromTheLoadPanelWithItsScenarioAndTimeAndAnotherIsDeleted()
        {
            Game.Start();
            StoryModeController storyMode = StartGame("PreparedMapChoice", true);
            // 200 frames, so the game timer has moved past tick 0 before the save.
            Engine.Step(200);
            int tick = Object.FindObjectOfType<GameTimer>().CurrentTick;
            Assert.True(tick > 0);
            bool saved = false;
            // Subscribed before SaveGameState, so a save that finishes during the call is still
            // seen.
            Object.FindObjectOfType<GameSaver>().OnSaveFinished += () => saved = true;
            Object.FindObjectOfType<GameSaver>().SaveGameState();
            Until(() => saved);
            string folder = Path.Combine(Application.persistentDataPath, "SaveFiles");
            // A copy of the save, so the list holds two rows and one can be deleted.
            File.Copy(Directory.GetFiles(folder)[0], Path.Combine(folder, "copy.coadapt"));
            SceneLoader.Instance.LoadMainMenu();
            Engine.Step(2);

            // The second row is selected and its save deleted, leaving one file and one row.
            Run("click Canvas/MainOptions/_loadGameButton", $"click {LOAD_GAME}/_table/_rowsLayoutGroup/Row(Clone)[1]",
                $"click {LOAD_GAME}/_saveListElementContainer/SaveListElement(Clone)/_deleteButton");
            Assert.Single(Directory.GetFiles(folder));
            Assert.Null(Device.Find($"{LOAD_GAME}/_table/_rowsLayoutGroup/Row(Clone)[1]"));

            // The remaining row is selected and its save loaded.
            Run($"click {LOAD_GAME}/_table/_rowsLayoutGroup/Row(Clone)[0]", $"click {LOAD_GAME}/_saveListElementContainer/SaveListElement(Clone)/_loadButton");
            Until(() => SceneManager.GetActiveScene().name == Scenes.GAME_SCENE);
            Engine.Step(2);

            Assert.Equal(Scenario.ID.rain, Object.FindObjectOfType<StoryModeController>().ScenarioId);
            // The loaded game resumes at the saved tick, or one tick later after its first frames.
            Assert.InRange(Object.FindObjectOfType<GameTimer>().CurrentTick, tick, tick + 1);
        }

        [Fact]
        public void APanelClosedWithItsBackButtonOpensAgainFromItsButton()
        {
            Game.Start();
            // wait 15 gives the panel frames to open and close. After Back, the panel no longer
            // takes pointer events.
            Run("click Canvas/MainOptions/_loadGameButton", "wait 15", $"click {LOAD_GAME}/_backButton", "wait 15");
            Assert.False(At<CanvasGroup>(LOAD_GAME).blocksRaycasts);

            Run("click Canvas/MainOptions/_loadGameButton", "wait 15");
            Assert.True(At<CanvasGroup>(LOAD_GAME).blocksRaycasts);
            // Reopened, it is fully opaque again.
            Assert.Equal(1f, At<CanvasGroup>(LOAD_GAME).alpha);
        }

        [Fact]
        public void TheMainMenusLanguageListIsLeftOutOfALanguageChangedInTheGame()
        {
            Game.Start();
            Run("click Canvas/MainOptions/_settingsButton", "wait 15");
            var menuLanguage = At<TMPro.TMP_Dropdown>("Canvas/MainOptions/_settingsPanel/Language/_dropdown");
            // The dropdown's value is the Language enum's integer.
            Assert.Equal((int)Taldatec.Localization.Json.Language.pl, menuLanguage.value);

            // The game's scene replaces the main menu; the language is changed there.
            SceneManager.LoadSceneNow(Scenes.GAME_SCENE);
            GameSettingsManager.Instance.ChangeValue_Language(Taldatec.Localization.Json.Language.en);

            // The main menu's dropdown, left behind by the scene change, keeps the old language.
            Assert.Equal((int)Taldatec.Localization.Json.Language.pl, menuLanguage.value);
            // The settings are saved as the game closes, in this test's own folder.
            Engine.Reset();
        }

        [Fact]
        public void ASettingChangedOnTheSettingsPanelIsBackAtTheNextStart()
        {
            Game.Start();
            // The slider's value goes straight to the settings manager.
            Run("click Canvas/MainOptions/_settingsButton", "select Canvas/MainOptions/_settingsPanel/CameraZoomSensitivity/_slider 6");
            Assert.Equal(6f, GameSettingsManager.Instance.CameraZoomSensitivity);

            // A second start in the same data folder must read the saved value back onto the
            // slider.
            Game.Start();
            Run("click Canvas/MainOptions/_settingsButton");
            Assert.Equal(6f, At<Slider>("Canvas/MainOptions/_settingsPanel/CameraZoomSensitivity/_slider").value);
        }
    }
}
