/*
 * Tracks which map is active by keeping its area bounds and map name on one persistent instance,
 * which the saver reads when it builds a save header. The load methods get a header and a load
 * request through the GameLoader in the scene, then copy the header's bounds and name. The
 * generate method hands the coordinates to a MapGenerator and stores them. Awake keeps only the
 * first instance, and Start makes it survive scene changes.
 */
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.MapGenerator;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Taldatec.CoAdapt.Saver
{
    public class MapInitializer : MonoBehaviour
    {
        private MapGenerator.MapGenerator _mapGenerator;

        private string _mapName;

        private AreaCords _currentCords;

        public AreaCords CurrentCords
        {
            get { return _currentCords; }
        }

        public static MapInitializer Instance { get; private set; }

        public string MapName
        {
            get
            {
                return _mapName;
            }
        }

        private void Awake()
        {
            // A later duplicate destroys its own GameObject and returns before setting Instance,
            // so the first instance keeps the role and its stored map state.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
        }

        private void Start()
        {
            DontDestroyOnLoad(gameObject);
        }

        public void FindLoaderAndLoad(string path)
        {
            GameLoader loader = FindObjectOfType<GameLoader>();

            // The header is read from the raw path, while the full load receives the path as
            // transformed by LoadFilePath.
            GameLoader.SaveHeader header = loader.GetSaveHeader(path);

            loader.LoadSaveFile(loader.LoadFilePath(path));

            Debug.Log("loading map from: " + path);

            _currentCords = new AreaCords(header.LatitudeMin, header.LongitudeMin, header.LatitudeMax, header.LongitudeMax);
            _mapName = header.MapName;
        }

        public void FindLoaderAndLoadOverrideScenario(string path)
        {
            GameLoader loader = FindObjectOfType<GameLoader>();

            GameLoader.SaveHeader header = loader.GetSaveHeader(path);

            loader.LoadSaveFileOverrideScenario(loader.LoadFilePath(path));

            Debug.Log("loading map from: " + path);

            _currentCords = new AreaCords(header.LatitudeMin, header.LongitudeMin, header.LatitudeMax, header.LongitudeMax);
            _mapName = header.MapName;
        }

        public void FindLoaderAndLoadOverrideScenario(GameLoader.SaveFile saveFile, string mapName)
        {
            FindObjectOfType<GameLoader>().LoadSaveFileOverrideScenario(saveFile);

            Debug.Log("loading map from host");

            // No header is available for a host-supplied save, so the bounds are fixed at 1,1,1,1,
            // and any save written afterwards records these values.
            _currentCords = new AreaCords(1, 1, 1, 1);
            _mapName = mapName;
        }

        /// <summary>
        /// Finds a generator capable of generating a map from a given start/end latitude and longitude 
        /// </summary>
        /// <param name="cords">Start/End latitude and longitude cords</param>
        public void FindGeneratorAndGenerate(AreaCords cords)
        {
            _mapGenerator = FindFirstObjectByType<MapGenerator.MapGenerator>();
            
            Debug.Log("generate map for cords: " +
                $"{cords.Latitude1} N, {cords.Longitude1} E, {cords.Latitude2} N, {cords.Longitude2} E");
            // Generate takes longitude before latitude, so the arguments are reordered from the
            // struct's latitude-first layout.
            _mapGenerator.Generate(cords.Longitude1, cords.Latitude1, cords.Longitude2, cords.Latitude2);
            _currentCords = cords;
        }
                
        /// <summary>
        /// When saving, Latitude1 and Longitude1 are written as the header's minimum values and
        /// Latitude2 and Longitude2 as its maximum values.
        /// </summary>
        public struct AreaCords
        {
            public float Latitude1;
            public float Longitude1;

            public float Latitude2;
            public float Longitude2;

            public AreaCords(float latitude1, float longitude1, float latitude2, float longitude2)
            {
                Latitude1 = latitude1;
                Longitude1 = longitude1;

                Latitude2 = latitude2;
                Longitude2 = longitude2;
            }
        }
    }
}
