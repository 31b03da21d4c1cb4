using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.MapGenerator;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Taldatec.CoAdapt.StoryMode;
using System.IO;

namespace Taldatec.CoAdapt.Saver
{
    /// <summary>
    /// Gathers the scene state, encodes it and writes it to disk. OnSaveFinished fires only after a
    /// write that completes successfully.
    /// </summary>
    public class GameSaver : MonoBehaviour
    {
        public delegate void SaveEvent();

        public SaveEvent OnSaveFinished;

        /// <summary>
        /// When true, the file holds UTF-16 JSON of the full SaveData, with no preview image and no
        /// length prefix. A reader must know which of the two layouts it is reading.
        /// </summary>
        public bool useOldSave = false;

        #region General variables

        private double totalSaveTime;

        #endregion

        #region Paths

        private string _gameSavePath;

        private string _mapSavePath;

        #endregion

        private void Awake()
        {
            // The paths are set in Awake, so saving before Awake runs builds paths from null. The
            // trailing slash matters because the file name is appended with plain concatenation.
            _gameSavePath = $"{Application.persistentDataPath}/SaveFiles/";

            _mapSavePath = $"{Application.persistentDataPath}/SaveMaps/";
        }

        public void SaveGameState()
        {
            // This field is shared by both entry points and read again when the write coroutine
            // ends. A save started before the previous one finishes resets it, so the logged total
            // covers only the later save.
            totalSaveTime = Time.realtimeSinceStartup;

            // Collects the save data
            CollectSaveData(out SaveData saveFile);

            Debug.Log("Collecting data finished, duration " + (Time.realtimeSinceStartup - totalSaveTime));

            // Turn the save into an encoded byte array to make saving faster and more efficient
            GenerateSaveBytes(saveFile, out byte[] saveBytes);

            // Pass along the data to be saved to the hard drive
            GenerateSaveFile(_gameSavePath, saveBytes, saveFile.GameID);
        }

        /// <summary>
        /// Same pipeline as SaveGameState, but it writes under the map folder and the header takes
        /// the given name. The file name still comes from GameID, so map saves with the same id
        /// replace each other.
        /// </summary>
        public void SaveMapState(string name)
        {
            totalSaveTime = Time.realtimeSinceStartup;

            // Collects the save data
            CollectSaveData(out SaveData saveFile, name);

            Debug.Log("Collecting data finished, duration " + (Time.realtimeSinceStartup - totalSaveTime));

            // Turn the save into an encoded byte array to make saving faster and more efficient
            GenerateSaveBytes(saveFile, out byte[] saveBytes);

            // Pass along the data to be saved to the hard drive
            GenerateSaveFile(_mapSavePath, saveBytes, saveFile.GameID);
        }

        /// <summary>
        /// Collect all the data that is to be saved the a save file
        /// </summary>
        /// <param name="saveData">A SaveData object is created and returned to this outgoing</param>
        private void CollectSaveData(out SaveData saveData, string mapName = null)
        {
            #region Find and convert all the UnityObjects in the scene

            // Find the surface mesh
            FindSurfaceSolid(out MeshFilter[] meshes);

            // Convert the surface meshes
            SaveData.Surface[] surfaces = SaveConverter.ConvertToSaveMeshList(meshes);

            // Find all the map elements, lines and points
            FindMapElements(out MapElement[] mapElements);

            // Convert the map elements and the points and lines that they contain
            (SaveData.AreaElement[] areas, SaveData.LineElement[] lines, SaveData.PointElement[] points, SaveData.GridElement[] grids, SaveData.BuildingElement[] buildings) =
                SaveConverter.ConvertelementsToSaveData(mapElements);

            #endregion

            #region Find and convert all the Singletons

            // Find and convert the map data singleton
            SaveData.MapData mapData = SaveConverter.ConvertMapData(FindObjectOfType<MapData>());

            // Find and convert the simulator singleton
            SaveData.SimulationData simulationData = SaveConverter.ConvertSimulator(FindObjectOfType<SimulationData>());

            // Find and convert the general data singleton
            (int currentMoney, long gameId) = SaveConverter.ConvertGeneralData(FindObjectOfType<GeneralData>());

            // Find and convert the current scenario info
            SaveData.StoryModeData storyModeData = SaveConverter.ConvertStoryModeData(FindObjectOfType<StoryModeController>());

            // Find and convert the camera position and rotation
            SaveData.CameraData cameraData = SaveConverter.ConvertCameraData(FindObjectOfType<Camera.CameraController>());

            #endregion

            #region General data

            // Find the map initialiser
            MapInitializer mapInitializer = FindObjectOfType<MapInitializer>();

            // A missing MapInitializer throws here. Every FindObjectOfType result above is also
            // dereferenced by its converter, so each of those singletons must exist in the scene.
            MapInitializer.AreaCords cords = mapInitializer.CurrentCords;

            // Generate the save header
            SaveData.Header saveHeader = new()
            {
                MapName = mapName ?? mapInitializer.MapName,
                ScenarioId = storyModeData.ScenarioId,
                LatitudeMin = cords.Latitude1,
                LongitudeMin = cords.Longitude1,
                LatitudeMax = cords.Latitude2,
                LongitudeMax = cords.Longitude2,
                LastPlayed = DateTime.Now.ToString("HH.mm.dd.MM.yyyy")
            };

            // Create a save file with all the converted data
            saveData = new SaveData()
            {
                GameID = gameId,

                saveHeader = saveHeader,

                Surfaces = surfaces,
                buildings = buildings,
                points = points,
                lines = lines,
                areas = areas,
                grids = grids,

                mapData = mapData,

                cameraData = cameraData,
                storyModeData = storyModeData,
                simulationData = simulationData,

                currentMoney = currentMoney,
            };
            #endregion
        }

