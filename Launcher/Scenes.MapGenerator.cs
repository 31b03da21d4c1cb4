/*
 * Builds the map generator's objects in the current scene and wires them together through
 * SetGameField. BuildMapGenerator puts both downloaders, the ground generator and finally the
 * generator itself on one object, and every element builder plus the
 * OpenStreetMapElementsGenerator on a second. HighwayElements reads a JSON file of road surfaces
 * into one data object that the bridge and highway builders share. GeneratedElementPrefabs makes
 * tree, shrub, water and road prefabs. The generator's map data and area initializer are found
 * with FindObjectOfType, so they must already be in the scene.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Taldatec.CoAdapt;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.Downloader;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapGenerator.Data;
using Taldatec.CoAdapt.MapGenerator.OpenStreetMap;
using Taldatec.CoAdapt.MapGenerator.SurfaceSolid;
using Taldatec.CoAdapt.Simulator;
using UnityEngine;
using Generator = Taldatec.CoAdapt.MapGenerator.MapGenerator;

namespace CoAdapt.Launcher
{
    /// <summary>
    /// The map generator in "Editor": its data, the two downloaders pointed at the map services, the ground's generator
    /// and the OpenStreetMap elements' builders with the data, materials and prefabs they place.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>Joins the generator to a scene that holds the simulation (the map's store and the area initializer).</summary>
        private static void BuildMapGenerator(DataAssets data)
        {
            // Created on its own object; nothing here keeps a reference to it.
            new GameObject("MapGeneratorData").AddComponent<MapGeneratorData>();
            var generatorObject = new GameObject("MapGenerator");
            var openStreetMapDownloader = generatorObject.AddComponent<OpenStreetMapDataDownloader>();
            // Each downloader's _url comes from Services under its own key.
            SetGameField(openStreetMapDownloader, "_url", Services.Get("openStreetMap"));
            var surfaceSolidDownloader = generatorObject.AddComponent<SurfaceSolidDataDownloader>();
            SetGameField(surfaceSolidDownloader, "_url", Services.Get("terrain"));
            var surfaceSolidGenerator = generatorObject.AddComponent<SurfaceSolidGenerator>();
            SetGameField(surfaceSolidGenerator, "_material", Blank("Ground"));

            var builders = new GameObject("OpenStreetMapElementsGenerator");
            // Adds a builder of type T to the shared builders object and sets each named field in
            // turn. With no pairs, it only adds the component.
            T Builder<T>(params (string field, object value)[] fields) where T : OpenStreetMapElementsBuilder
            {
                var builder = builders.AddComponent<T>();
                foreach ((string name, object value) in fields)
                {
                    SetGameField(builder, name, value);
                }
                return builder;
            }
            (string, object)[] Area(ID id) => new (string, object)[] { ("_elementData", data.Elements[id]), ("_material", Blank(id.ToString())) };

            Transform prefabs = new GameObject("MapGeneratorPrefabs").transform;
            // The holder is inactive, so the PV panel template placed under it stays hidden.
            prefabs.gameObject.SetActive(false);
            HighwayElementsData highways = HighwayElements(data);
            GameObject[] generated = GeneratedElementPrefabs(data);
            var elements = builders.AddComponent<OpenStreetMapElementsGenerator>();
            SetGameField(elements, "_grassElementBuilder", Builder<GrassElementsBuilder>(Area(ID.lawn)));
            SetGameField(elements, "_meadowElementBuilder", Builder<MeadowElementsBuilder>(Area(ID.flowerMeadow)));
            SetGameField(elements, "_sandElementBuilder", Builder<SandElementsBuilder>(Area(ID.ground)));
            SetGameField(elements, "_waterElementBuilder", Builder<WaterElementsBuilder>(Area(ID.Water)));
            // The building builder gets the area pair plus roof data and a PV panel template
            // shaped as a 2 x 0.1 x 2 box.
            SetGameField(elements, "_buildingElementBuilder", Builder<BuildingElementsBuilder>(Area(ID.Building).Concat(new (string, object)[]
            {
                ("_roofData", data.Elements[ID.Roof]), ("_pvPrefab", Part("PV Panel", prefabs, BoxMesh(new Vector3(2f, 0.1f, 2f))).gameObject)
            }).ToArray()));
            // The bridge and highway builders share one HighwayElementsData instance.
            SetGameField(elements, "_bridgeElementBuilder", Builder<BridgeElementsBuilder>(("_highwayElementsData", highways)));
            SetGameField(elements, "_highwayElementBuilder", Builder<HighwayElementsBuilder>(("_highwayElementsData", highways)));
            SetGameField(elements, "_parkingElementBuilder", Builder<ParkingElementsBuilder>(Area(ID.basicConcrate)));
            // generated holds tree1, tree2, tree3, shrub, Water and roadCommon in that order.
            // Take(3) is therefore the three trees and Skip(3).Take(1) the shrub; the two area
            // prefabs go to no builder here.
            SetGameField(elements, "_vegetationElementBuilder", Builder<VegetationElementsBuilder>(
                ("_treePrefabs", generated.Take(3).ToArray()), ("_shrubPrefabs", generated.Skip(3).Take(1).ToArray())));

            var generator = generatorObject.AddComponent<Generator>();
            // The true argument makes FindObjectOfType include inactive objects; it returns null
            // if the scene has no such object.
            SetGameField(generator, "_mapData", Object.FindObjectOfType<MapData>(true));
            SetGameField(generator, "_areaInitializer", Object.FindObjectOfType<AreaInitializer>(true));
            SetGameField(generator, "_surfaceSolidDataDownloader", surfaceSolidDownloader);
            SetGameField(generator, "_surfaceSolidGenerator", surfaceSolidGenerator);
            SetGameField(generator, "_openStreetMapDataDownloader", openStreetMapDownloader);
            SetGameField(generator, "_openStreetMapElementsGenerator", elements);
        }

        /// <summary>HighwayElementsData.json names the element of each road surface; each surface gets a material of its own.</summary>
        private static HighwayElementsData HighwayElements(DataAssets data)
        {
            var highways = ScriptableObject.CreateInstance<HighwayElementsData>();
            highways.name = "HighwayElementsData";
            // The file is read from Data under Application.dataPath. Each top-level property is a
            // surface name whose string value must parse as an ID, or Enum.Parse throws.
            foreach ((string surface, JToken element) in JObject.Parse(File.ReadAllText(Path.Combine(Application.dataPath, "Data", "HighwayElementsData.json"))))
            {
                var highway = new HighwayElementData();
                SetGameField(highway, "_elementData", data.Elements[System.Enum.Parse<ID>((string)element)]);
                SetGameField(highway, "_material", Blank(surface));
                // The surface name with a leading underscore must match a field of
                // HighwayElementsData.
                SetGameField(highways, "_" + surface, highway);
            }
            return highways;
        }

        /// <summary>
        /// Prefab assets of the elements only the map generator makes: its trees (tree1..3) and shrub, each drawn by a
        /// child, then water and road areas. The vegetation builder places the trees; the loader rebuilds saved maps from all.
        /// </summary>
        private static GameObject[] GeneratedElementPrefabs(DataAssets data)
        {
            // Trees and the shrub share one shape: a 1 x 2 x 1 model child and a box collider
            // centred one unit up, so the collider spans 0 to 2 in height from the object's
            // origin.
            GameObject[] prefabs = new[] { ID.tree1, ID.tree2, ID.tree3, ID.shrub }.Select(id =>
            {
                var tree = new GameObject(data.Elements[id].name + " Generated");
                Part("Model", tree.transform, BoxMesh(new Vector3(1f, 2f, 1f)));
                BoxCollider box = tree.AddComponent<BoxCollider>();
                box.center = Vector3.up;
                box.size = new Vector3(1f, 2f, 1f);
                tree.AddComponent<PointElement>().SetData(data.Elements[id]);
                return tree;
            }).Concat(new[] { (ID.Water, 10, "Untagged"), (ID.roadCommon, 8, "Path") }.Select(area =>
            {
                // Area prefabs get a mesh filter, renderer and collider but no mesh here. Water is
                // set to layer 10, and roadCommon to layer 8 with the Path tag.
                var prefab = new GameObject(data.Elements[area.Item1].name + " Generated", typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider))
                {
                    layer = area.Item2,
                    tag = area.Item3
                };
                prefab.AddComponent<AreaElement>().SetData(data.Elements[area.Item1]);
                prefab.AddComponent<AreaColisionHelper>();
                return prefab;
            })).ToArray();
            // All six objects are built before any is made a prefab, and the array returned holds
            // the same objects passed to MakePrefab.
            foreach (GameObject prefab in prefabs)
            {
                Engine.MakePrefab(prefab);
            }
            return prefabs;
        }
    }
}
