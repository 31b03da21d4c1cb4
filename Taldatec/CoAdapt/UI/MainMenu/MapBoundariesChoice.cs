/*
 * Lets the player pick a rectangular map area by searching a place name, then dragging pins over a
 * grid of map tiles centered on the first search hit. Search resets the panel, downloads and
 * parses the place list, checks that the first hit falls inside a fixed latitude/longitude box,
 * loads tile textures and computes the tiles' geographic extent. From then on, every frame reads
 * the two diagonal pins, turns their normalized positions into coordinates, checks the area limit
 * and refreshes the text and dimension labels. Zooming recenters on the current selection, reloads
 * tiles and moves the pins back onto the same coordinates. The choose button stores the selection
 * in the shared configuration.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Taldatec.CoAdapt;
using Taldatec.CoAdapt.Settings;
using Taldatec.CoAdapt.Downloader;
using Taldatec.CoAdapt.MapGenerator.Data;
using Taldatec.CoAdapt.Saver;
using Taldatec.Localization_v2;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Taldatec.CoAdapt.UI.MainMenu
{
    public class MapBoundariesChoice : MonoBehaviour
    {
        /// <summary>
        /// Shape of one place-search result for Newtonsoft deserialization: property names match
        /// the JSON keys, and class is escaped with @. Only lat and lon are read, and they arrive
        /// as strings that Search parses itself.
        /// </summary>
        private class Place
        {
            public int place_id { get; set; }
            public string licence { get; set; }
            public string osm_type { get; set; }
            public long osm_id { get; set; }
            public string lat { get; set; }
            public string lon { get; set; }
            public string @class { get; set; }
            public string type { get; set; }
            public int place_rank { get; set; }
            public double importance { get; set; }
            public string addresstype { get; set; }
            public string name { get; set; }
            public string display_name { get; set; }
            public List<float> boundingbox { get; set; }
        }

        /// <summary>
        /// Number of tiles the map spans on each axis around the center tile; SetMapBounds uses
        /// MAP_SIZE / 2 = 2 tiles on each side of it.
        /// </summary>
        private const int MAP_SIZE = 5;
        private const int MIN_ZOOM = 12;
        private const int MAX_ZOOM = 18;
        private const int START_ZOOM = 16;
        /// <summary>
        /// The first search hit must lie within latitude 49..55 and longitude 14..24, or Search
        /// shows the NOT_IN_POLAND message and stops.
        /// </summary>
        private const float MAX_LATITUDE = 55;
        private const float MAX_LONGITUDE = 24;
        private const float MIN_LATITUDE = 49;
        private const float MIN_LONGITUDE = 14;
        /// <summary>
        /// Upper limit on the selected rectangle's area as returned by
        /// DataMathf.CalculateRectangularAreaOnEarth; CheckBoundsArea compares against it every
        /// frame.
        /// </summary>
        private const float MAX_AREA = 1;
        private const string NO_RESULTS = "UI.mainMenu.newGamePanel.mapBoundariesChoice.NoResults";
        private const string NOT_IN_POLAND = "UI.mainMenu.newGamePanel.mapBoundariesChoice.AreaNotInPoland";
        private const string TOO_LARGE = "UI.mainMenu.newGamePanel.mapBoundariesChoice.AreaTooLarge";
        [SerializeField] private TMP_InputField _searchInputField;
        [SerializeField] private Button _searchButton;
        [SerializeField] private Button _chooseButton;
        [SerializeField] private Button _zoomInButton;
        [SerializeField] private Button _zoomOutButton;
        [SerializeField] private RectTransform _mapRectTransform;
        [SerializeField] private TranslationTextElementScript _errorMessage;
        [Header("Pins")]
        [SerializeField] private MapPin _botLeftPin;
        [SerializeField] private MapPin _botRightPin;
        [SerializeField] private MapPin _topRightPin;
        [SerializeField] private MapPin _topLeftPin;
        [SerializeField] private UILineRenderer _lineRenderer;
        [SerializeField] private MapDimensionValue _boundaryHeight;
        [SerializeField] private MapDimensionValue _boundaryWidth;

        [Header("Boundaries Output texts")]
        [SerializeField] private TextMeshProUGUI _latitude1Value;
        [SerializeField] private TextMeshProUGUI _longitude1Value;
        [SerializeField] private TextMeshProUGUI _latitude2Value;
        [SerializeField] private TextMeshProUGUI _longitude2Value;
        
        [SerializeField] private RawImage[] _mapImages;
        
        /// <summary>
        /// False until a search succeeds; Update does nothing while it is false, so the pins are
        /// not read before a map exists.
        /// </summary>
        private bool _anyMapShown=false;
        private int _currentZoom;
        private float _currentLongitude;
        private float _currentLatitude;
        
        /// <summary>
        /// Geographic extent of the whole tile grid (x = longitude, y = latitude); pin positions
        /// are normalized against it.
        /// </summary>
        private Vector2 _currentMapBoundsMin;
        private Vector2 _currentMapBoundsMax;
        /// <summary>
        /// The user's selected rectangle in coordinates, with min as the south-west corner and max
        /// as the north-east corner.
        /// </summary>
        private Vector2 _currentBoundsMin;
        private Vector2 _currentBoundsMax;

        private int CurrentZoom
        {
            get => _currentZoom;
            // Clamps to 12..18 and disables whichever zoom button would go past a limit; for
            // example, ZoomIn at 18 computes 19, which is clamped back to 18, and the zoom-in
            // button turns off.
            set
            {
                _currentZoom = Mathf.Clamp(value, MIN_ZOOM, MAX_ZOOM);
                _zoomOutButton.interactable = _currentZoom != MIN_ZOOM;
                _zoomInButton.interactable = _currentZoom != MAX_ZOOM;
            }
        }

        private void Start()
        {
            // The search button just fires the input field's submit event, so clicking and
            // pressing Enter both run Search.
            _searchButton.onClick.AddListener(() => _searchInputField.onSubmit.Invoke(_searchInputField.text));
            _searchInputField.onValueChanged.AddListener(text => _searchButton.interactable = text.Length>0);

            _searchInputField.onValueChanged.AddListener(text => _errorMessage.gameObject.SetActive(false));
            
            _searchInputField.onSubmit.AddListener(Search);
            _searchButton.interactable = false;
            _chooseButton.onClick.AddListener(SaveCurrentCords);
            
            _zoomInButton.onClick.AddListener(ZoomIn);
            _zoomOutButton.onClick.AddListener(ZoomOut);

            // Captured once so Zoom can return the panned map to where it began.
            _mapRectTransformStartPos = _mapRectTransform.anchoredPosition;

            _latitude1Value.text = "";
            _longitude1Value.text = "";
            _latitude2Value.text = "";
            _longitude2Value.text = "";
            
            ResetMap();
        }

        private void Update()
        {
            if (!_anyMapShown) return;
            SetBounds();
            SetTexts();
        }

        public void ZoomIn()
        {
            CurrentZoom++;
            Zoom();
        }

        public void ZoomOut()
        {
            CurrentZoom--;
            Zoom();
        }

        /// <summary>
        /// Order matters: the new center must be taken from the selection before SetMapBounds
        /// clamps that selection to the new tile extent, and SetPins needs the new extent to place
        /// the pins.
        /// </summary>
        private void Zoom()
        {
            SetCurrentPosition();
            SetMapTextures();
            SetMapBounds();
            SetPins(_currentBoundsMin, _currentBoundsMax);
            _mapRectTransform.anchoredPosition= _mapRectTransformStartPos;
        }

        private void ResetMap()
        {
            _errorMessage.gameObject.SetActive(false);
            _botLeftPin.gameObject.SetActive(false);
            _botRightPin.gameObject.SetActive(false);
            _topLeftPin.gameObject.SetActive(false);
            _topRightPin.gameObject.SetActive(false);
            _lineRenderer.gameObject.SetActive(false);
            _boundaryHeight.gameObject.SetActive(false);
            _boundaryWidth.gameObject.SetActive(false);
            _zoomInButton.interactable = false;
            _zoomOutButton.interactable = false;
            _chooseButton.interactable = false;
            _anyMapShown = false;
            foreach (RawImage map in _mapImages)
                map.texture = Texture2D.whiteTexture;
        }

        /// <summary>
        /// Declared async void so it can be a UnityEvent listener; the panel is reset first so a
        /// failed search leaves no old map or pins behind.
        /// </summary>
        private async void Search(string query)
        {
            ResetMap();
            string response = await OpenStreetMapDataDownloader.GetSearchResponse(query);
            // A response shorter than five characters is treated as no result, which covers an
            // empty JSON array such as "[]".
            if (response.Length < 5)
            {
                _errorMessage.ConfigElementKey = NO_RESULTS;
                _errorMessage.gameObject.SetActive(true);
                return;
            }

            Place[] places = JsonConvert.DeserializeObject<Place[]>(response);

            CurrentZoom = START_ZOOM;

            // Forces "." as the decimal separator, so parsing the strings from the response does
            // not depend on the machine's culture (for example, one that writes 50,5).
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            
            // Only the first, top-listed hit is used.
            float foundLongitude = float.Parse(places[0].lon,nfi);
            float foundLatitude = float.Parse(places[0].lat,nfi);

            if (foundLongitude > MAX_LONGITUDE 
                || foundLongitude < MIN_LONGITUDE
                || foundLatitude < MIN_LATITUDE
                || foundLatitude > MAX_LATITUDE)
            {
                _errorMessage.ConfigElementKey = NOT_IN_POLAND;
                _errorMessage.gameObject.SetActive(true);
                return;
            }

            _currentLongitude = foundLongitude;
            _currentLatitude = foundLatitude;

            // Tiles and map extent are set before MapFound enables the pins and Update begins
            // reading them.
            SetMapTextures();
            SetMapBounds();
            MapFound();
        }

        private void SetMapTextures()
        {
            OpenStreetMapDataDownloader.SetMapToTexturesAroundCords(_currentLongitude, _currentLatitude,
                CurrentZoom,
                MAP_SIZE,
                MAP_SIZE,
                _mapImages);
        }

        private void MapFound()
        {
            _anyMapShown=true;
            _botLeftPin.gameObject.SetActive(true);
            _botRightPin.gameObject.SetActive(true);
            _topLeftPin.gameObject.SetActive(true);
            _topRightPin.gameObject.SetActive(true);
            _lineRenderer.gameObject.SetActive(true);
            _boundaryHeight.gameObject.SetActive(true);
            _boundaryWidth.gameObject.SetActive(true);
            _zoomInButton.interactable = true;
            _zoomOutButton.interactable = true;
        }

        private void SetBounds()
        {
            Vector2 botLeftPosRelative = _botLeftPin.GetPositionNormalizedRelativeToMapCenter();
            Vector2 topRightPosRelative = _topRightPin.GetPositionNormalizedRelativeToMapCenter();

            // Taking the component-wise min and max of the two diagonal pins keeps the rectangle
            // ordered even if the user drags one pin past the other.
            Vector2 minBounds = new Vector2(
                Mathf.Min(botLeftPosRelative.x, topRightPosRelative.x),
                Mathf.Min(botLeftPosRelative.y, topRightPosRelative.y));
            Vector2 maxBounds = new Vector2(
                Mathf.Max(botLeftPosRelative.x, topRightPosRelative.x),
                Mathf.Max(botLeftPosRelative.y, topRightPosRelative.y));

            _currentBoundsMin = RelativePosToCords(minBounds);
            _currentBoundsMax = RelativePosToCords(maxBounds);

            CheckBoundsArea();
            
            // Width is measured along the southern edge from min to max longitude, and height
            // along the western edge from min to max latitude.
            _boundaryWidth.SetLengthAndPosition(
                DataMathf.CalculateDistanceOnEarth(_currentBoundsMin.y, _currentBoundsMin.x, _currentBoundsMin.y,
                    _currentBoundsMax.x));
            _boundaryHeight.SetLengthAndPosition(
                DataMathf.CalculateDistanceOnEarth(_currentBoundsMin.y, _currentBoundsMin.x, _currentBoundsMax.y,
                    _currentBoundsMin.x));
        }

        /// <summary>
        /// Called every frame from SetBounds, so the line color, error message and choose button
        /// follow the pins as they move; an oversized area turns the line red and blocks saving.
        /// </summary>
        private void CheckBoundsArea()
        {
            if (DataMathf.CalculateRectangularAreaOnEarth(
                    _currentBoundsMin.y, _currentBoundsMin.x,
                    _currentBoundsMax.y, _currentBoundsMax.x) > MAX_AREA)
            {
                _lineRenderer.color = Color.red;
                _errorMessage.ConfigElementKey = TOO_LARGE;
                _errorMessage.gameObject.SetActive(true);
                _chooseButton.interactable = false;
            }
            else
            {
                _lineRenderer.color = Color.green;
                _errorMessage.gameObject.SetActive(false);
                _chooseButton.interactable = true;
            }
        }

        private void SetMapBounds()
        {
            // The tile containing the center point; tile y grows southward, which is why the map's
            // minimum latitude comes from mapMaxTile.y.
            int centerX = DataMathf.Long2TileX(_currentLongitude, CurrentZoom);
            int centerY = DataMathf.Lat2TileY(_currentLatitude, CurrentZoom);
            Vector2Int mapMinTile = new Vector2Int(centerX - MAP_SIZE / 2, centerY - MAP_SIZE / 2);
            // The + 1 turns the last tile index into its far edge; with center tile 100, the tiles
            // run 98..102 and the extent runs from the edge of 98 to the edge of 103.
            Vector2Int mapMaxTile = new Vector2Int(centerX + MAP_SIZE / 2 + 1, centerY + MAP_SIZE / 2 + 1);

            _currentMapBoundsMin = new Vector2(
                DataMathf.TileX2Long(mapMinTile.x, CurrentZoom),
                DataMathf.TileY2Lat(mapMaxTile.y, CurrentZoom));
            _currentMapBoundsMax = new Vector2(
                DataMathf.TileX2Long(mapMaxTile.x, CurrentZoom),
                DataMathf.TileY2Lat(mapMinTile.y, CurrentZoom));

            // Shrinks the selection so it never extends beyond the tiles now shown.
            _currentBoundsMin = new Vector2(
                Mathf.Max(_currentBoundsMin.x, _currentMapBoundsMin.x),
                Mathf.Max(_currentBoundsMin.y, _currentMapBoundsMin.y));
            _currentBoundsMax = new Vector2(
                Mathf.Min(_currentBoundsMax.x, _currentMapBoundsMax.x),
                Mathf.Min(_currentBoundsMax.y, _currentMapBoundsMax.y));
        }

        private void SetTexts()
        {
            if (!_anyMapShown)
            {
                _latitude1Value.text = "";
                _longitude1Value.text = "";
                _latitude2Value.text = "";
                _longitude2Value.text = "";
                return;
            }
            SetBounds();
            // Four decimals of a degree; the N/E suffixes assume north latitude and east
            // longitude, which the search range check guarantees for the starting point.
            _latitude1Value.text = $"{_currentBoundsMin.y:F4} N";
            _longitude1Value.text = $"{_currentBoundsMin.x:F4} E";
            _latitude2Value.text = $"{_currentBoundsMax.y:F4} N";
            _longitude2Value.text = $"{_currentBoundsMax.x:F4} E";
        }

        private void SetPins(Vector2 minBound, Vector2 maxBound)
        {
            _topRightPin.SetPositionFromNormalizedRelative(CordsToRelativePos(maxBound));
            _botLeftPin.SetPositionFromNormalizedRelative(CordsToRelativePos(minBound));
            // The other two corners are built from mixed components: top-left takes min longitude
            // and max latitude, and bottom-right takes max longitude and min latitude.
            _topLeftPin.SetPositionFromNormalizedRelative(CordsToRelativePos(new Vector2(minBound.x, maxBound.y)));
            _botRightPin.SetPositionFromNormalizedRelative(CordsToRelativePos(new Vector2(maxBound.x, minBound.y)));
        }

        private void SetCurrentPosition()
        {
            // Center of the current selection; Zoom uses it as the point to load the new tiles
            // around.
            _currentLongitude = (_currentBoundsMin.x + _currentBoundsMax.x) / 2;
            _currentLatitude = (_currentBoundsMin.y + _currentBoundsMax.y) / 2;
        }

        
        Vector2 _mapRectTransformStartPos;
        private void SaveCurrentCords()
        {
            // AreaCords receives the values in latitude, longitude order, south-west corner first,
            // so x and y are swapped relative to the Vector2 fields.
            ConfigurationCollector.Instance.ActiveAreaCords = new MapInitializer.AreaCords(
                _currentBoundsMin.y,
                _currentBoundsMin.x,
                _currentBoundsMax.y,
                _currentBoundsMax.x);
        }

        /// <summary>
        /// Linear interpolation across the map extent; for example, extent (14.0, 50.0)..(14.1,
        /// 50.05) with relPos (0.5, 0.5) gives (14.05, 50.025).
        /// </summary>
        private Vector2 RelativePosToCords(Vector2 relPos)
        {
            return _currentMapBoundsMin + (_currentMapBoundsMax - _currentMapBoundsMin) * relPos;
        }

        /// <summary>
        /// Inverse of RelativePosToCords, dividing each component separately by the extent's width
        /// and height.
        /// </summary>
        private Vector2 CordsToRelativePos(Vector2 cords)
        {
            return (cords - _currentMapBoundsMin) / (_currentMapBoundsMax - _currentMapBoundsMin);
        }
    }
}
