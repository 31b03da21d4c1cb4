/*
 * Plain serializable containers for one saved game: a header, terrain surfaces, map elements split
 * into five arrays, map grid data, simulation metrics, camera and story mode state, and money.
 * SaveConverter fills them from live objects, and the nested classes and structs hold only data
 * with no behaviour beyond the Mesh constructor.
 */
using UnityEngine;
using Taldatec.CoAdapt.Data;
namespace Taldatec.CoAdapt.Saver {
	[System.Serializable]
	public class SaveData {
		public long GameID;
		public Header saveHeader;
		public Surface[] Surfaces;
		public PointElement[] points;
		public LineElement[] lines;
		public GridElement[] grids;
		public AreaElement[] areas;
		public BuildingElement[] buildings;
		public MapData mapData;
		public SimulationData simulationData;
        public CameraData cameraData;
		public StoryModeData storyModeData;
		public int currentMoney;


		[System.Serializable]
		public class Header {
			public string MapName;
			public int ScenarioId;
			public float LatitudeMin;
			public float LongitudeMin;
			public float LatitudeMax;
			public float LongitudeMax;
			public string LastPlayed;
		}
		/// <summary>
		/// Base for the area, line and point saves. GridElement derives from PointElement, so it
		/// also carries Position and Rotation. BuildingElement does not derive from this class and
		/// has no Id.
		/// </summary>
		[System.Serializable]
		public class MapElement {
			public ID Id;
			public float ConstructionFinishTime;
		}
		[System.Serializable]
		public class AreaElement : MapElement {
			public Mesh mesh;
			public float Size;

		}
		[System.Serializable]
		public class LineElement : MapElement {
			public Vector2[] Points;
			public Mesh topMesh;
			public Mesh bottomMesh;
		}
		[System.Serializable]
		public class PointElement : MapElement {
			public Vector3 Position;
			public float Rotation;

		}
		/// <summary>
		/// CollisionGrid holds the element's hole map and Dimension its bounds, as filled by
		/// SaveConverter.
		/// </summary>
		[System.Serializable]
		public class GridElement : PointElement {
			public bool[] CollisionGrid;
			public Vector2 Dimension;
		}

		/// <summary>
		/// Each Addon is null when the building lacks that upgrade.
		/// </summary>
		[System.Serializable]
		public class BuildingElement {
			public Addon pvAddon;
			public Addon roofAddon;
			public Addon wallAddon;
			public Mesh mesh;
			public float WallSize;
			public float Height;
			public float RoofSize;
			public float volume;
			[System.Serializable]
			public class Addon {
				public ID id;
				public float ConstructionFinishTime;
			}
		}
		/// <summary>
		/// Stores only vertices and triangles. Normals are rebuilt by SaveConverter.Mesh when the
		/// mesh is loaded.
		/// </summary>
		[System.Serializable]
		public struct Mesh {
			public Vector3[] Vertices;
			public int[] Triangles;
			public Mesh(UnityEngine.Mesh mesh) {
				Vertices = mesh.vertices;
				Triangles = mesh.triangles;
			}
		}
		[System.Serializable]
		public struct CameraData {
			public Vector3 position;
			public Vector3 rotation;
			public float zoom;
		}

		/// <summary>
		/// One per existence-grid cell, in x-major order. After FromDictArray, cells that were not
		/// stored have null fields.
		/// </summary>
		[System.Serializable]
		public struct DictArray {
			public DictField[] fields;
		}
		/// <summary>
		/// The converters fill only one value per field: floatValue for element sizes and intValue
		/// for grid cells, with the other left at 0.
		/// </summary>
		[System.Serializable]
		public struct DictField {
			public ID id;
			public float floatValue;
			public int intValue;
		}

		/// <summary>
		/// ExistanceGrid has one entry per cell of the rounded Dimensions, width times height.
		/// </summary>
		[System.Serializable]
		public struct MapData {
			public Vector2Int Dimensions;
			public DictField[] ElementSizes;
			public DictArray[] ExistanceGrid;
			public float CellSize;
		}

		/// <summary>
		/// Each metric is kept as a current value, a starting value and a minimum and maximum.
		/// SocialBenefits is two-dimensional and is encoded with its row count first.
		/// </summary>
		[System.Serializable]
		public struct SimulationData {

			public float AverageTemperature;
			public float OxygenProduction;
			public float CarbondDioxideAbsorbtion;
			public float EnergyConsumption;
			public float EnergyConsumptionModifier;
			public float WaterInterception;
			public float[] BiologicalDiversity;
			public float BiologicalDiversityAverage;
			public float[,] SocialBenefits;
			public float SocialBenefitsAverage;
			public float MaintanceCosts;
			public float MaintanceCostModifier;
		
			public float StartingAverageTemperature;
			public float StartingOxygenProduction;
			public float StartingCarbondDioxideAbsorbtion;
			public float StartingEnergyConsumption;
			public float StartingWaterInterception;
			public float StartingBiologicalDiversityAverage;
			public float StartingSocialBenefitsAverage;
			public float StartingMaintanceCosts;
			
		
			public float AvgTemperatureMin;
			public float AvgTemperatureMax;
			public float OxygenMin;
			public float OxygenMax;
			public float CO2Min;
			public float CO2Max;
			public float EnergyConsumptionMin;
			public float EnergyConsumptionMax;
			public float WaterInterceptionMin;
			public float WaterInterceptionMax;
			public float BiologicalDiversityMin;
			public float BiologicalDiversityMax;
			public float SocialBenefitsMin;
			public float SocialBenefitsMax;
			public float MaintanceCostsMin;
			public float MaintanceCostMax;
		

			public Texture temperatureMap;
			public Texture startingTemperatureMap;
		}
		[System.Serializable] 
        public struct StoryModeData { 
			/// <summary>
			/// Set to -1 when the game is not in story mode.
			/// </summary>
			public int ScenarioId;
			public int CurrentTime;
			public int CurrentTick;
			public float CurrentTickTime;
			public float CurrentEffectMultiplier;
		}

		[System.Serializable]
		public struct Surface {
			public Mesh mesh;
			public Vector3 position;
		}
		[System.Serializable]
		public struct Texture {
			public int width;
			public Color[] pixels;
		}
	}
	

}
