/*
 * Lists the user's saved maps and lets one be selected or deleted. LoadMaps turns the GameLoader's
 * save headers into SavedMap objects, SpawnElements makes a UserMapRow for each, and ForceReset
 * rebuilds the list and clears the selection on Start and after each deletion. Selecting goes
 * through the ActiveSavedMap setter, which updates the detail panel and writes the map path,
 * source and game mode into ConfigurationCollector. Deleting asks for confirmation first, holding
 * the pending map in _mapToDelete until the dialog is answered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Taldatec.CoAdapt.Saver;
using Taldatec.CoAdapt.StoryMode;
using Taldatec.Localization_v2;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = System.Object;

namespace Taldatec.CoAdapt.UI.MainMenu
{
    public class UserMapChoice : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// In-memory description of one save file, built from its header. The two
        /// latitude/longitude pairs are filled from the header's minimum and maximum coordinates.
        /// </summary>
        public class SavedMap
        {
            public string          Name;
            public DateTime        LastPlayed;
            public Scenario.ID     ScenarioID;
            public float           Latitude1;
            public float           Longitude1;
            public float           Latitude2;
            public float           Longitude2;
            public string          Path;
            public Texture2D       PreviewTex;

            public SavedMap(string     name, string lastPlayed, Scenario.ID scenarioID, float latitude1, float longitude1,
                            float      latitude2, float longitude2, string path,
                            Texture2D previewTex)
            {
                this.Name       = name;
                // The header's timestamp must match hour.minute.day.month.year separated by dots,
                // read with the invariant culture. Any other form makes ParseExact throw a
                // FormatException, which propagates out of LoadMaps and stops the list from being
                // built.
                this.LastPlayed = DateTime.ParseExact(lastPlayed, "HH.mm.dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                this.ScenarioID = scenarioID;
                this.Latitude1  = latitude1;
                this.Longitude1 = longitude1;
                this.Latitude2  = latitude2;
                this.Longitude2 = longitude2;
                this.Path       = path;
                this.PreviewTex = previewTex;
            }
        }

        [SerializeField]
        private TextMeshProUGUI _saveName;

        [SerializeField]
        private TextMeshProUGUI _saveDescription;

        [SerializeField]
        private RawImage _previewImage;

        [SerializeField]
        private Button _chooseButton;

        [SerializeField]
        private RectTransform _mapsContainer;

        [SerializeField]
        private GameLoader _gameLoader;

        [SerializeField]
        private UserMapRow _mapRowPrefab;

        [SerializeField]
        private TranslationTextElementScript _noUserMapsText;

        [Header("Are U Sure")]
        [SerializeField]
        private GameObject _areUSureGO;

        [SerializeField]
        private Button _deleteAreUSureButton;

        [SerializeField]
        private Button _closeAreUSureButton;

        private SavedMap _activeSavedMap;

        private List<SavedMap> _maps;

        /// <summary>
        /// Map awaiting confirmation in the delete dialog; it is set back to null when the dialog
        /// is closed through either of its buttons.
        /// </summary>
        private SavedMap _mapToDelete;

        #endregion

        #region Properties

        /// <summary>
        /// Setting this mirrors the selection everywhere. Null clears the labels, disables the
        /// choose button, shows a white preview and resets the collector's map source and path. A
        /// map fills the panel, enables the button and stores its path with source Save.
        /// </summary>
        public SavedMap ActiveSavedMap
        {
            get => _activeSavedMap;
            set
            {
                _activeSavedMap = value;
                if (value == null)
                {
                    _saveName.text         = "";
                    _chooseButton.interactable = false;
                    _saveDescription.text  = "";

                    ConfigurationCollector.Instance.ActiveMapSourcePath = "";
                    ConfigurationCollector.Instance.ActiveMapSource     = ConfigurationCollector.MapSource.None;

                    _previewImage.texture = Texture2D.whiteTexture;
                }
                else
                {
                    _saveName.text         = value.Name;
                    _chooseButton.interactable = true;
                    _previewImage.texture  = value.PreviewTex;

                    _saveDescription.text  = ConstructCoordinatesText(value);

                    ConfigurationCollector.Instance.ActiveMapSourcePath = value.Path;
                    ConfigurationCollector.Instance.ActiveMapSource     = ConfigurationCollector.MapSource.Save;
                    // Scenario.ID.none marks a sandbox save, and any other ID selects story mode;
                    // the null branch leaves ActiveGameMode untouched.
                    ConfigurationCollector.Instance.ActiveGameMode      = value.ScenarioID == Scenario.ID.none ? ConfigurationCollector.GameMode.Sandbox : ConfigurationCollector.GameMode.StoryMode;
                }
            }
        }

        #endregion

        #region Unity

        private void Awake()
        {
            _saveName.text         = "";
            _saveDescription.text  = "";
            _chooseButton.interactable = false;
            _areUSureGO.SetActive(false);
            _closeAreUSureButton.onClick.AddListener(() => 
            { _areUSureGO.SetActive(false); });
            _closeAreUSureButton.onClick.AddListener(() => { _mapToDelete = null; });
            
            // Listeners run in the order they were added, so the file is deleted while
            // _mapToDelete still holds the pending map. Only afterwards is the dialog hidden and
            // the reference cleared.
            _deleteAreUSureButton.onClick.AddListener(() =>
            { DeleteCurrentSave(_mapToDelete.Path); });
            _deleteAreUSureButton.onClick.AddListener(() => 
            { _areUSureGO.SetActive(false); });
            _deleteAreUSureButton.onClick.AddListener(() => { _mapToDelete = null; });
        }

        private void Start()
        {
            ForceReset();
        }

        #endregion

        #region Custom Methods

        /// <summary>
        /// Removes the file at the given path, then rebuilds the list so the deleted save
        /// disappears and the selection is cleared.
        /// </summary>
        public void DeleteCurrentSave(string path)
        {
            File.Delete(path);
            ForceReset();
        }

        private void ShowAreUSure(SavedMap map)
        {
            _areUSureGO.SetActive(true);
            _mapToDelete = map;
        }


        private void SpawnElements()
        {
            foreach (var map in _maps)
            {
                var row = Instantiate(_mapRowPrefab, _mapsContainer);
                // Each row captures its own map: clicking the row selects it, and clicking its
                // delete button opens the confirmation dialog for it.
                row.Setup(map, () => { ActiveSavedMap = map; }, () => { ShowAreUSure(map); });
            }

            _noUserMapsText.gameObject.SetActive(_maps.Count < 1);
        }

        /// <summary>
        /// Order matters: old rows are destroyed, the saves are reread and new rows are spawned,
        /// then the selection is cleared so no stale map stays chosen.
        /// </summary>
        private void ForceReset()
        {
            DestroyAllElements();
            SetMaps();
            SpawnElements();
            ActiveSavedMap = null;
        }

        private void SetMaps()
        {
            _maps = LoadMaps();
        }

        private void DestroyAllElements()
        {
            foreach (Transform child in _mapsContainer)
                Destroy(child.gameObject);
        }

        private List<SavedMap> LoadMaps()
        {
            var list = new List<SavedMap>();

            foreach (var hdr in _gameLoader.GetMapSaveFiles())
            {
                list.Add(new SavedMap(hdr.MapName,
                    hdr.LastPlayed,
                    (Scenario.ID)hdr.ScenarioId,
                    hdr.LatitudeMin,
                    hdr.LongitudeMin,
                    hdr.LatitudeMax,
                    hdr.LongitudeMax,
                    hdr.File.FullName,
                    hdr.PreviewTex));
            }

            return list;
        }
        
        /// <summary>
        /// Shows the centre of the map's bounds, taking each coordinate as the mean of its two
        /// bounds. Latitudes 10 and 20, for example, give 15.000000, printed with six decimals and
        /// an N or E suffix on its own line.
        /// </summary>
        private string ConstructCoordinatesText(SavedMap map)
        {
            var      coordinatesText = "";
            var      latitude        = (map.Latitude1 + map.Latitude2) / 2;
            var      longitude       = (map.Longitude1 + map.Longitude2) / 2;
            coordinatesText += $"{latitude:F6} N\n";
            coordinatesText += $"{longitude:F6} E\n";
            return coordinatesText;
        }

        #endregion
    }
}
