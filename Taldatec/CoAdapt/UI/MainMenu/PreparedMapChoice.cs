/*
 * Lists the prepared maps found by GameLoader, showing one spawned row each, and displays the
 * selected map's name, center coordinates and preview. Start rebuilds the list by destroying old
 * rows, reading save headers and spawning new rows. Selecting a row sets ActivePreparedMap, whose
 * setter updates the panel and writes that map's path and the Prepared source into
 * ConfigurationCollector.
 */
using System.Collections.Generic;
using System.IO;
using Taldatec.CoAdapt.Settings;
using Taldatec.CoAdapt.Saver;
using Taldatec.Localization_v2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI.MainMenu
{
    public class PreparedMapChoice : MonoBehaviour
    {
        public class PreparedMap
        {
            public string Name;
            public int LocalizationID;
            public float Latitude1;
            public float Longitude1;
            public float Latitude2;
            public float Longitude2;
            public string Path;
            public Texture2D PreviewTex;

            public PreparedMap(string name, int localizationID, float latitude1, float longitude1, float latitude2, float longitude2, string path, Texture2D previewTex)
            {
                Name = name;
                LocalizationID = localizationID;
                Latitude1 = latitude1;
                Longitude1 = longitude1;
                Latitude2 = latitude2;
                Longitude2 = longitude2;
                // Keeps only the file name and rebuilds a relative path under config/PreparedMaps;
                // for example, a full path ending in city.save becomes
                // config/PreparedMaps/city.save, with the platform's separator.
                Path = System.IO.Path.Combine("config","PreparedMaps",System.IO.Path.GetFileName(path));
                PreviewTex = previewTex;
            }
        }

        [SerializeField] private TextMeshProUGUI _mapTitle;
        [SerializeField] private TextMeshProUGUI _mapDescription;
        [SerializeField] private RawImage _previewImage;
        [SerializeField] private Button _chooseMapButton;
        [SerializeField] private GameLoader _gameLoader;
        [SerializeField] private RectTransform _mapsContainer;
        [SerializeField] private PreparedMapRow _mapRowPrefab;

        private List<PreparedMap> _maps;
        
        private PreparedMap _activePreparedMap;

        public PreparedMap ActivePreparedMap
        {
            get => _activePreparedMap;
            set
            {
                _activePreparedMap = value;
                // Null clears the panel and disables the choose button, and leaves the
                // configuration unchanged.
                if (value == null)
                {
                    _chooseMapButton.interactable = false;
                    _mapTitle.text = "";
                    _mapDescription.text = "";
                    _previewImage.texture = Texture2D.grayTexture;
                }
                else
                {
                    _chooseMapButton.interactable = true;
                    _mapTitle.text = value.Name;
                    _mapDescription.text = ConstructCoordinatesText(value);
                    _previewImage.texture = value.PreviewTex;
                    
                    ConfigurationCollector.Instance.ActiveMapSourcePath = value.Path;
                    ConfigurationCollector.Instance.ActiveMapSource = ConfigurationCollector.MapSource.Prepared;
                }
            }
        }
        void Start()
        {
            _mapTitle.text = "";
            _mapDescription.text = "";
            _chooseMapButton.interactable = false;
            
            ForceReset();
        }
        
        void ForceReset()
        {
            DestroyAllElements();
            SetMaps();
            SpawnElements();
        }

        private void SetMaps()
        {
            _maps = LoadPreparedMaps();
        }

        private void DestroyAllElements()
        {
            // Unity's Destroy takes effect at the end of the frame, so the children can be
            // iterated while they are being destroyed.
            foreach (Transform map in _mapsContainer)
            {
                Destroy(map.gameObject);
            }
        }

        private void SpawnElements()
        {
            foreach (PreparedMap map in _maps)
            {
                // Each foreach iteration has its own map variable, so each row's lambda selects
                // the map it was created for.
                Instantiate(_mapRowPrefab, _mapsContainer).Setup(map, () => ActivePreparedMap = map);
            }
        }
        
        private List<PreparedMap> LoadPreparedMaps()
        {
            List<PreparedMap> maps = new List<PreparedMap>();
            
            GameLoader.SaveHeader[] saveElements = _gameLoader.GetPreparedSaveFiles();
            for (int i = 0; i < saveElements.Length; i++)
            {
                var save = saveElements[i];
                // The header's index becomes LocalizationID, which PreparedMapRow uses to build
                // the name's translation key, so the order of the headers ties each map to its
                // text.
                maps.Add(new PreparedMap(
                    save.MapName, i, save.LatitudeMin, save.LongitudeMin, save.LatitudeMax, save.LongitudeMax, save.File.FullName, save.PreviewTex));
            }
            
            return maps;
        }
        
        private string ConstructCoordinatesText(PreparedMap map)
        {
            string s = "";
            // Midpoint of the two stored corners; for example, latitudes 50.0 and 50.1 give
            // "50.050000 N".
            float latitude = (map.Latitude1 + map.Latitude2) / 2;
            float longitude = (map.Longitude1 + map.Longitude2) / 2;
            s += $"{latitude:F6} N\n";
            s += $"{longitude:F6} E\n";
            return s;
        }
    }
}
