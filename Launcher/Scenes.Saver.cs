using System.Linq;
using Taldatec.CoAdapt;
using Taldatec.CoAdapt.Camera;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.MapEditor;
using Taldatec.CoAdapt.MapEditor.Tools.Building;
using Taldatec.CoAdapt.Saver;
using Taldatec.CoAdapt.Simulator;
using Taldatec.CoAdapt.StoryMode;
using UnityEngine;

namespace CoAdapt.Launcher
{
    /// <summary>
    /// Saving and loading in the game scenes: the saver writes the map (in the editor) or the game (from the pause menu)
    /// to a file; in "SampleScene 1" the loader rebuilds them from one, with the element prefabs, the data assets and the
    /// scenario assets it reads. The map initializer that starts either is made by the menu and lives on into the scene
    /// the menu loads.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>The saver the editor and the pause menu call.</summary>
        private static void BuildSaver()
        {
            new GameObject("GameSaver").AddComponent<GameSaver>();
        }

        /// <summary>Joins the loader to a scene that holds the simulation, the tools and story mode.</summary>
        private static void BuildLoader(DataAssets data)
        {
            // The element prefabs are the only map elements while the scene is being built; then those of the map generator.
            GameObject[] elementPrefabs = Object.FindObjectsOfType<MapElement>(true).Select(element => element.gameObject)
                .Concat(GeneratedElementPrefabs(data)).ToArray();
            var loader = new GameObject("GameLoader").AddComponent<GameLoader>();
            SetGameField(loader, "_mapData", Object.FindObjectOfType<MapData>(true));
            SetGameField(loader, "_simulationData", Object.FindObjectOfType<SimulationData>(true));
            SetGameField(loader, "_cameraController", Object.FindObjectOfType<CameraController>(true));
            SetGameField(loader, "_generalDataCalculator", Object.FindObjectOfType<GeneralDataCalculator>(true));
            SetGameField(loader, "_storyModeController", Object.FindObjectOfType<StoryModeController>(true));
            SetGameField(loader, "_gameTimer", Object.FindObjectOfType<GameTimer>(true));
            SetGameField(loader, "_elementsParent", GameObject.Find("Elements").transform);
            SetGameField(loader, "_gridBuildingTool", Object.FindObjectOfType<GridBuildingTool>(true));
            SetGameField(loader, "_elementPrefabs", elementPrefabs);
            SetGameField(loader, "_elementDatas", data.Elements.Values.ToArray());
            SetGameField(loader, "_buildingPrefab", BuildingPrefab(data, elementPrefabs[0].transform.parent));
            SetGameField(loader, "_scenarioDatas", Scenarios);
            SetGameField(loader, "_areaInitializer", Object.FindObjectOfType<AreaInitializer>(true));
            SetGameField(loader, "groundMaterial", Blank("Ground"));
            SetGameField(loader, "_simulationListener", Object.FindObjectOfType<SimulationListener>(true));
        }

        /// <summary>A building as the map generator makes one: its mesh comes from the map, the PV panels from its roof.</summary>
        private static GameObject BuildingPrefab(DataAssets data, Transform holder)
        {
            GameObject prefab = Part("Building", holder, null).gameObject;
            prefab.layer = 6;
            prefab.AddComponent<MeshCollider>();
            var building = prefab.AddComponent<BuildingElement>();
            building.SetData(data.Elements[ID.Building]);
            building.SetRoofData(data.Elements[ID.Roof]);
            prefab.AddComponent<RoofPVSpawner>().PvPrefab = Part("PV Panel", holder, BoxMesh(new Vector3(2f, 0.1f, 2f))).gameObject;
            return prefab;
        }
    }
}