        /// <summary>
        /// Turns the save file into a byte storage for compression 
        /// </summary>
        /// <param name="save">The save file to be converted to byte array</param>
        /// <param name="bytes">The resulting byte array</param>
        private void GenerateSaveBytes(SaveData save, out byte[] bytes)
        {
            // Legacy layout. It skips the compact encoding and the preview image.
            if (useOldSave)
            {
                bytes = System.Text.Encoding.Unicode.GetBytes(JsonUtility.ToJson(save));
                return;
            }
            float startTime = Time.realtimeSinceStartup;
            Debug.Log("starting save generation");

            // Field names of CompressedSaveData are the keys written to disk. Renaming them stops
            // existing saves from loading.
            CompressedSaveData compressed = new();

            #region Compress previous text save as json into small byte array

            compressed.id = save.GameID;

            compressed.h = new()
            {
                nam = save.saveHeader.MapName,
                sid = save.saveHeader.ScenarioId,
                la1 = save.saveHeader.LatitudeMin,
                lo1 = save.saveHeader.LongitudeMin,
                la2 = save.saveHeader.LatitudeMax,
                lo2 = save.saveHeader.LongitudeMax,
                lp = save.saveHeader.LastPlayed,
            };

            // Positions become "x;y;z" strings and triangle indices are delta-encoded. Floats keep
            // at most two decimals (see ShortFloat).
            compressed.s = new CompressedSaveData.Surface[save.Surfaces.Length];
            for (int i = 0; i < save.Surfaces.Length; i++)
            {
                compressed.s[i] = new()
                {
                    p = SaveConverter.ShortVector(save.Surfaces[i].position),
                    m = new()
                    {
                        t = SaveConverter.ShortIntArray(save.Surfaces[i].mesh.Triangles),
                        v = SaveConverter.ShortVectorArray(save.Surfaces[i].mesh.Vertices)
                    }
                };
            }

            compressed.p = new CompressedSaveData.PointElement[save.points.Length];
            for (int i = 0; i < save.points.Length; i++)
            {
                compressed.p[i] = new()
                {
                    Id = save.points[i].Id,
                    P = SaveConverter.ShortVector(save.points[i].Position),
                    R = SaveConverter.ShortFloat(save.points[i].Rotation),
                    t = SaveConverter.ShortFloat(save.points[i].ConstructionFinishTime)
                };
            }

            compressed.l = new CompressedSaveData.LineElement[save.lines.Length];
            for (int i = 0; i < save.lines.Length; i++)
            {
                compressed.l[i] = new()
                {
                    Id = save.lines[i].Id,
                    t = SaveConverter.ShortFloat(save.lines[i].ConstructionFinishTime),
                    P = SaveConverter.ShortVectorArray(save.lines[i].Points),
                    tm = new()
                    {
                        t = SaveConverter.ShortIntArray(save.lines[i].topMesh.Triangles),
                        v = SaveConverter.ShortVectorArray(save.lines[i].topMesh.Vertices)
                    },
                    bm = new()
                    {
                        t = SaveConverter.ShortIntArray(save.lines[i].bottomMesh.Triangles),
                        v = SaveConverter.ShortVectorArray(save.lines[i].bottomMesh.Vertices)
                    }
                };
            }

            compressed.g = new CompressedSaveData.GridElement[save.grids.Length];
            for (int i = 0; i < save.grids.Length; i++)
            {
                compressed.g[i] = new()
                {
                    Id = save.grids[i].Id,
                    t = SaveConverter.ShortFloat(save.grids[i].ConstructionFinishTime),
                    c = SaveConverter.ShortBoolArray(save.grids[i].CollisionGrid),
                    d = SaveConverter.ShortVector(save.grids[i].Dimension),
                    P = SaveConverter.ShortVector(save.grids[i].Position),
                    R = SaveConverter.ShortFloat(save.grids[i].Rotation)
                };
            }

            compressed.a = new CompressedSaveData.AreaElement[save.areas.Length];
            for (int i = 0; i < save.areas.Length; i++)
            {
                compressed.a[i] = new()
                {
                    Id = save.areas[i].Id,
                    t = SaveConverter.ShortFloat(save.areas[i].ConstructionFinishTime),
                    m = new()
                    {
                        t = SaveConverter.ShortIntArray(save.areas[i].mesh.Triangles),
                        v = SaveConverter.ShortVectorArray(save.areas[i].mesh.Vertices)
                    },
                    s = SaveConverter.ShortFloat(save.areas[i].Size),
                };
            }

            // An addon is null when the building lacks that upgrade, matching
            // ConvertToBuildingSave.
            compressed.b = new CompressedSaveData.BuildingElement[save.buildings.Length];
            for (int i = 0; i < save.buildings.Length; i++)
            {
                compressed.b[i] = new()
                {
                    ws = SaveConverter.ShortFloat(save.buildings[i].WallSize),
                    h = SaveConverter.ShortFloat(save.buildings[i].Height),
                    rs = SaveConverter.ShortFloat(save.buildings[i].RoofSize),
                    m = new()
                    {
                        t = SaveConverter.ShortIntArray(save.buildings[i].mesh.Triangles),
                        v = SaveConverter.ShortVectorArray(save.buildings[i].mesh.Vertices)
                    },
                    v = SaveConverter.ShortFloat(save.buildings[i].volume),
                    p = save.buildings[i].pvAddon == null ? null : new()
                    {
                        id = save.buildings[i].pvAddon.id,
                        t = SaveConverter.ShortFloat(save.buildings[i].pvAddon.ConstructionFinishTime),
                    },
                    r = save.buildings[i].roofAddon == null ? null : new()
                    {
                        id = save.buildings[i].roofAddon.id,
                        t = SaveConverter.ShortFloat(save.buildings[i].roofAddon.ConstructionFinishTime),
                    },
                    w = save.buildings[i].wallAddon == null ? null : new()
                    {
                        id = save.buildings[i].wallAddon.id,
                        t = SaveConverter.ShortFloat(save.buildings[i].wallAddon.ConstructionFinishTime),
                    },
                };
            }

            // egLen keeps the full cell count because ShortDictArray drops empty cells.
            // FromDictArray needs it to rebuild the dense array.
            compressed.md = new()
            {
                d = SaveConverter.ShortVector(save.mapData.Dimensions),
                c = SaveConverter.ShortFloat(save.mapData.CellSize),
                es = SaveConverter.ShortDictFieldArray(save.mapData.ElementSizes),
                egLen = save.mapData.ExistanceGrid.Length,
                eg = SaveConverter.ShortDictArray(save.mapData.ExistanceGrid),
            };

            // Each parameter is packed as "value;starting;min;max", which is the order
            // FromParameter reads it back in.
            compressed.sd = new()
            {
                avgT = SaveConverter.ShortParameter(save.simulationData.AverageTemperature, save.simulationData.StartingAverageTemperature, save.simulationData.AvgTemperatureMin, save.simulationData.AvgTemperatureMax),
                o2 = SaveConverter.ShortParameter(save.simulationData.OxygenProduction, save.simulationData.StartingOxygenProduction, save.simulationData.OxygenMin, save.simulationData.OxygenMax),
                co2 = SaveConverter.ShortParameter(save.simulationData.CarbondDioxideAbsorbtion, save.simulationData.StartingCarbondDioxideAbsorbtion, save.simulationData.CO2Min, save.simulationData.CO2Max),
                en = SaveConverter.ShortParameter(save.simulationData.EnergyConsumption, save.simulationData.StartingEnergyConsumption, save.simulationData.EnergyConsumptionMin, save.simulationData.EnergyConsumptionMax),
                enMod = SaveConverter.ShortFloat(save.simulationData.EnergyConsumptionModifier),
                h20 = SaveConverter.ShortParameter(save.simulationData.WaterInterception, save.simulationData.StartingWaterInterception, save.simulationData.WaterInterceptionMin, save.simulationData.WaterInterceptionMax),
                bio = SaveConverter.ShortFloatArray(save.simulationData.BiologicalDiversity),
                bioAvg = SaveConverter.ShortParameter(save.simulationData.BiologicalDiversityAverage, save.simulationData.StartingBiologicalDiversityAverage, save.simulationData.BiologicalDiversityMin, save.simulationData.BiologicalDiversityMax),
                soc = SaveConverter.ShortFloatArray2(save.simulationData.SocialBenefits),
                socAvg = SaveConverter.ShortParameter(save.simulationData.SocialBenefitsAverage, save.simulationData.StartingSocialBenefitsAverage, save.simulationData.SocialBenefitsMin, save.simulationData.SocialBenefitsMax),
                cost = SaveConverter.ShortParameter(save.simulationData.MaintanceCosts, save.simulationData.StartingMaintanceCosts, save.simulationData.MaintanceCostsMin, save.simulationData.MaintanceCostMax),
                costMod = SaveConverter.ShortFloat(save.simulationData.MaintanceCostModifier),
                tmap = new()
                {
                    w = save.simulationData.temperatureMap.width,
                    p = SaveConverter.ShortColorArray(save.simulationData.temperatureMap.pixels)
                },
                stmap = new()
                {
                    w = save.simulationData.startingTemperatureMap.width,
                    p = SaveConverter.ShortColorArray(save.simulationData.startingTemperatureMap.pixels)
                }
            };


            compressed.cd = new()
            {
                p = SaveConverter.ShortVector(save.cameraData.position),
                r = SaveConverter.ShortVector(save.cameraData.rotation),
                z = SaveConverter.ShortFloat(save.cameraData.zoom)
            };

            // ScenarioId is -1 outside story mode, and the other fields are then left at their
            // defaults.
            compressed.smd = new()
            {
                id = save.storyModeData.ScenarioId,
                tm = save.storyModeData.CurrentTime,
                tk = save.storyModeData.CurrentTick,
                ct = save.storyModeData.CurrentTickTime,
                ce = save.storyModeData.CurrentEffectMultiplier
            };

            compressed.m = save.currentMoney;

            string json = JsonUtility.ToJson(compressed);
            byte[] jsonBytes = System.Text.Encoding.UTF8.GetBytes(json);

            #endregion

            #region Read the png array
            // The preview image must already exist at this path. If it is absent, ReadAllBytes
            // throws, and the save stops before anything is written.
            byte[] pngBytes = File.ReadAllBytes(Application.persistentDataPath + "/tmp/map_preview.png");

            // Generate a byte array containing the length of the png
            byte[] pngLength = BitConverter.GetBytes(pngBytes.Length);

            if(pngLength.Length != 4)
            {
                Debug.LogError("Bit conversion failed!");
            }
            #endregion

            // File layout is [4-byte png length][png][UTF-8 JSON]. For example, a 1000-byte png
            // and 5000 bytes of JSON give 6004 bytes, with the JSON starting at offset 1004.
            bytes = pngLength.Concat(pngBytes.Concat(jsonBytes)).ToArray();
            Debug.Log("save conversion finished: " + (Time.realtimeSinceStartup - startTime));
        }

