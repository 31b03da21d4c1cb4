/*
 * Builds the game's ScriptableObject data assets from the JSON files in the Data folder under
 * Application.dataPath, each read into a new instance with JsonUtility.FromJsonOverwrite. The
 * single-asset fields are loaded by their initializers, which run before the constructor body. The
 * constructor then builds the assets that refer to one another, in an order that matters: elements
 * first, then spawning entries that look elements up by ID, then building categories that look up
 * both by name.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.Simulator;
using Taldatec.CoAdapt.Simulator.WaterInterception;
using Taldatec.CoAdapt.StoryMode;
using Taldatec.CoAdapt.UI;
using UnityEngine;
using Category = Taldatec.CoAdapt.UI.BuildingGroupSelector.Category;

namespace CoAdapt.Launcher
{
    /// <summary>
    /// The game's data assets (ScriptableObjects), read from Assets/Data/*.json into new instances with
    /// JsonUtility.FromJsonOverwrite, as Unity fills an asset from its serialized fields.
    /// </summary>
    public sealed class DataAssets
    {
        /// <summary>
        /// Keyed by each element's elementID after its JSON is applied; a later entry with the same
        /// ID replaces the earlier one.
        /// </summary>
        public readonly Dictionary<ID, ElementData> Elements = new Dictionary<ID, ElementData>();
        /// <summary>What each placeable element's button hands the tools, with the MapElement its prefab carries and its tag.</summary>
        public readonly List<(SpawningData spawning, string component, string tag)> Spawning = new List<(SpawningData, string, string)>();
        /// <summary>
        /// A missing or unreadable file throws here, while the object is being made, so no
        /// DataAssets is returned.
        /// </summary>
        public readonly WeightConversionData WeightConversion = Load<WeightConversionData>("WeightConversionData");
        public readonly ExtremesCalculationData Extremes = Load<ExtremesCalculationData>("ExtremesCalculationData");
        public readonly GeneralDataCalculationData GeneralCalculation = Load<GeneralDataCalculationData>("GeneralDataCalculationData");
        public readonly WaterInterceptionDataHolder WaterInterception = Load<WaterInterceptionDataHolder>("WaterInterceptionData");
        public readonly CalculationDataHolder Calculation = Load<CalculationDataHolder>("CalculationData");
        public readonly RainScenarioDataHolder RainScenario = Load<RainScenarioDataHolder>("RainScenario");
        public readonly WindScenarioDataHolder WindScenario = Load<WindScenarioDataHolder>("WindScenario");
        public readonly ScenarioDataHolder TaxRaiseScenario = Load<ScenarioDataHolder>("TaxRaiseScenario");
        /// <summary>The building groups of the HUD: categories of lists of elements, an element placed with its SpawningData or built onto a building (an upgrade) with its ElementData.</summary>
        public readonly BuildingCategories BuildingCategories = ScriptableObject.CreateInstance<BuildingCategories>();

        public DataAssets()
        {
            // ElementData.json: "defaults" for every element, then each element's own values.
            JObject file = JObject.Parse(File.ReadAllText(PathOf("ElementData")));
            // Kept as a JSON string so each element is overwritten from it afresh rather than
            // sharing one object.
            string defaults = file["defaults"].ToString();
            foreach (JObject values in file["elements"])
            {
                var element = ScriptableObject.CreateInstance<ElementData>();
                // The defaults go first and the element's own values second, because
                // FromJsonOverwrite sets only the fields present in its JSON: a field given in
                // both takes the element's value, and a field the element omits keeps the default.
                JsonUtility.FromJsonOverwrite(defaults, element);
                JsonUtility.FromJsonOverwrite(values.ToString(), element);
                // The asset's name is set separately from the overwrite, from the entry's "name"
                // key.
                element.name = (string)values["name"];
                Elements[element.elementID] = element;
            }
            foreach (JObject values in JArray.Parse(File.ReadAllText(PathOf("SpawningData"))))
            {
                var spawning = ScriptableObject.CreateInstance<SpawningData>();
                JsonUtility.FromJsonOverwrite(values.ToString(), spawning);
                // The "element" string must be an ID enum name that ElementData.json loaded, else
                // Enum.Parse or the dictionary lookup throws; this is why elements are read first.
                spawning.data = Elements[System.Enum.Parse<ID>((string)values["element"])];
                // The categories below find spawning entries by this name, so it must equal the
                // ID's name.
                spawning.name = (string)values["element"];
                // A missing "tag" key yields null, which becomes "Untagged".
                Spawning.Add((spawning, (string)values["prefab"], (string)values["tag"] ?? "Untagged"));
            }
            var categories = new List<Category>();
            foreach (JObject category in JArray.Parse(File.ReadAllText(PathOf("BuildingCategories"))))
            {
                var lists = new List<Category.ElementList>();
                foreach (JArray list in category["lists"])
                {
                    var elements = new List<Category.ElementList.Elements>();
                    foreach (string name in list.Values<string>())
                    {
                        // List.Find returns a default tuple when no entry matches, so an element
                        // listed without a SpawningData gets a null spawningData and is described
                        // only by its ElementData.
                        SpawningData spawning = Spawning.Find(s => s.spawning.name == name).spawning;
                        elements.Add(new Category.ElementList.Elements { spawningData = spawning, elementData = Elements[System.Enum.Parse<ID>(name)] });
                    }
                    lists.Add(new Category.ElementList { elements = elements.ToArray() });
                }
                // One sprite slot per list, all left null.
                categories.Add(new Category { Lists = lists.ToArray(), SubcategorySprites = new Sprite[lists.Count] });
            }
            // The categories array is private on BuildingCategories, so it is set through
            // reflection.
            typeof(BuildingCategories).GetField("_categories", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(BuildingCategories, categories.ToArray());
            BuildingCategories.name = "BuildingCategories";
        }

        /// <summary>
        /// For example, "ElementData" becomes &lt;dataPath&gt;/Data/ElementData.json.
        /// </summary>
        private static string PathOf(string asset) => Path.Combine(Application.dataPath, "Data", asset + ".json");

        /// <summary>
        /// Makes a fresh instance, overwrites its serialized fields from the whole file and names
        /// it after the file, so each call returns its own object.
        /// </summary>
        private static T Load<T>(string asset) where T : ScriptableObject
        {
            var instance = ScriptableObject.CreateInstance<T>();
            JsonUtility.FromJsonOverwrite(File.ReadAllText(PathOf(asset)), instance);
            instance.name = asset;
            return instance;
        }
    }
}
