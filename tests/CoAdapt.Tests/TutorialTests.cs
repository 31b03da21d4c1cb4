/*
 * Starts the game, accepts the tutorial offer through device click lines, and follows the tutorial
 * by reading the localization key of the step text. Run sends each line and steps a frame after
 * it, returning everything the device wrote; Step returns the current step's key.
 */
using System.IO;
using CoAdapt.Launcher;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.Localization_v2;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace CoAdapt.Tests
{
    /// <summary>The tutorial started from the main menu's offer, its steps walked by the device's input lines.</summary>
    public class TutorialTests : OwnDataFolderTests
    {
        private static string Run(params string[] lines)
        {
            var output = new StringWriter();
            foreach (string line in lines)
            {
                Device.Run(line, output);
                Engine.Step();
            }
            return output.ToString();
        }

        private static string Step() => Device.Find("HUD/Tutorial/_stepText").GetComponent<TranslationTextElementScript>().ConfigElementKey;

        [Fact]
        public void AStepWithAProgresserMovesOnOnlyWhenItFires()
        {
            Game.Start();
            Run("click Canvas/StartTutorial/_yesButton");
            // This waits up to 10 frames for the tutorial scene to become active, then runs two
            // more frames before checking that it holds 3 buildings.
            for (int i = 0; i < 10 && SceneManager.GetActiveScene().name != Scenes.TUTORIAL_SCENE; i++)
            {
                Engine.Step();
            }
            Engine.Step(2);
            Assert.Equal(3, Object.FindObjectsOfType<BuildingElement>().Length);
            // Eight confirms walk the opening steps up to BuildTree.
            for (int i = 0; i < 8; i++)
            {
                Run("click HUD/Tutorial/_confirmButton");
            }
            Assert.Equal("UI.tutorial.BuildTree", Step());

            // Neither the confirm button nor another tool moves on the step that waits for the point tool.
            Assert.Contains("not on the screen", Run("click HUD/Tutorial/_confirmButton", "click HUD/Tools/_removingToolButton", "click HUD/Tools/_selectionToolButton"));
            Assert.Equal("UI.tutorial.BuildTree", Step());

            // Opening the first category and choosing its element button is what moves the step
            // on.
            Run("click HUD/BuildingGroups/Category0", "click HUD/BuildingGroups/_listGroup/_listParent/ElementButton(Clone)");
            Assert.Equal("UI.tutorial.StopBuilding", Step());
        }
    }
}