        /// <summary>
        /// Handling the coroutine
        /// </summary>
        /// <param name="filePath">Where and under what name the save file is stored</param>
        /// <param name="save">The content of the save file</param>
        private void GenerateSaveFile(string filePath, byte[] save, long contentId)
        {
            // The coroutine runs on this component. Deactivating or destroying its GameObject
            // stops it, and OnSaveFinished is then never raised.
            StartCoroutine(GenerateSaveFileCoroutine(filePath, save, contentId));
        }

        /// <summary> 
        /// Generates a file on the hard drive to store all the save data, in the background 
        /// </summary>
        /// <param name="filePath">Where and under what name the save file is stored</param>
        /// <param name="save">The content of the save file</param>
        private IEnumerator GenerateSaveFileCoroutine(string filePath, byte[] save, long contentId)
        {
            // If the file path does not exist, create it
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            // Generate the file name
            string fileName;

            // The name depends only on contentId, so each save of the same game replaces the
            // previous file.
            fileName = $"{contentId}_CoAdapt_SaveData.coadapt";

            // Copies the current file to "<name>.temp" before it is truncated, so a failed write
            // can be rolled back.
            bool copyCreated = CreateBackupFile(filePath + fileName); //Will be false on first save as nothing is there to back up

            JsonUtility.ToJson(save);

            Debug.Log("Starting file creation");

            float time = Time.realtimeSinceStartup;

            #region Write to the file

            //Start an async copy process and wait for it to finish before continueing
            Task saving = WriteToFileAsync(filePath + fileName, save);
            // Polled once per frame. The write runs off the main thread while the game keeps
            // updating.
            yield return new WaitUntil(() => { return saving.IsCompleted; });

            #endregion

            // Runs before the failure check below, so on failure the old file is restored before
            // the coroutine exits.
            if (copyCreated)
            {
                HandleBackupFile(filePath + fileName, saving.IsCompletedSuccessfully);
            }

            // Exception here is the AggregateException of the write task.
            if (!saving.IsCompletedSuccessfully)
            {
                Debug.LogError(saving.Exception);
                yield break;
            }

            Debug.Log("Save finished, saving duration: " + (Time.realtimeSinceStartup - time) + "\ntotal duration: " + (Time.realtimeSinceStartup - totalSaveTime));

            OnSaveFinished?.Invoke();
        }

