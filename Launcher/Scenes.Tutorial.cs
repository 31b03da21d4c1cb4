using System.Linq;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.MapEditor.Tools;
using Taldatec.CoAdapt.MapEditor.Tools.Building;
using Taldatec.CoAdapt.Saver;
using Taldatec.CoAdapt.UI;
using Taldatec.CoAdapt.UI.Tutorial;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace CoAdapt.Launcher
{
    /// <summary>
    /// "Tutorial": the game scene's simulation, tools (with the tutorial's selection tool) and screens on the prepared map,
    /// with the tutorial's steps over them (HUD/Tutorial), the progressers that move them on and the tutorial's pause menu.
    /// </summary>
    public static partial class Scenes
    {
        public const string TUTORIAL_SCENE = "Tutorial";
        private const string TUTORIAL_MAP = "config/PreparedMaps/Lakowa.coadapt";

        private static void BuildTutorialScene()
        {
            var data = new DataAssets();
            BuildSimulation(data, true);
            BuildStoryMode(data);
            BuildLoader(data);
            BuildHud(data, true);
            SetGameField(new GameObject("InitMoneyTutorial").AddComponent<InitMoneyTutorial>(), "_generalData", Find<GeneralData>());
            // The loading screen starts no map for the tutorial: the scene brings its own, loaded as the menu loads a prepared map.
            UnityAction<Scene, LoadSceneMode> loadMap = null;
            loadMap = (scene, mode) =>
            {
                SceneManager.sceneLoaded -= loadMap;
                MapInitializer.Instance.FindLoaderAndLoadOverrideScenario(TUTORIAL_MAP);
            };
            SceneManager.sceneLoaded += loadMap;
        }

        /// <summary>The step's text with its confirm button, the progressers of the steps that wait for the player, the pause menu.</summary>
        private static void BuildTutorialHud(Transform canvas)
        {
            var listener = At(Ui<TutorialListener>(canvas, "Tutorial"), 0f, 300f);
            T Progresser<T>(string name, params (string field, object value)[] fields) where T : TutorialProgresser
            {
                var progresser = new GameObject(name).AddComponent<T>();
                progresser.transform.SetParent(listener.transform);
                foreach ((string field, object value) in fields)
                {
                    SetGameField(progresser, field, value);
                }
                return progresser;
            }
            TutorialProgresser Activated(EditorTool tool) =>
                Progresser<ToolActivatedTutorialProgresser>(tool.GetType().Name + "Activated", ("_toolSelector", Find<ToolSelector>()), ("_toolToProgress", tool));
            TutorialProgresser MenuOpened(ID element) =>
                Progresser<ContextMenuOpenedTutorialProgresser>(element + "MenuOpened", ("_selectionTool", Find<TutorialSelectionTool>()), ("_progressElementID", element));
            // Building tools but the point tool go back to the selection tool once their element is placed.
            TutorialProgresser built = Activated(Find<TutorialSelectionTool>()), lawnMenu = MenuOpened(ID.lawn);
            (string key, TutorialProgresser progresser)[] steps =
            {
                ("Welcome", null), ("ExplainArea", null), ("CameraTask[0]", null), ("CameraTask[1]", null), ("CameraTask[2]", null),
                ("ToolsIntroduction", null), ("ToolsPanelExplained", null), ("BuildPanelExplained", null),
                ("BuildTree", Activated(Find<PointBuildingTool>())), ("StopBuilding", built), ("SubcategoriesExplained", null), ("BuildHedgerow", built),
                ("LawnSubcategory", null), ("BuildFlowers", built), ("BuildLawn", built), ("BuildingCategory", null), ("BuildWhiteWalls", built),
                ("StartDemolish", Activated(Find<DemolishTool>())), ("DemolishFlowers", null), ("StopDemolish", built),
                ("OpenContextMenu", MenuOpened(ID.bigDecidousTree)), ("ContextMenuDescription", null), ("OpenBuildingContext", MenuOpened(ID.Building)),
                ("BuildingContextExplained", null), ("OpenLawnContext", lawnMenu),
                ("CutLawn", Progresser<CutTutorialProgresser>("CutMade", ("_cutingTool", Find<CutingTool>()))), ("InspectCutLawn", lawnMenu),
                ("FinishInspectingCutLawn", null), ("ParametersIntroduction", null), ("ExplainParameters", null), ("ExplainParameters2", null),
                ("ExplainAdditionalInfo", null), ("FinishTutorial", null)
            };
            SetGameField(listener, "_steps", steps.Select(step => new TutorialListener.Step { TextKey = "UI.tutorial." + step.key, Progresser = step.progresser }).ToArray());
            Label(Widgets(listener).transform.Find("_confirmButton"), "common.Continue");

            var pause = Ui<PausePanelTutorial>(canvas, "PausePanel");
            var pauseButton = At(Ui<Button>(canvas, "PauseButton"), 900f, 500f);
            pauseButton.onClick.AddListener(pause.EnablePause);
            pauseButton.transform.SetSiblingIndex(0);
            PauseSettings(pause);
            Widgets(pause);
        }
    }
}
