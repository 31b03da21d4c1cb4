/*
 * Turns live game objects (map elements, buildings, map grid data, simulation metrics, story mode
 * and camera state) into the serializable shapes in SaveData, and provides compact string, delta
 * and byte encodings with matching parsers that turn them back. ConvertelementsToSaveData sorts
 * elements into five arrays: buildings take their own path, and every other element is dispatched
 * by its exact runtime type. The Short* encoders and From* decoders work in pairs:
 * ShortIntArray/FromIntArray, ShortDictArray/FromDictArray, ShortFloatArray2/FromFloatArray2,
 * ShortColorArray/FromTexture and ShortParameter/FromParameter. Each decoder must read the same
 * separators and field order that its encoder writes.
 */
using Taldatec.CoAdapt.Camera;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.StoryMode;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Taldatec.CoAdapt.Saver {
	public static class SaveConverter {
		/// <summary>
		/// Matching uses exact types, so a subclass is not treated as its base type. The returned
		/// tuple runs area, line, point, grid, building, which puts lines before points, unlike the
		/// order the lists are declared in.
		/// </summary>
		public static (SaveData.AreaElement[], SaveData.LineElement[], SaveData.PointElement[], SaveData.GridElement[], SaveData.BuildingElement[]) ConvertelementsToSaveData(MapElement[] elements) {
			var areaElements = new List<SaveData.AreaElement>();
			var pointElements = new List<SaveData.PointElement>();
			var lineElements = new List<SaveData.LineElement>();
			var gridElements = new List<SaveData.GridElement>();
			var buildingElements = new List<SaveData.BuildingElement>();

			foreach (var mapElement in elements) {
				if (IsBuilding(mapElement)) {
					buildingElements.Add(ConvertToBuildingSave((BuildingElement)mapElement));
					continue;
				}
				var mapElementSave = ConvertByType(mapElement, mapElement.GetType());
				// SaveData.GridElement derives from SaveData.PointElement, but the comparison is
				// on the exact type, so grid saves go only into gridElements.
				if (mapElementSave.GetType() == typeof(SaveData.AreaElement))
					areaElements.Add((SaveData.AreaElement)mapElementSave);
				else if (mapElementSave.GetType() == typeof(SaveData.PointElement))
					pointElements.Add((SaveData.PointElement)mapElementSave);
				else if (mapElementSave.GetType() == typeof(SaveData.LineElement))
					lineElements.Add((SaveData.LineElement)mapElementSave);
				else if (mapElementSave.GetType() == typeof(SaveData.GridElement))
					gridElements.Add((SaveData.GridElement)mapElementSave);
			}

			return (areaElements.ToArray(), lineElements.ToArray(), pointElements.ToArray(), gridElements.ToArray(), buildingElements.ToArray());
		}


        public static void ConvertFromGameSave(SaveData saveData)
        {
			
        }

        /// <summary>
        /// Any type other than the three checked first falls through to the grid cast, so an
        /// element that is not a GridElement fails there with an InvalidCastException.
        /// </summary>
        private static SaveData.MapElement ConvertByType(MapElement element, Type elementType) {
			if (elementType == typeof(AreaElement))
				return ConvertToAreaSave((AreaElement)element);
			if (elementType == typeof(PointElement))
				return ConvertToPointSave((PointElement)element);
			if (elementType == typeof(LineElement))
				return ConvertToLineSave((LineElement)element);

			return ConvertToGridSave((GridElement)element);

		}


		/// <summary>
		/// The hole map is stored as CollisionGrid and the bounds as Dimension, next to the
		/// position and rotation inherited from the point save.
		/// </summary>
		private static SaveData.MapElement ConvertToGridSave(GridElement element)
		{
			return new SaveData.GridElement
			{
				Id = element.Data.elementID,
				ConstructionFinishTime = element.ConstructionFinishTime,
				Position = element.Position,
				Rotation = element.Rotation,
				CollisionGrid = element.HoleMap,
				Dimension = element.GetBounds
			};

		}

		/// <summary>
		/// The top and bottom meshes are stored only as vertex and triangle arrays, and are rebuilt
		/// through the Mesh method when loaded.
		/// </summary>
		private static SaveData.MapElement ConvertToLineSave(LineElement element)
		{
			return new SaveData.LineElement
			{
				Id = element.Data.elementID,
				ConstructionFinishTime = element.ConstructionFinishTime,
				Points = element.Points,
				topMesh = new SaveData.Mesh(element.TopMesh),
				bottomMesh = new SaveData.Mesh(element.BottomMesh)
			};
		}

		/// <summary>
		/// The position comes from the transform, so it is the world position.
		/// </summary>
		private static SaveData.MapElement ConvertToPointSave(PointElement element)
		{
			return new SaveData.PointElement
			{
				Id = element.Data.elementID,
				ConstructionFinishTime = element.ConstructionFinishTime,
				Position = element.transform.position,
				Rotation = element.Rotation
			};
		}

		private static SaveData.MapElement ConvertToAreaSave(AreaElement element)
		{
			return new SaveData.AreaElement
			{
				Id = element.Data.elementID,
				ConstructionFinishTime = element.ConstructionFinishTime,
				Size = element.Size,
				mesh = new SaveData.Mesh(element.Mesh)
			};
		}

		/// <summary>
		/// A building save has no Id or finish time of its own. Each addon is null when its upgrade
		/// is absent, and otherwise records an id and finish time. The PV id comes from
		/// PvUpgrade.elementID, while the roof and wall ids come from GetRoofID and GetWallID.
		/// </summary>
		private static SaveData.BuildingElement ConvertToBuildingSave(BuildingElement element)
		{
			return new SaveData.BuildingElement
			{
				mesh = new SaveData.Mesh(element.Mesh),
				RoofSize = element.RoofArea,
				WallSize = element.FullWallArea,
				Height = element.Height,
				volume = element.Volume,
				pvAddon = element.HasPVUpgrade ? new SaveData.BuildingElement.Addon { id = element.PvUpgrade.elementID, ConstructionFinishTime = element.PvConstructionFinishTime } : null,
				roofAddon = element.HasRoofUpgrade ? new SaveData.BuildingElement.Addon { id = element.GetRoofID, ConstructionFinishTime = element.RoofConstructionFinishTime } : null,
				wallAddon = element.HasWallUpgrade ? new SaveData.BuildingElement.Addon { id = element.GetWallID, ConstructionFinishTime = element.WallConstructionFinishTime } : null
			};
		}

		private static bool IsBuilding(MapElement mapElement) => mapElement.GetType() == typeof(BuildingElement);

		/// <summary>
		/// Produces one Surface per filter, in the same order, holding the shared mesh geometry and
		/// the world position of the filter's transform.
		/// </summary>
		internal static SaveData.Surface[] ConvertToSaveMeshList(MeshFilter[] surfaceSolidMeshFilters) {
			var meshes = new SaveData.Surface[surfaceSolidMeshFilters.Length];
			for (var i = 0; i < meshes.Length; i++)
				meshes[i] = new SaveData.Surface {
					mesh = new SaveData.Mesh(surfaceSolidMeshFilters[i].sharedMesh),
					position = surfaceSolidMeshFilters[i].transform.position
				};
			return meshes;
		}

		#region subdata

		/// <summary>
		/// The world size is rounded to whole cells, so (10.6, 4.2) becomes (11, 4). ElementSizes
		/// uses the float overload of ToDictArray, and the grid is flattened by
		/// GenerateExistanceGridSave.
		/// </summary>
		public static SaveData.MapData ConvertMapData(MapData mapData)
		{
			return new SaveData.MapData {
				Dimensions = Vector2Int.RoundToInt(mapData.WorldSize),
				CellSize = mapData.CellSize,
                ElementSizes = ToDictArray(mapData.SimpleList()),
                ExistanceGrid = GenerateExistanceGridSave(mapData.GetExistanceGrid)
			};
		}

		/// <summary>
		/// For each metric this copies the current value, the minimum and maximum extremas and the
		/// starting value. Biological diversity and social benefits are stored as arrays, and both
		/// temperature maps are stored as width-plus-pixels textures.
		/// </summary>
		public static SaveData.SimulationData ConvertSimulator(Data.SimulationData simulationData)
		{
			return new SaveData.SimulationData {
				AverageTemperature = simulationData.AverageTemperature,
				AvgTemperatureMin = simulationData.AverageTemperatureExtremas.Minimum,
				AvgTemperatureMax = simulationData.AverageTemperatureExtremas.Maximum,
				StartingAverageTemperature = simulationData.StartingData.AverageTemperature,

				OxygenProduction = simulationData.OxygenProduction,
				OxygenMin = simulationData.OxygenProductionExtremas.Minimum,
				OxygenMax = simulationData.OxygenProductionExtremas.Maximum,
				StartingOxygenProduction = simulationData.StartingData.OxygenProduction,

				CarbondDioxideAbsorbtion = simulationData.CarbonDioxideAbsorbtion,
				CO2Min = simulationData.CO2AbsorbtionExtremas.Minimum,
				CO2Max = simulationData.CO2AbsorbtionExtremas.Maximum,
				StartingCarbondDioxideAbsorbtion = simulationData.StartingData.CarbonDioxideAbsorbtion,

				EnergyConsumption = simulationData.EnergyConsumption,
				EnergyConsumptionMin = simulationData.EnergyConsumptionExtremas.Minimum,
				EnergyConsumptionMax = simulationData.EnergyConsumptionExtremas.Maximum,
				EnergyConsumptionModifier = simulationData.EnergyConsumptionModifier,
				StartingEnergyConsumption = simulationData.StartingData.EnergyConsumption,

				MaintanceCosts = simulationData.MaintanceCosts,
				MaintanceCostsMin = simulationData.MaintenceCostsExtremas.Minimum,
				MaintanceCostMax = simulationData.MaintenceCostsExtremas.Maximum,
				MaintanceCostModifier = simulationData.CostsModifier,
				StartingMaintanceCosts = simulationData.StartingData.MaintanceCosts,

				WaterInterception = simulationData.WaterInterception,
				WaterInterceptionMin = simulationData.WaterInterceptionExtremas.Minimum,
				WaterInterceptionMax = simulationData.WaterInterceptionExtremas.Maximum,
				StartingWaterInterception = simulationData.StartingData.WaterInterception,

				BiologicalDiversity = simulationData.GetBiologicalDiversityArray(),
				BiologicalDiversityMin = simulationData.BiologicaldiersityExtremas.Minimum,
				BiologicalDiversityMax = simulationData.BiologicaldiersityExtremas.Maximum,
				BiologicalDiversityAverage = simulationData.BiologicalDiversityAverage,
				StartingBiologicalDiversityAverage = simulationData.StartingData.BiologicalDiversityAverage,

				SocialBenefits = simulationData.GetSocialBenefitsArray(),
				SocialBenefitsAverage = simulationData.SocialBenefitsAverage,
				SocialBenefitsMin = simulationData.SocialBenefitsExtremas.Minimum,
				SocialBenefitsMax = simulationData.SocialBenefitsExtremas.Maximum,
				StartingSocialBenefitsAverage = simulationData.StartingData.SocialBenefitsAverage,
				
				temperatureMap = GenerateTemperatureMapArray(simulationData.TemperatureMap),
				startingTemperatureMap = GenerateTemperatureMapArray(simulationData.StartingData.TemperatureMap)
			};
		}

		#region playerprefs

		public static (int, long) ConvertGeneralData(GeneralData generalData) => (generalData.Money, generalData.GameID);

		/// <summary>
		/// Outside story mode only ScenarioId is set, to -1, and all the other fields keep their
		/// default of zero. In story mode the id, time and tick are cast to int.
		/// </summary>
		public static SaveData.StoryModeData ConvertStoryModeData(StoryModeController storyModeController)
		{
			if (!storyModeController.IsStoryMode)
			{
				return new SaveData.StoryModeData
				{
					ScenarioId = -1
				};
			}
			return new SaveData.StoryModeData
			{
				ScenarioId = (int)storyModeController.ScenarioId,
				CurrentTime = (int)storyModeController.CurrentTime,
				CurrentTick = (int)storyModeController.CurrentTick,
				CurrentEffectMultiplier = storyModeController.ScenarioEffectMultiplier,
				CurrentTickTime = storyModeController.ScenarioTickTime
			};
		}

		public static SaveData.CameraData ConvertCameraData(CameraController cameraController)
		{
            return new SaveData.CameraData {
				position = cameraController.transform.position,
				rotation = cameraController.EulerAngles,
				zoom = cameraController.CurrentZoom
            };
        }
        #endregion
        #endregion

        #region conversion

		/// <summary>
		/// Vertices are assigned before triangles because Unity checks triangle indices against the
		/// current vertex count. Normals are not saved, so they are recalculated here.
		/// </summary>
		public static Mesh Mesh(SaveData.Mesh mesh) {
			var meshOutput = new Mesh { 
				vertices = mesh.Vertices,
				triangles = mesh.Triangles
			};
			meshOutput.RecalculateNormals();
            return meshOutput;
        }
        /// <summary>
        /// Each field becomes "id;float;int" and the fields are joined with "_". For example, id 3
        /// with float 1.5 and int 2, followed by id 4 with float 0 and int 7, gives
        /// "3;1.5;2_4;0;7". FromDictField parses this format.
        /// </summary>
        public static string ShortDictFieldArray(SaveData.DictField[] elementSizes)
        {
            var ds = new string[elementSizes.Length];
            for (int i = 0; i < ds.Length; i++)
            {
                ds[i] = ((int)elementSizes[i].id).ToString() + ";" + ShortFloat(elementSizes[i].floatValue) + ";" + elementSizes[i].intValue.ToString();
            }
            return string.Join("_", ds);
        }

		/// <summary>
		/// Stores the grid sparsely: cells whose fields are null or empty are skipped, and each
		/// kept cell records its original index. For [empty, {a}, empty] the result is a single
		/// entry with i = 1.
		/// </summary>
		public static CompressedSaveData.DictArray[] ShortDictArray(SaveData.DictArray[] existanceGrid)
		{
			var ls = new List<CompressedSaveData.DictArray>();
			for (int i = 0; i < existanceGrid.Length; i++)
			{
				if(existanceGrid[i].fields != null && existanceGrid[i].fields.Length != 0)
				{
                    ls.Add(new CompressedSaveData.DictArray()
                    {
                        i = i,
                        f = ShortDictFieldArray(existanceGrid[i].fields)
                    });
                }
			}
			return ls.ToArray();
		}

		/// <summary>
		/// Delta encoding keeps the first value and then each difference from the previous value,
		/// so [5,7,7,10] becomes [5,2,0,3]. FromIntArray undoes this.
		/// </summary>
		public static int[] ShortIntArray(int[] ints) {
			var arr = new int[ints.Length];
			if (ints.Length == 0)
				return arr;
			arr[0] = ints[0];
			for (var i = 1; i < ints.Length; i++)
				arr[i] = ints[i] - ints[i - 1];
			return arr;
		}

		public static string ShortVector(Vector3 vector3) {
			return ShortFloat(vector3.x) + ";" + ShortFloat(vector3.y) + ";" + ShortFloat(vector3.z);
		}
		public static string ShortVector(Vector2 vector2) {
            return ShortFloat(vector2.x) + ";" + ShortFloat(vector2.y);
        }
		/// <summary>
		/// Rounds to at most two decimals and drops trailing zeros, so 3.14159 becomes "3.14", 2.50
		/// becomes "2.5" and 4 becomes "4". The encoding loses precision.
		/// </summary>
		public static string ShortFloat(float value) {
            return value.ToString("0.##");
        }
		public static byte ShortBool(bool value) {
            return (byte)(value ? 1 : 0);
        }

		/// <summary>
		/// The order is value, starting value, minimum, maximum, which is the order FromParameter
		/// returns.
		/// </summary>
		public static string ShortParameter(float val, float startingVal, float min, float max){
			return ShortFloat(val) + ";" + ShortFloat(startingVal) + ";" + ShortFloat(min) + ";" + ShortFloat(max);
		}

		/// <summary>
		/// Only the alpha channel is kept, scaled to 0–255 and rounded. The floor of 1 keeps any
		/// character from being zero, so alpha 0 and alpha 1/255 both become 1, and FromTexture
		/// reads both back as 0.
		/// </summary>
		public static string ShortColorArray(Color[] pixels) {
			var chars = new char[pixels.Length];
			for (var i = 0; i < pixels.Length; i++) {
				chars[i] = (char)Mathf.Max(1, Mathf.RoundToInt(pixels[i].a * 255));
			}
			return new string(chars);
		}
		
		/// <summary>
		/// The first entry is the row count, followed by the values row by row. A 2×3 array gives
		/// ["2", r0c0, r0c1, r0c2, r1c0, r1c1, r1c2], and FromFloatArray2 recovers 3 columns as
		/// (7−1)/2.
		/// </summary>
		public static string[] ShortFloatArray2(float[,] socialBenefits) {
			var arr = new string[socialBenefits.Length + 1];
            arr[0] = socialBenefits.GetLongLength(0).ToString();
            var c = 1;
			for (int i = 0; i < socialBenefits.GetLongLength(0); i++)
				for (int j = 0; j < socialBenefits.GetLongLength(1); j++) {
					arr[c] = ShortFloat(socialBenefits[i, j]);
					c++;
				}
			return arr;
		}

		public static string[] ShortFloatArray(float[] biologicalDiversity) {
			var arr = new string[biologicalDiversity.Length];
			for (var i = 0; i < arr.Length; i++)
				arr[i] = ShortFloat(biologicalDiversity[i]);
			return arr;
		}

		/// <summary>
		/// True is written as byte 1 and false as 0. FromBoolArray reads only 1 as true.
		/// </summary>
		public static byte[] ShortBoolArray(bool[] array) {
			byte[] arr = new byte[array.Length];
			for (var i = 0; i < arr.Length; i++)
				arr[i] = ShortBool(array[i]);
			return arr;
		}

		/// <summary>
		/// Each vector becomes "x;y;z", or "x;y" for the Vector2 overload, with every part rounded
		/// by ShortFloat.
		/// </summary>
		public static string[] ShortVectorArray(Vector3[] vertices) {
			var arr = new string[vertices.Length];
			for (var i = 0; i < arr.Length; i++)
				arr[i] = ShortVector(vertices[i]);
			return arr;
		}

		public static string[] ShortVectorArray(Vector2[] vertices) {
			var arr = new string[vertices.Length];
			for (var i = 0; i < arr.Length; i++)
				arr[i] = ShortVector(vertices[i]);
			return arr;
		}

        /// <summary>
        /// Flattens the grid x-major, so cell (x, y) goes to index x*height + y. With width 3 and
        /// height 2, cell (2,1) lands at index 5. Each cell uses the int overload of ToDictArray.
        /// </summary>
        private static SaveData.DictArray[] GenerateExistanceGridSave(MapData.ExistanceGrid[,] existanceGrid) {
			int width = existanceGrid.GetLength(0);
			int height = existanceGrid.GetLength(1);
			var saveArr = new SaveData.DictArray[existanceGrid.Length];
			for (int x = 0, c = 0; x < width; x++)
				for (int y = 0; y < height; y++, c++)
					saveArr[c] = ToDictArray(MapData.SimpleList<int>(existanceGrid[x, y].Dict));
			return saveArr;
        }

        /// <summary>
        /// Fills only intValue, leaving floatValue at 0, and wraps the fields in a DictArray for
        /// one grid cell.
        /// </summary>
        private static SaveData.DictArray ToDictArray(List<(ID, int)> list) {
			var arr = new SaveData.DictArray();
			arr.fields = new SaveData.DictField[list.Count];
            for (int i = 0; i < arr.fields.Length; i++) {
				arr.fields[i] = new SaveData.DictField() {
                    id = list[i].Item1,
                    intValue = list[i].Item2
				};
			}
			return arr;
        }
        /// <summary>
        /// Fills only floatValue, leaving intValue at 0, and returns the bare field array used for
        /// ElementSizes.
        /// </summary>
        private static SaveData.DictField[] ToDictArray(List<(ID, float)> list)
        {
            var arr = new SaveData.DictField[list.Count];
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = new SaveData.DictField()
                {
                    id = list[i].Item1,
                    floatValue = list[i].Item2
                };
            }
            return arr;
        }

        /// <summary>
        /// The height is not stored; Texture2D recovers it from the pixel count divided by the
        /// width.
        /// </summary>
        private static SaveData.Texture GenerateTemperatureMapArray(Texture2D temperatureMap) {
			return new SaveData.Texture {
				width = temperatureMap.width,
				pixels = temperatureMap.GetPixels()
			};
		}

		/// <summary>
		/// The height is pixels.Length / width, so 200 pixels at width 20 give 10 rows. A width of
		/// zero throws DivideByZeroException. Apply uploads the set pixels to the GPU.
		/// </summary>
		internal static Texture2D Texture2D(SaveData.Texture temperatureMap)
		{
			var tex = new Texture2D(temperatureMap.width, temperatureMap.pixels.Length / temperatureMap.width);
			tex.SetPixels(temperatureMap.pixels);
			tex.Apply();
			return tex;
		}
		#endregion
		#region deconversion

		/// <summary>
		/// Inverse of ShortIntArray: a running sum turns [5,2,0,3] back into [5,7,7,10].
		/// </summary>
		internal static int[] FromIntArray(int[] ints)
		{
			var arr = new int[ints.Length];
			if (ints.Length == 0)
				return arr;
			arr[0] = ints[0];
			for (var i = 1; i < ints.Length; i++)
				arr[i] = arr[i - 1] + ints[i];
			return arr;
		}

		internal static Vector3[] FromVectorArray(string[] v) {
			var arr = new Vector3[v.Length];
			for (var i = 0; i < arr.Length; i++)
				arr[i] = FromVector(v[i]);
			return arr;
		}

		/// <summary>
		/// FromVector returns a Vector3, which is implicitly narrowed to a Vector2 here, dropping
		/// z.
		/// </summary>
		internal static Vector2[] FromVectorArray2(string[] v) {
            var arr = new Vector2[v.Length];
            for (var i = 0; i < arr.Length; i++)
                arr[i] = FromVector(v[i]);
            return arr;
        }

		/// <summary>
		/// Throws FormatException on text it cannot parse.
		/// </summary>
		internal static float FromFloat(string t) {
            return float.Parse(t);
        }

		/// <summary>
		/// Parses "x;y" as two integers, so "4;7" gives (4,7).
		/// </summary>
		internal static Vector2Int FromVector2Int(string value) {
			var split = value.Split(";");
            return new Vector2Int(int.Parse(split[0]), int.Parse(split[1]));
        }

		internal static bool[] FromBoolArray(byte[] bytes) {
			var arr = new bool[bytes.Length];
			for (var i = 0; i < arr.Length; i++)
				arr[i] = bytes[i] == 1;
			return arr;
		}
		/// <summary>
		/// Inverse of ShortDictFieldArray. The order in the text is id;float;int, so v[1] is the
		/// float and v[2] is the int. An empty string would fail in int.Parse, but ShortDictArray
		/// never emits empty cells.
		/// </summary>
		internal static SaveData.DictField[] FromDictField(string es)
        {
			var s = es.Split("_");
			var arr = new SaveData.DictField[s.Length];
            for (int i = 0; i < arr.Length; i++)
			{
                var v = s[i].Split(";");
                arr[i] = new SaveData.DictField()
                {
					id = (ID)int.Parse(v[0]),
					intValue = int.Parse(v[2]),
					floatValue = float.Parse(v[1]),
                };
			}
			return arr;
        }
		/// <summary>
		/// len must be the full cell count. Cells not listed keep a default DictArray whose fields
		/// are null rather than an empty array, and an entry index at or above len throws
		/// IndexOutOfRangeException.
		/// </summary>
		internal static SaveData.DictArray[] FromDictArray(int len, CompressedSaveData.DictArray[] eg)
		{
			var arr = new SaveData.DictArray[len];
			for (int i = 0; i < eg.Length; i++)
			{
				arr[eg[i].i].fields = FromDictField(eg[i].f);
			}
            return arr;
        }

        internal static (float, float, float, float) FromParameter(string value) {
			var splt = value.Split(";");
            return (float.Parse(splt[0]), float.Parse(splt[1]), float.Parse(splt[2]), float.Parse(splt[3]));
        }

        internal static float[] FromFloatArray(string[] bio) {
			var arr = new float[bio.Length];
            for (int i = 0; i < bio.Length; i++)
            {
                arr[i] = FromFloat(bio[i]);
            }
			return arr;
        }

		/// <summary>
		/// The row count comes from the first entry and the column count from integer division, so
		/// a row count of 0 throws DivideByZeroException.
		/// </summary>
		internal static float[,] FromFloatArray2(string[] values) {
			int l0 = int.Parse(values[0]);
			int l1 = (values.Length - 1) / l0;
			var arr = new float[l0, l1];

			for (int i = 0, k = 1; i < l0; i++) 
				for (var j = 0; j < l1; j++, k++)
        			arr[i, j] = FromFloat(values[k]);
			return arr;
		}
        /// <summary>
        /// The character 1 is turned back into 0, undoing the floor that ShortColorArray applied.
        /// Red, green and blue are not stored, so every pixel comes back black with alpha =
        /// code/255.
        /// </summary>
        internal static SaveData.Texture FromTexture(CompressedSaveData.Texture tmap)
        {
			var colors = new Color[tmap.p.Length];
            for (int i = 0; i < colors.Length; i++)
			{
				var c = tmap.p[i];
				if (c == 1) c = '\0';
                colors[i] = new Color(0, 0, 0, c / (float)255);
			}
			return new SaveData.Texture() { 
				width = tmap.w, 
				pixels = colors
			};
        }

        /// <summary>
        /// A missing third part gives z = 0, so the same parser also reads the two-part strings
        /// written for Vector2.
        /// </summary>
        internal static Vector3 FromVector(string value) {
			var splt = value.Split(";");
			return new Vector3(FromFloat(splt[0]), FromFloat(splt[1]), splt.Length > 2 ? FromFloat(splt[2]) : 0);
		}
        #endregion
    }
}
