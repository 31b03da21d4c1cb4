/*
 * Rebuilds a playable scene from a save file on disk. A save is read into SaveFile, whose byte
 * layout is a 4-byte image length, then the preview image, then UTF-8 JSON of CompressedSaveData.
 * ConvertToSaveData expands that short-named data into SaveData, and LoadGameFromSaveFile feeds it
 * to the map data, story-mode controller, simulation data, general data and camera while
 * instantiating surfaces, buildings and map elements under _elementsParent. In story mode,
 * elements still under construction at the saved time get queued timers that update map
 * quantities, the existence grid and the element when they fire. Listing a save folder reuses the
 * same parsing and drops any file that fails to parse.
 */
using Taldatec.CoAdapt.Camera;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.Extensions;
using Taldatec.CoAdapt.MapEditor.Tools.Building;
using Taldatec.CoAdapt.Simulator;
using Taldatec.CoAdapt.StoryMode;
using Scenario = Taldatec.CoAdapt.StoryMode.Scenario;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Taldatec.CoAdapt.Saver
{
    public class GameLoader : MonoBehaviour
    {
        /// <summary>
        /// Summary of one save used for listing: the file itself, the header values from its JSON,
        /// and its decoded preview image.
        /// </summary>
        public class SaveHeader
        {
            public FileInfo File;
            public string MapName;
            public int ScenarioId;
            public float LatitudeMin, LongitudeMin, LatitudeMax, LongitudeMax;
            public string LastPlayed;
            public Texture2D PreviewTex;
        }
        /// <summary>
        /// One save in memory: the preview image, its encoded byte length, and the parsed
        /// compressed game data.
        /// </summary>
        public class SaveFile
        {
            /// <summary>
            /// Byte count of the encoded preview image, which is also where the JSON starts: it
            /// begins at offset imgLength + 4.
            /// </summary>
            public int imgLength;
            public Texture2D img;
            public CompressedSaveData compressedSaveData;

            public SaveFile(int imgLength, Texture2D img, CompressedSaveData compressedSaveData)
            {
                this.imgLength = imgLength;
                this.img = img;
                this.compressedSaveData = compressedSaveData;
            }
            /// <summary>
            /// Splits the raw file bytes into three parts: the first 4 bytes hold the image length
            /// as an Int32 in the machine's byte order, then come that many image bytes, then UTF-8
            /// JSON up to the end. For a 1,000-byte image, bytes 4 to 1003 are the image and the
            /// JSON starts at index 1004. A length that is negative or larger than the file makes
            /// the JSON decode throw, and GetSaveFiles relies on that throw to skip the file.
            /// </summary>
            public SaveFile(byte[] bytes)
            {
                imgLength = BitConverter.ToInt32(bytes.Take(4).ToArray());
                // The 512x512 size is only a starting value; LoadImage replaces the texture's size
                // and format with those of the decoded image.
                img = new Texture2D(512, 512, TextureFormat.RGB24, false);
                img.LoadImage(bytes.Skip(4).Take(imgLength).ToArray());
                string json = Encoding.UTF8.GetString(bytes, imgLength + 4, bytes.Length - imgLength - 4);
                // Each parsed save also rewrites temp.json in the persistent data folder, so a
                // folder listing leaves the last file's JSON there.
                File.WriteAllText(Application.persistentDataPath + "/temp.json", json);
                compressedSaveData = JsonConvert.DeserializeObject<CompressedSaveData>(json);
            }
        }

        /// <summary>
        /// References to the scene systems the loader fills; all must be assigned in the inspector,
        /// since every load path uses them without null checks.
        /// </summary>
        [SerializeField] private MapData _mapData;
        [SerializeField] private SimulationData _simulationData;
        [SerializeField] private CameraController _cameraController;
        [SerializeField] private GeneralDataCalculator _generalDataCalculator;
        [SerializeField] private StoryModeController _storyModeController;
        [SerializeField] private GameTimer _gameTimer;
        [SerializeField] private Transform _elementsParent;
        [SerializeField] private GridBuildingTool _gridBuildingTool;

        /// <summary>
        /// Prefabs searched by component type (area, point, line or grid) and by the elementID of
        /// that component's Data.
        /// </summary>
        [SerializeField] private GameObject[] _elementPrefabs;
        /// <summary>
        /// Every ElementData the loader can resolve by ID; GenerateElementsDict turns it into the
        /// lookup used for map sizes, the existence grid and building addons.
        /// </summary>
        [SerializeField] private ElementData[] _elementDatas;
        /// <summary>
        /// The one prefab that every saved building is instantiated from; the shape comes from the
        /// saved mesh.
        /// </summary>
        [SerializeField] private GameObject _buildingPrefab;
        /// <summary>
        /// Scenario assets searched by their ID when a story-mode save is restored.
        /// </summary>
        [SerializeField] private ScenarioDataHolder[] _scenarioDatas;
        [SerializeField] private AreaInitializer _areaInitializer;
        [SerializeField] private Material groundMaterial;
        [SerializeField] private SimulationListener _simulationListener;
        public bool oldLoadData;

        /// <summary>
        /// Set only in Awake, so the listing methods need Awake to have run first.
        /// </summary>
        string _gameSavePath, _mapSavePath, _preparedMapSavePath;

        private void Awake()
        {
            _gameSavePath = Application.persistentDataPath + "/SaveFiles/";
            _mapSavePath = Application.persistentDataPath + "/SaveMaps/";
            // Prepared maps sit in a config folder one level above the application's data folder,
            // not in the per-user persistent data folder.
            _preparedMapSavePath = Application.dataPath + "/../config/PreparedMaps/";
        }

        /// <summary>
        /// Loads a save including its story-mode state. The preview image is written to
        /// tmp/map_preview.png first, and CreateDirectory does nothing when the folder already
        /// exists. The element lookup is rebuilt on each call from _elementDatas.
        /// </summary>
        public void LoadSaveFile(SaveFile saveFile)
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/tmp/");
            File.WriteAllBytes(Application.persistentDataPath + "/tmp/map_preview.png", saveFile.img.EncodeToPNG());

            ConvertToSaveData(saveFile, out SaveData save);
            GenerateElementsDict(out var dict);
            LoadGameFromSaveFile(save, dict, false);
        }

        /// <summary>
        /// Same as LoadSaveFile, but it passes true for overrideScenario. The saved scenario and
        /// game time are then not applied, while the saved current time is still used for
        /// construction timers.
        /// </summary>
        public void LoadSaveFileOverrideScenario(SaveFile saveFile)
        {
            if (!Directory.Exists(Application.persistentDataPath + "/tmp/"))
            {
                Directory.CreateDirectory(Application.persistentDataPath + "/tmp/");
            }

            File.WriteAllBytes(Application.persistentDataPath + "/tmp/map_preview.png", saveFile.img.EncodeToPNG());
            ConvertToSaveData(saveFile, out SaveData save);
            GenerateElementsDict(out var dict);
            LoadGameFromSaveFile(save, dict, true);
        }

        public SaveHeader[] GetGameSaveFiles() { return GetSaveFiles(_gameSavePath); }
        public SaveHeader[] GetMapSaveFiles() { return GetSaveFiles(_mapSavePath); }
        public SaveHeader[] GetPreparedSaveFiles() { return GetSaveFiles(_preparedMapSavePath); }

        /// <summary>
        /// Builds a header for each file in dirPath. A file whose parse throws is set to null and
        /// filtered out, so the result can be shorter than the file count and keeps the directory
        /// order of the remaining files. A missing directory gives an empty array; any other error
        /// from listing the directory propagates.
        /// </summary>
        private SaveHeader[] GetSaveFiles(string dirPath)
        {
            try
            {
                string[] fileNames = Directory.GetFiles(dirPath);
                SaveHeader[] headers = new SaveHeader[fileNames.Length];

                for(int i = 0; i < fileNames.Length; i++)
                {
                    // The header gets its FileInfo before parsing, but it is discarded entirely if
                    // parsing fails.
                    headers[i] = new SaveHeader();
                    headers[i].File = new FileInfo(fileNames[i]);
                    try
                    {
                        LoadHeader(fileNames[i], ref headers[i]);
                    }
                    catch (Exception)
                    {
                        headers[i] = null;  // not a save the game can read: left out of the list
                    }
                }

                return headers.Where(header => header != null).ToArray();
            }
            catch(DirectoryNotFoundException)
            {
                return new SaveHeader[0];
            }
        }

        /// <summary>
        /// Single-file version of the listing. It has no catch, so a missing or unreadable file
        /// throws to the caller.
        /// </summary>
        public SaveHeader GetSaveHeader(string path)
        {
            var saveHeader = new SaveHeader();
            saveHeader.File = new FileInfo(path);
            LoadHeader(path, ref saveHeader);

            return saveHeader;
        }

        /// <summary>
        /// Parses the entire file, including the image and the JSON, just to fill the header. The
        /// SaveHeader is passed by ref, but only its fields are assigned.
        /// </summary>
        private void LoadHeader(string path, ref SaveHeader saveHeader)
        {
            var saveFile = LoadFilePath(path);
            var save = saveFile.compressedSaveData;
            saveHeader.MapName = save.h.nam;
            saveHeader.ScenarioId = save.h.sid;
            saveHeader.LatitudeMin = save.h.la1;
            saveHeader.LongitudeMin = save.h.lo1;
            saveHeader.LatitudeMax = save.h.la2;
            saveHeader.LongitudeMax = save.h.lo2;
            saveHeader.LastPlayed = save.h.lp;
            saveHeader.PreviewTex = saveFile.img;
        }

        /// <summary>
        /// Reads the whole file into memory and parses it with the SaveFile byte constructor.
        /// </summary>
        public SaveFile LoadFilePath(string path)
        {
            return new SaveFile(File.ReadAllBytes(path));
        }

        /// <summary>
        /// Expands CompressedSaveData into SaveData section by section. Each array in the output
        /// has the same length and order as its compressed source, and scalar and vector fields
        /// pass through the matching SaveConverter helpers. A null array or nested object in the
        /// compressed data throws a NullReferenceException here.
        /// </summary>
        public void ConvertToSaveData(SaveFile saveFile, out SaveData save)
        {
            var compressed = saveFile.compressedSaveData;
            save = new SaveData();
            save.GameID = compressed.id;

            save.saveHeader = new SaveData.Header() { 
                MapName = compressed.h.nam, ScenarioId = compressed.h.sid, 
                LatitudeMin = compressed.h.la1, LongitudeMin = compressed.h.lo1, 
                LatitudeMax = compressed.h.la2, LongitudeMax = compressed.h.lo2, 
                LastPlayed = compressed.h.lp
            };
            // Money is copied as is, with no converter.
            save.currentMoney = compressed.m;

            save.Surfaces = new SaveData.Surface[compressed.s.Length];
            for (int i = 0; i < save.Surfaces.Length; i++)
            {
                save.Surfaces[i] = new SaveData.Surface
                {
                    position = SaveConverter.FromVector(compressed.s[i].p),
                    mesh = new SaveData.Mesh
                    {
                        Triangles = SaveConverter.FromIntArray(compressed.s[i].m.t),
                        Vertices = SaveConverter.FromVectorArray(compressed.s[i].m.v)
                    }
                };
            }

            // Points, lines, grids and areas each carry an element ID and a construction finish
            // time, which are later used to pick the prefab and to decide whether construction is
            // still running.
            save.points = new SaveData.PointElement[compressed.p.Length];
            for (int i = 0; i < save.points.Length; i++)
            {
                save.points[i] = new SaveData.PointElement
                {
                    Id = compressed.p[i].Id,
                    ConstructionFinishTime = SaveConverter.FromFloat(compressed.p[i].t),
                    Position = SaveConverter.FromVector(compressed.p[i].P),
                    Rotation = SaveConverter.FromFloat(compressed.p[i].R)
                };
            }

            save.lines = new SaveData.LineElement[compressed.l.Length];
            for (int i = 0; i < save.lines.Length; i++)
            {
                save.lines[i] = new SaveData.LineElement
                {
                    Id = compressed.l[i].Id,
                    ConstructionFinishTime = SaveConverter.FromFloat(compressed.l[i].t),
                    Points = SaveConverter.FromVectorArray2(compressed.l[i].P),
                    topMesh = new SaveData.Mesh
                    {
                        Triangles = SaveConverter.FromIntArray(compressed.l[i].tm.t),
                        Vertices = SaveConverter.FromVectorArray(compressed.l[i].tm.v)
                    },
                    bottomMesh = new SaveData.Mesh
                    {
                        Triangles = SaveConverter.FromIntArray(compressed.l[i].bm.t),
                        Vertices = SaveConverter.FromVectorArray(compressed.l[i].bm.v)
                    }
                };
            }

            save.grids = new SaveData.GridElement[compressed.g.Length];
            for (int i = 0; i < save.grids.Length; i++)
            {
                save.grids[i] = new SaveData.GridElement
                {
                    Id = compressed.g[i].Id,
                    ConstructionFinishTime = SaveConverter.FromFloat(compressed.g[i].t),
                    Position = SaveConverter.FromVector(compressed.g[i].P),
                    Rotation = SaveConverter.FromFloat(compressed.g[i].R),
                    Dimension = SaveConverter.FromVector2Int(compressed.g[i].d),
                    CollisionGrid = SaveConverter.FromBoolArray(compressed.g[i].c)
                };
            }

            save.areas = new SaveData.AreaElement[compressed.a.Length];
            for (int i = 0; i < save.areas.Length; i++)
            {
                save.areas[i] = new SaveData.AreaElement
                {
                    Id = compressed.a[i].Id,
                    ConstructionFinishTime = SaveConverter.FromFloat(compressed.a[i].t),
                    Size = SaveConverter.FromFloat(compressed.a[i].s),
                    mesh = new SaveData.Mesh
                    {
                        Triangles = SaveConverter.FromIntArray(compressed.a[i].m.t),
                        Vertices = SaveConverter.FromVectorArray(compressed.a[i].m.v)
                    }
                };
            }

            // Buildings have no element ID of their own. Their three optional addons each hold an
            // ID, and an ID of 0 is later treated as no addon.
            save.buildings = new SaveData.BuildingElement[compressed.b.Length];
            for (int i = 0; i < save.buildings.Length; i++)
            { 
                save.buildings[i] = new SaveData.BuildingElement
                {
                    Height = SaveConverter.FromFloat(compressed.b[i].h),
                    volume = SaveConverter.FromFloat(compressed.b[i].v),
                    RoofSize = SaveConverter.FromFloat(compressed.b[i].rs),
                    WallSize = SaveConverter.FromFloat(compressed.b[i].ws),
                    mesh = new SaveData.Mesh
                    {
                        Triangles = SaveConverter.FromIntArray(compressed.b[i].m.t),
                        Vertices = SaveConverter.FromVectorArray(compressed.b[i].m.v)
                    },
                    pvAddon = compressed.b[i].p == null ? null : new SaveData.BuildingElement.Addon
                    {
                        id = compressed.b[i].p.id,
                        ConstructionFinishTime = compressed.b[i].p.t == "" ? 0 : SaveConverter.FromFloat(compressed.b[i].p.t)
                    },
                    roofAddon = compressed.b[i].r == null ? null : new SaveData.BuildingElement.Addon
                    {
                        id = compressed.b[i].r.id,
                        ConstructionFinishTime = compressed.b[i].r.t == "" ? 0 : SaveConverter.FromFloat(compressed.b[i].r.t)
                    },
                    wallAddon = compressed.b[i].w == null ? null : new SaveData.BuildingElement.Addon
                    {
                        id = compressed.b[i].w.id,
                        ConstructionFinishTime = compressed.b[i].w.t == "" ? 0 : SaveConverter.FromFloat(compressed.b[i].w.t)
                    }
                };
            }

            // ExistanceGrid is decoded from a flat list whose length is stored separately in
            // egLen; FillMapData reads it back with x-major indexing.
            save.mapData = new SaveData.MapData
            {
                CellSize = SaveConverter.FromFloat(compressed.md.c),
                Dimensions = SaveConverter.FromVector2Int(compressed.md.d),
                ElementSizes = SaveConverter.FromDictField(compressed.md.es), 
                ExistanceGrid = SaveConverter.FromDictArray(compressed.md.egLen, compressed.md.eg)
            };

            // FromParameter returns four values per metric. As assigned below, they are the
            // current value, the starting value, the minimum and the maximum, in that order.
            var averageTemperature = SaveConverter.FromParameter(compressed.sd.avgT);
            var oxygenProd = SaveConverter.FromParameter(compressed.sd.o2);
            var co2Abs = SaveConverter.FromParameter(compressed.sd.co2);
            var waterInt = SaveConverter.FromParameter(compressed.sd.h20);
            var maintanceCost = SaveConverter.FromParameter(compressed.sd.cost);
            var energyConsumption = SaveConverter.FromParameter(compressed.sd.en);
            var socialBenefits = SaveConverter.FromParameter(compressed.sd.socAvg);
            var biologicalDiversity = SaveConverter.FromParameter(compressed.sd.bioAvg);

            save.simulationData = new SaveData.SimulationData
            {
                AverageTemperature = averageTemperature.Item1,
                StartingAverageTemperature = averageTemperature.Item2,
                AvgTemperatureMin = averageTemperature.Item3,
                AvgTemperatureMax = averageTemperature.Item4,
                OxygenProduction = oxygenProd.Item1,
                StartingOxygenProduction = oxygenProd.Item2,
                OxygenMin = oxygenProd.Item3,
                OxygenMax = oxygenProd.Item4,
                CarbondDioxideAbsorbtion = co2Abs.Item1,
                StartingCarbondDioxideAbsorbtion = co2Abs.Item2,
                CO2Min = co2Abs.Item3,
                CO2Max = co2Abs.Item4,
                WaterInterception = waterInt.Item1,
                StartingWaterInterception = waterInt.Item2,
                WaterInterceptionMin = waterInt.Item3,
                WaterInterceptionMax = waterInt.Item4,
                MaintanceCosts = maintanceCost.Item1,
                StartingMaintanceCosts = maintanceCost.Item2,
                MaintanceCostsMin = maintanceCost.Item3,
                MaintanceCostMax = maintanceCost.Item4,
                MaintanceCostModifier = SaveConverter.FromFloat(compressed.sd.costMod),
                EnergyConsumption = energyConsumption.Item1,
                StartingEnergyConsumption = energyConsumption.Item2,
                EnergyConsumptionMin = energyConsumption.Item3,
                EnergyConsumptionMax = energyConsumption.Item4,
                EnergyConsumptionModifier = SaveConverter.FromFloat(compressed.sd.enMod),
                BiologicalDiversity = SaveConverter.FromFloatArray(compressed.sd.bio),
                BiologicalDiversityAverage = biologicalDiversity.Item1,
                StartingBiologicalDiversityAverage = biologicalDiversity.Item2,
                BiologicalDiversityMin = biologicalDiversity.Item3,
                BiologicalDiversityMax = biologicalDiversity.Item4,
                SocialBenefits = SaveConverter.FromFloatArray2(compressed.sd.soc),
                SocialBenefitsAverage = socialBenefits.Item1,
                StartingSocialBenefitsAverage = socialBenefits.Item2,
                SocialBenefitsMin = socialBenefits.Item3,
                SocialBenefitsMax = socialBenefits.Item4,
                temperatureMap = SaveConverter.FromTexture(compressed.sd.tmap),
                startingTemperatureMap = SaveConverter.FromTexture(compressed.sd.stmap),
            };
            save.cameraData = new SaveData.CameraData
            {
                position = SaveConverter.FromVector(compressed.cd.p),
                rotation = SaveConverter.FromVector(compressed.cd.r),
                zoom = SaveConverter.FromFloat(compressed.cd.z)
            };

            // Story-mode state is copied without conversion. CurrentTime later serves as the
            // reference point for every construction finish time.
            save.storyModeData = new SaveData.StoryModeData
            {
                ScenarioId = compressed.smd.id,
                CurrentTime = compressed.smd.tm,
                CurrentTick = compressed.smd.tk,
                CurrentEffectMultiplier = compressed.smd.ce,
                CurrentTickTime = compressed.smd.ct
            };
        }

        /// <summary>
        /// Applies a converted save in a set order. Map sizes and the existence grid come first.
        /// Story mode comes before any element is created, because the construction handlers check
        /// IsStoryMode and start timers on the controller. Simulation and general data are applied
        /// after the elements, then game time and the camera, and area initialization is deferred
        /// by one frame.
        /// </summary>
        private void LoadGameFromSaveFile(SaveData saveData, Dictionary<ID, ElementData> elementsDict, bool overrideScenario)
        {
            FillMapData(saveData.mapData, elementsDict);

            if(!overrideScenario)
                SetupStoryModeController(saveData.storyModeData);

            GenerateSurfaceSolid(saveData.Surfaces);
            
            // Every element generator receives the saved story time, even when overrideScenario
            // skips restoring the scenario. In that case, whether timers start depends on the
            // controller's story-mode state that was already set.
            GenerateBuildings(saveData.buildings, elementsDict, saveData.storyModeData.CurrentTime);
            GenerateAreas(saveData.areas, saveData.storyModeData.CurrentTime);
            GeneratePoints(saveData.points, saveData.storyModeData.CurrentTime);
            GenerateLines(saveData.lines, saveData.storyModeData.CurrentTime);
            GenerateGrids(saveData.grids, saveData.storyModeData.CurrentTime);

            FillSimulationData(saveData.simulationData);
            
            FillGeneralData(saveData.currentMoney, saveData.GameID, saveData.saveHeader.LatitudeMin, saveData.saveHeader.LongitudeMin,
                saveData.saveHeader.LatitudeMax, saveData.saveHeader.LongitudeMax);

            if(!overrideScenario)
                SetupGameTime(saveData.storyModeData);

            SetupCamera(saveData.cameraData);

            // MonoBehaviour.StartCoroutine needs this component to be active; the coroutine
            // resumes on the next frame.
            StartCoroutine(StartGame());
        }

        /// <summary>
        /// Waits one frame so the objects instantiated during the load have run their first-frame
        /// setup before areas are initialized.
        /// </summary>
        IEnumerator StartGame()
        {
            yield return null;
            _areaInitializer.InitializeAfterLoad();
        }

        /// <summary>
        /// Only runs in story mode. It sets the timer to the saved tick before scenario events are
        /// rebuilt from the save, so those events see the restored tick.
        /// </summary>
        private void SetupGameTime(SaveData.StoryModeData storyData)
        {
            if (!_storyModeController.IsStoryMode)
                return;

            _gameTimer.SetTime(storyData.CurrentTick);
            _storyModeController.SetupScenarioEventFromSave();
        }

        private void SetupCamera(SaveData.CameraData cameraData)
        {
            _cameraController.Setup(cameraData.position, cameraData.rotation, cameraData.zoom);
        }

        /// <summary>
        /// A scenario ID equal to none sets the monthly increase to 0 and skips scenario loading.
        /// Otherwise it looks up the scenario asset by ID, builds a fresh ScenarioData from it, and
        /// overwrites its effect multiplier and tick time with the saved values before handing all
        /// of it to the controller.
        /// </summary>
        private void SetupStoryModeController(SaveData.StoryModeData storyMode)
        {
            if(storyMode.ScenarioId == (int)Scenario.ID.none)
            {
                _generalDataCalculator.OverrideMonthlyIncreae(0);
                return;
            }

            var found = Array.Find(_scenarioDatas, data => (int)data.ID == storyMode.ScenarioId);
            var scenario = new ScenarioData(found);

            scenario.EffectMultiplier = storyMode.CurrentEffectMultiplier;
            scenario.TickTime = storyMode.CurrentTickTime;
            _storyModeController.LoadScenarioFromSave((Scenario.ID)storyMode.ScenarioId, found, scenario);
        }

        private void FillGeneralData(int currentMoney, long gameID, float latMin, float longMin, float latMax, float longMax)
        {
            // The saved money is applied as a fixed starting amount, and the game ID and bounding
            // coordinates come from the save header.
            _generalDataCalculator.InitializeWithStaticMoney(currentMoney);
            _generalDataCalculator.SetGameID(gameID);
            _generalDataCalculator.SetCoordinates(latMin, longMin, latMax, longMax);
        }

        /// <summary>
        /// SetupStartingData runs first, and the starting values are then overwritten from the
        /// save, so anything it sets that isn't listed here keeps its default. Current values and
        /// their min/max pairs follow. The temperature maps are rebuilt as textures from the saved
        /// form, passed to the listener, and only then is the update event raised, so subscribers
        /// see the complete state.
        /// </summary>
        private void FillSimulationData(SaveData.SimulationData simulationData)
        {
            _simulationData.SetupStartingData();
            _simulationData.StartingData.AverageTemperature = simulationData.StartingAverageTemperature;
            _simulationData.StartingData.TemperatureMap = SaveConverter.Texture2D(simulationData.startingTemperatureMap);
            _simulationData.StartingData.OxygenProduction = simulationData.StartingOxygenProduction;
            _simulationData.StartingData.EnergyConsumption = simulationData.StartingEnergyConsumption;
            _simulationData.StartingData.CarbonDioxideAbsorbtion = simulationData.StartingCarbondDioxideAbsorbtion;
            _simulationData.StartingData.BiologicalDiversityAverage = simulationData.StartingBiologicalDiversityAverage;
            _simulationData.StartingData.MaintanceCosts = simulationData.StartingMaintanceCosts;
            _simulationData.StartingData.SocialBenefitsAverage = simulationData.StartingSocialBenefitsAverage;
            _simulationData.StartingData.WaterInterception = simulationData.StartingWaterInterception;
            
            _simulationData.AverageTemperature = simulationData.AverageTemperature;
            _simulationData.TemperatureMap = SaveConverter.Texture2D(simulationData.temperatureMap);
            _simulationData.AverageTemperatureExtremas = new SimulationData.MinMax(simulationData.AvgTemperatureMin, simulationData.AvgTemperatureMax);
            _simulationData.OxygenProduction = simulationData.OxygenProduction;
            _simulationData.OxygenProductionExtremas = new SimulationData.MinMax(simulationData.OxygenMin, simulationData.OxygenMax);
            _simulationData.CarbonDioxideAbsorbtion = simulationData.CarbondDioxideAbsorbtion;
            _simulationData.CO2AbsorbtionExtremas = new SimulationData.MinMax(simulationData.CO2Min, simulationData.CO2Max);
            _simulationData.MaintanceCosts = simulationData.MaintanceCosts;
            _simulationData.MaintenceCostsExtremas = new SimulationData.MinMax(simulationData.MaintanceCostsMin, simulationData.MaintanceCostMax);
            _simulationData.CostsModifier = simulationData.MaintanceCostModifier;
            _simulationData.EnergyConsumption = simulationData.EnergyConsumption;
            _simulationData.EnergyConsumptionExtremas = new SimulationData.MinMax(simulationData.EnergyConsumptionMin, simulationData.EnergyConsumptionMax);
            _simulationData.EnergyConsumptionModifier = simulationData.EnergyConsumptionModifier;
            _simulationData.WaterInterception = simulationData.WaterInterception;
            _simulationData.WaterInterceptionExtremas = new SimulationData.MinMax(simulationData.WaterInterceptionMin, simulationData.WaterInterceptionMax);
            _simulationData.SocialBenefitsAverage = simulationData.SocialBenefitsAverage;
            _simulationData.SocialBenefitsExtremas = new SimulationData.MinMax(simulationData.SocialBenefitsMin, simulationData.SocialBenefitsMax);
            _simulationData.BiologicalDiversityAverage = simulationData.BiologicalDiversityAverage;
            _simulationData.BiologicaldiersityExtremas = new SimulationData.MinMax(simulationData.BiologicalDiversityMin, simulationData.BiologicalDiversityMax);
            _simulationData.SetBiologicalDiveristy(simulationData.BiologicalDiversity);

            // Both the current and the starting temperature maps go through the listener, the
            // current map first.
            _simulationListener.LoadTemperatureFromAlpha(_simulationData.TemperatureMap);
            _simulationListener.LoadTemperatureFromAlpha(_simulationData.StartingData.TemperatureMap);

            _simulationData.InvokeTemperatureMapUpdatedEvent();
        }

        /// <summary>
        /// Restores world size, cell size, per-element quantities and the existence grid. Every
        /// element ID in the save must exist in elementsDict, or the lookup throws
        /// KeyNotFoundException.
        /// </summary>
        private void FillMapData(SaveData.MapData mapData, Dictionary<ID, ElementData> elementsDict)
        {
            _mapData.WorldSize = mapData.Dimensions;
            _mapData.SetCellSize(mapData.CellSize);
            foreach (var field in mapData.ElementSizes)
                _mapData.UpdateElementQuantity(elementsDict[field.id], field.floatValue);

            // The grid dimensions come from the map data after WorldSize and the cell size are
            // set, not from the save's stored length.
            var gridLen = new Vector2Int(_mapData.GetExistanceGrid.GetLength(0), _mapData.GetExistanceGrid.GetLength(1));
            // h is the flat index into the saved grid, with y varying fastest: h = x * height + y.
            // In a grid of 3 by 4, cell (1, 2) reads entry 1 * 4 + 2 = 6.
            for (int x = 0, h = 0; x < gridLen.x; x++)
            {
                for (int y = 0; y < gridLen.y; y++, h++)
                {
                    // Cells with no saved fields still advance h through the for-loop increment,
                    // so later cells keep their positions.
                    if (mapData.ExistanceGrid[h].fields == null)
                        continue;
                    for (int i = 0; i < mapData.ExistanceGrid[h].fields.Length; i++)
                    {
                        // Each saved field sets one element's integer value in this cell.
                        _mapData.SetExistanceGrid(x, y, elementsDict[mapData.ExistanceGrid[h].fields[i].id], mapData.ExistanceGrid[h].fields[i].intValue);
                    }
                }
            }
        }

        /// <summary>
        /// Each area loads inside its own try/catch, so a failure logs the message and moves on to
        /// the next area instead of ending the whole load.
        /// </summary>
        private void GenerateAreas(SaveData.AreaElement[] areas, float currentTime)
        {
            foreach (var area in areas)
            {
                AreaElement mapElement = null;
                try
                {
                    // The predicate assigns mapElement as a side effect while it tests each
                    // prefab. The value is only a search helper and is replaced by the
                    // instantiated copy below.
                    var found = Array.Find(_elementPrefabs,
                        prefab => (mapElement = prefab.GetComponent<AreaElement>()) != null
                        && mapElement.Data.elementID == area.Id);

                    // An ID with no matching area prefab is logged and skipped.
                    if (found == null)
                    {
                        Debug.Log("cant find area of id " + area.Id);
                        continue;
                    }

                    mapElement = Instantiate(found, _elementsParent).GetComponent<AreaElement>();
                    // The instance gets its saved size, then one mesh built from the saved data is
                    // shared by its filter and its collider.
                    mapElement.SetSize(area.Size);
                    var mesh = SaveConverter.Mesh(area.mesh);
                    // Reuses an existing MeshFilter or adds one, so prefabs with or without the
                    // component both work; the same pattern applies to the collider and the
                    // collision helper.
                    var mf = mapElement.TryGetComponent<MeshFilter>(out var meshFilter) ? meshFilter : mapElement.gameObject.AddComponent<MeshFilter>();
                    mf.sharedMesh = mesh;

                    var mc = mapElement.TryGetComponent<MeshCollider>(out var meshCollider) ? meshCollider : mapElement.gameObject.AddComponent<MeshCollider>();
                    mc.sharedMesh = mesh;

                    var colisionHelper = mapElement.TryGetComponent<MapEditor.Data.AreaColisionHelper>(out var helper) ? helper : mapElement.gameObject.AddComponent<MapEditor.Data.AreaColisionHelper>();
                    // Runs last, after the mesh and helper are in place, because it may finish
                    // construction at once.
                    HandleElementConstructinonTime(mapElement, area.ConstructionFinishTime, currentTime);
                }
                catch (Exception e)
                {
                    Debug.LogError("Exception Occured during loading area element \n" + e.Message);
                }
            }
        }

        /// <summary>
        /// Unlike areas, points have no try/catch, so an exception here propagates out of
        /// LoadGameFromSaveFile and the remaining steps don't run.
        /// </summary>
        private void GeneratePoints(SaveData.PointElement[] points, float currentTime)
        {
            foreach (var point in points)
            {
                PointElement mapElement = null;
                var found = Array.Find(_elementPrefabs,
                    prefab => (mapElement = prefab.GetComponent<PointElement>()) != null
                    && mapElement.Data.elementID == point.Id);
                mapElement = Instantiate(found, _elementsParent).GetComponent<PointElement>();

                // The transform gets the full 3D position and a rotation around the Y axis only.
                // The element itself also gets the flattened 2D position and the same angle
                // through SetPositionAndRotation.
                mapElement.transform.position = point.Position;
                mapElement.transform.rotation = Quaternion.Euler(0, point.Rotation,0);
                mapElement.SetPositionAndRotation(point.Position.ConvertToFlat2(), point.Rotation);

                HandleElementConstructinonTime(mapElement, point.ConstructionFinishTime, currentTime);
            }
        }
        /// <summary>
        /// The saved top mesh goes on the root's filter and collider, and the bottom mesh goes on
        /// the filter of child 0. The prefab therefore needs both root components and at least one
        /// child with a MeshFilter.
        /// </summary>
        private void GenerateLines(SaveData.LineElement[] lines, float currentTime)
        {
            foreach (var line in lines)
            {
                LineElement mapElement = null;
                var found = Array.Find(_elementPrefabs,
                    prefab => (mapElement = prefab.GetComponent<LineElement>()) != null
                    && mapElement.Data.elementID == line.Id);

                mapElement = Instantiate(found, _elementsParent).GetComponent<LineElement>();
                // The centre-line points are restored before the meshes.
                mapElement.SetPoints(line.Points);

                var mesh = SaveConverter.Mesh(line.topMesh);
                mapElement.GetComponent<MeshFilter>().mesh = mesh;
                mapElement.GetComponent<MeshCollider>().sharedMesh = mesh;

                mapElement.transform.GetChild(0).GetComponent<MeshFilter>().mesh = SaveConverter.Mesh(line.bottomMesh);

                HandleElementConstructinonTime(mapElement, line.ConstructionFinishTime, currentTime);
            }
        } 

        /// <summary>
        /// The grid building tool rebuilds the grid from position, rotation, dimension and
        /// collision flags, and SetValues then stores the same values on the element with the
        /// position flattened to 2D.
        /// </summary>
        private void GenerateGrids(SaveData.GridElement[] grids, float currentTime)
        {
            foreach (var grid in grids)
            {
                GridElement mapElement = null;
                var found = Array.Find(_elementPrefabs,
                    prefab => (mapElement = prefab.GetComponent<GridElement>()) != null
                    && mapElement.Data.elementID == grid.Id);

                mapElement = Instantiate(found, _elementsParent).GetComponent<GridElement>();

                _gridBuildingTool.GenerateGrid(mapElement, grid.Position, grid.Rotation, grid.Dimension, grid.CollisionGrid);
                mapElement.SetValues(grid.Position.ConvertToFlat2(), grid.Rotation, grid.Dimension, grid.CollisionGrid);

                HandleElementConstructinonTime(mapElement, grid.ConstructionFinishTime, currentTime);
            }
        }

        /// <summary>
        /// Every building is instantiated from _buildingPrefab with the saved mesh and sizes. Each
        /// addon that is present and has a non-zero ID is attached from elementsDict, has its
        /// finish time stored, and is completed now or scheduled.
        /// </summary>
        private void GenerateBuildings(SaveData.BuildingElement[] buildings, Dictionary<ID, ElementData> elementsDict, float currentTime)
        {
            foreach (var building in buildings)
            {
                var buildingElement = Instantiate(_buildingPrefab, _elementsParent).GetComponent<BuildingElement>();
                var mesh = SaveConverter.Mesh(building.mesh);
                buildingElement.GetComponent<MeshFilter>().sharedMesh = mesh;
                buildingElement.GetComponent<MeshCollider>().sharedMesh = mesh;
                buildingElement.SetSize(building.RoofSize, building.WallSize, building.volume, building.Height);
                // The null check covers addons missing from the JSON, and the ID check treats 0 as
                // no addon.
                if (building.pvAddon != null && building.pvAddon.id != 0)
                {
                    buildingElement.AddPVUpgrade(elementsDict[building.pvAddon.id]);
                    buildingElement.PvConstructionFinishTime = building.pvAddon.ConstructionFinishTime;
                    // The PV addon uses the roof area, as the roof addon does; the wall addon
                    // below uses the wall area.
                    HandleAddonConstructionTime(building.pvAddon.ConstructionFinishTime, buildingElement.PvUpgrade, buildingElement.RoofArea, buildingElement.GetModifiedCells(), buildingElement.FinishPvConstruction, currentTime);
                }
                if (building.roofAddon != null && building.roofAddon.id != 0)
                {
                    buildingElement.AddRoofUpgrade(elementsDict[building.roofAddon.id]);
                    buildingElement.RoofConstructionFinishTime = building.roofAddon.ConstructionFinishTime;
                    HandleAddonConstructionTime(building.roofAddon.ConstructionFinishTime, buildingElement.RoofUpgrade, buildingElement.RoofArea, buildingElement.GetModifiedCells(), buildingElement.FinishRoofConstruction, currentTime);
                }
                if (building.wallAddon != null && building.wallAddon.id != 0)
                {
                    buildingElement.AddWallUpgrade(elementsDict[building.wallAddon.id]);
                    buildingElement.WallConstructionFinishTime = building.wallAddon.ConstructionFinishTime;
                    HandleAddonConstructionTime(building.wallAddon.ConstructionFinishTime, buildingElement.WallUpgrade, buildingElement.WallArea, buildingElement.GetModifiedCells(), buildingElement.FinishWallConstrucion, currentTime);
                }
            }
        }

        /// <summary>
        /// Finishes an addon at once when not in story mode or when targetTime &lt; currentTime.
        /// Otherwise it queues three timers for targetTime: add the area to map quantities, add the
        /// modified cells to the existence grid, and run the finish callback. Unlike
        /// HandleElementConstructinonTime, the test is strict, so an addon ending exactly at
        /// currentTime is scheduled rather than finished.
        /// </summary>
        private void HandleAddonConstructionTime(float targetTime, ElementData data, float area, Vector2Int[] modifiedCells, TimedEvent.TimerActionEvent finishedFunctionCall, float currentTime)
        {
            if (!_storyModeController.IsStoryMode || targetTime < currentTime)
            {
                finishedFunctionCall.Invoke(null);
                return;
            }

            // The payloads are tuples because the callbacks take object; UpdateMapData and
            // AddToExistanceGrid cast them back to these exact tuple types.
            _storyModeController.StartTimerForAction(targetTime, UpdateMapData, new Tuple<ElementData, float>(data, area));
            _storyModeController.StartTimerForAction(targetTime, AddToExistanceGrid, new Tuple<Vector2Int[], ElementData>(modifiedCells, data));
            _storyModeController.StartTimerForAction(targetTime, finishedFunctionCall);
        }

        /// <summary>
        /// Creates one parent object and, for each saved surface, a child chunk with layer 8, tag
        /// Ground, the ground material and a mesh built from the save. Chunk names carry their
        /// array index.
        /// </summary>
        private void GenerateSurfaceSolid(SaveData.Surface[] surfaces)
        {
            var parent = new GameObject("Surface Solid");
            parent.layer = 8;
            for (int i = 0; i < surfaces.Length; i++)
            {
                var obj = new GameObject("SurfaceSolid_Chunk_" + i)
                {
                    layer = 8,
                    tag = "Ground",
                    transform =
                    {
                        parent = parent.transform,
                        position = surfaces[i].position,
                    }
                };

                var mf = obj.AddComponent<MeshFilter>();
                var mr = obj.AddComponent<MeshRenderer>();
                mr.material = groundMaterial;
                mf.sharedMesh = SaveConverter.Mesh(surfaces[i].mesh);
                // The MeshCollider is added after sharedMesh is set, because a MeshCollider added
                // to an object with a MeshFilter picks up that filter's mesh.
                var collider = obj.AddComponent<MeshCollider>();
            }
        }

        /// <summary>
        /// Maps each elementID to its ElementData. Two entries with the same ID make Dictionary.Add
        /// throw ArgumentException, which aborts the load before anything is built.
        /// </summary>
        private void GenerateElementsDict(out Dictionary<ID, ElementData> dict)
        {
            dict = new Dictionary<ID, ElementData>();
            foreach(var data in _elementDatas)
                dict.Add(data.elementID, data);
        }

        /// <summary>
        /// True only when the saved element and the prefab are the matching pair of area, point,
        /// line or grid. It compares exact runtime types, so subclasses of these prefab types don't
        /// match.
        /// </summary>
        private bool MatchelementType(SaveData.MapElement save, MapElement prefab)
        {
            if (save.GetType() == typeof(SaveData.AreaElement) && prefab.GetType() == typeof(AreaElement)
                || save.GetType() == typeof(SaveData.PointElement) && prefab.GetType() == typeof(PointElement)
                || save.GetType() == typeof(SaveData.LineElement) && prefab.GetType() == typeof(LineElement)
                || save.GetType() == typeof(SaveData.GridElement) && prefab.GetType() == typeof(GridElement))
                return true;
            return false;
        }

        /// <summary>
        /// The finish time is stored first, so the timers below read it from the element. An
        /// element finishes at once when story mode is off or time &lt;= currentTime. A later
        /// finish queues the same three timers as an addon, with the element's own Data, Size and
        /// modified cells.
        /// </summary>
        private void HandleElementConstructinonTime(MapElement element, float time, float currentTime)
        {
            element.ConstructionFinishTime = time;

            if (!_storyModeController.IsStoryMode || time <= currentTime)
            {
                element.FinishConstruction(null);
                return;
            }

            _storyModeController.StartTimerForAction(element.ConstructionFinishTime, UpdateMapData, new Tuple<ElementData, float>(element.Data, element.Size));
            _storyModeController.StartTimerForAction(element.ConstructionFinishTime, AddToExistanceGrid, new Tuple<Vector2Int[], ElementData>(element.GetModifiedCells(), element.Data));
            _storyModeController.StartTimerForAction(element.ConstructionFinishTime, element.FinishConstruction);
        }

        /// <summary>
        /// Timer callback for queued construction that adds the tuple's float amount for its
        /// ElementData to the map quantities. A payload of any other type gives null from the cast
        /// and throws.
        /// </summary>
        private void UpdateMapData(object parameters)
        {
            _mapData.UpdateElementQuantity((parameters as Tuple<ElementData, float>).Item1, (parameters as Tuple<ElementData, float>).Item2);
        }

        /// <summary>
        /// Timer callback for queued construction that marks the tuple's cells as occupied by its
        /// ElementData in the existence grid.
        /// </summary>
        protected void AddToExistanceGrid(object parameters)
        {
            _mapData.AddToExistanceGrid((parameters as Tuple<Vector2Int[], ElementData>).Item1, (parameters as Tuple<Vector2Int[], ElementData>).Item2);
        }
    }
}