        /// <summary>
        /// Find and store all the map elements in the scene
        /// </summary>
        /// <param name="elements">The reference to the outgoing array of found elements</param>
        private void FindMapElements(out MapElement[] elements)
        {
            elements = FindObjectsOfType<MapElement>();
        }

        /// <summary>
        /// Find and store the meshes of the surface solid in the scene
        /// </summary>
        /// <param name="meshes">The reference to the outgoing array of found meshes</param>
        private void FindSurfaceSolid(out MeshFilter[] meshes)
        {
            meshes = GameObject.Find("Surface Solid").GetComponentsInChildren<MeshFilter>();
        }

        /// <summary>
        /// Create a backup file - used when an error happens in the save process 
        /// </summary>
        private bool CreateBackupFile(string filePath)
        {
            //Will return true if a file is present and backup is completed - returns false if no previous file is present
            if (File.Exists(filePath))
            {
                // File.Copy without overwrite throws if a .temp file is left over. That exception
                // ends the coroutine before the new file is written.
                File.Copy(filePath, $"{filePath}.temp");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handle the backup file after save completion
        /// </summary>
        private void HandleBackupFile(string filePath, bool isSuccesfull)
        {
            if (isSuccesfull)
            {
                //If the save is succesful delete the backup file
                File.Delete(filePath + ".temp");
                return;
            }

            // The failed write may have left a truncated file, which must go before the backup can
            // be moved into place.
            if (File.Exists(filePath))
            {
                //If the save was not successful delete the new file
                File.Delete(filePath);
            }

            //Restore the backup file
            File.Move(filePath + ".temp", filePath);
            Debug.LogError("Saving file failed");
        }

        /// <summary>
        /// Write to the file 
        /// </summary>
        private async Task WriteToFileAsync(string path, byte[] encodedText)
        {
            // FileMode.Create truncates any existing file. FileShare.None blocks other readers and
            // writers until the stream is closed.
            using (FileStream sourceStream = new(path, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize: 4096, useAsync: true))
            {
                await sourceStream.WriteAsync(encodedText, 0, encodedText.Length);
            }
        }
    }
}
