using Taldatec.CoAdapt.Graphics;
using Taldatec.CoAdapt.MapEditor.Tools;
using Taldatec.CoAdapt.Simulator;
using Taldatec.CoAdapt.StoryMode;
using UnityEngine;
using UnityEngine.VFX;

namespace CoAdapt.Launcher
{
    /// <summary>
    /// Story mode in "SampleScene 1": the game clock, the story controller, the lighting the rain dims, and the
    /// scenarios' assets with their prefabs.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>The scenario assets of the game scene last built, by id (the menu's scenario choice lists them).</summary>
        public static ScenarioDataHolder[] Scenarios { get; private set; }

        /// <summary>Joins story mode to a scene that holds the simulation and the tools.</summary>
        private static void BuildStoryMode(DataAssets data)
        {
            var timer = new GameObject("GameTimer").AddComponent<GameTimer>();

            var lighting = new GameObject("EnviromentLighting").AddComponent<EnviromentLightingController>();
            SetGameField(lighting, "_sunnyMaterial", new Material(Shader.Find("Skybox/Procedural")) { name = "SunnySky" });
            SetGameField(lighting, "_rainyMaterial", new Material(Shader.Find("Skybox/Procedural")) { name = "RainySky" });
            SetGameField(lighting, "_mainDirectionalLight", new GameObject("Directional Light").AddComponent<Light>());
            SetGameField(lighting, "_sunnyDayTexture", new Texture2D(1, 1));
            SetGameField(lighting, "_rainyDayTexture", new Texture2D(1, 1));

            var story = new GameObject("StoryModeController").AddComponent<StoryModeController>();
            SetGameField(story, "_gameTimer", timer);
            SetGameField(story, "_generalDataCalculator", Object.FindObjectOfType<GeneralDataCalculator>(true));
            SetGameField(story, "_dependantTools", Object.FindObjectsOfType<EditorTool>(true));
            SetGameField(story, "_areaInitializer", Object.FindObjectOfType<AreaInitializer>(true));

            // Prefabs wait under an inactive holder; the scenarios copy them.
            Transform prefabs = new GameObject("ScenarioPrefabs").transform;
            prefabs.gameObject.SetActive(false);
            Scenarios = ScenarioPrefabs(data, prefabs);
        }

        /// <summary>The scenario assets, their prefabs made under the holder (rain and flood start hidden).</summary>
        private static ScenarioDataHolder[] ScenarioPrefabs(DataAssets data, Transform prefabs)
        {
            data.RainScenario.rainObjectPrefab = Prefab("Rain", prefabs, false, typeof(VisualEffect));
            data.RainScenario.floodEffectPrefab = Prefab("FloodEffect", prefabs, false, typeof(MeshFilter), typeof(MeshRenderer));
            Prefab("FloodSecondary", data.RainScenario.floodEffectPrefab.transform, true, typeof(MeshFilter), typeof(MeshRenderer));
            data.WindScenario.windObjectPrefab = Prefab("Wind", prefabs, true, typeof(VisualEffect), typeof(WindVFXSpawner));
            SetGameField(data.WindScenario.windObjectPrefab.GetComponent<WindVFXSpawner>(), "_visualEffect", data.WindScenario.windObjectPrefab.GetComponent<VisualEffect>());
            return new[] { data.RainScenario, data.WindScenario, data.TaxRaiseScenario };
        }

        private static GameObject Prefab(string name, Transform parent, bool active, params System.Type[] components)
        {
            var prefab = new GameObject(name, components);
            prefab.transform.SetParent(parent);
            prefab.SetActive(active);
            return prefab;
        }
    }
}
