/*
 * Shows a 3x3 block of map tiles that covers the active area, lifts the panel on hover and click,
 * and marks the area on the image. Start picks the highest zoom whose tile bounds hold both area
 * corners, then loads the tiles into the images. SetMapBounds is called again for each zoom tried
 * and stores the lat/long bounds of the block in two shared fields. Three seconds later
 * SetActiveBoundaries reads those bounds and turns the area into a pixel rectangle for the cutter.
 * That later call relies on SetMapImage having set the bounds first.
 */
using DG.Tweening;
using Taldatec.CoAdapt.Downloader;
using Taldatec.CoAdapt.MapGenerator.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
	public class EditorMapPreview : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
	{
		private const int MAP_SIZE = 3;
		private const int RENDER_TEXTURE_SIZE = 1080;

		private float _tweenDuration = .4f;
		[SerializeField] private EditorMapCutter _cutter;
		[SerializeField] private RawImage[] _mapImages;

		// Default position for slide in and slide out
		private float _startYpos;

		// Current open street map bounds parameters
		private Vector2 _currentMapBoundsMax, _currentMapBoundsMin;

		private RectTransform _rt;

		private bool _shown;
        
		/// <summary>
		/// Runs the tile fit before caching the RectTransform; the pointer handlers need _rt, so
		/// they depend on Start having run.
		/// </summary>
		private void Start()
        {
	        var area = MainMenu.ConfigurationCollector.Instance.ActiveAreaCords;
	        SetMapImage(area.Longitude1, area.Latitude1, area.Longitude2, area.Latitude2);
        	
            _rt = (RectTransform)transform;
            _startYpos = _rt.anchoredPosition.y;

            _shown = false;

            // The rectangle is computed 3 seconds after Start, and the active area is read again
            // at that time.
            Invoke(nameof(SetActiveBoundaries), 3);
        }

		private void SetActiveBoundaries()
		{
			var area = MainMenu.ConfigurationCollector.Instance.ActiveAreaCords;
			SetBoundariesOnMap(area.Longitude1, area.Latitude1, area.Longitude2, area.Latitude2);
		}

		public void OnPointerEnter(PointerEventData eventData)
        {
            // Raises the panel by only 1% of its height as a hover hint. The click handler raises
            // it by 95% to show nearly all of it.
            _rt.DOAnchorPosY(_startYpos + .01f * _rt.rect.height, _tweenDuration);
        }
            
        public void OnPointerExit(PointerEventData eventData)
        {
            _rt.DOAnchorPosY(_startYpos, _tweenDuration);
            _shown = false;
        }
            
        public void OnPointerClick(PointerEventData eventData)
        {
            _rt.DOAnchorPosY(_startYpos + .95f * _rt.rect.height, _tweenDuration);
            _shown = true;
        }

		/// <summary>
		/// Centres the view on the midpoint of the two corners and starts at zoom 18. Each pass
		/// that fails the corner check lowers the zoom by one and recomputes the bounds. The last
		/// bounds tested match the zoom passed to the downloader, so later pixel conversion uses
		/// the same block that was drawn.
		/// </summary>
		private void SetMapImage(float long1, float lat1, float long2, float lat2)
		{
			var defaultLong = (long1 + long2) / 2f;
			var defaultLat = (lat1 + lat2) / 2f;
			int zoom = 18;
			
			SetMapBounds(defaultLong, defaultLat, zoom);

			while (!AllPointsOnMap(long1, lat1, long2, lat2))
			{
				zoom--;
				SetMapBounds(defaultLong, defaultLat, zoom);
			}

			OpenStreetMapDataDownloader.SetMapToTexturesAroundCords(defaultLong, defaultLat, zoom, MAP_SIZE, MAP_SIZE, _mapImages);
		}

		/// <summary>
		/// Uses strict comparisons, so a corner lying exactly on a tile edge counts as outside and
		/// forces one more zoom step.
		/// </summary>
		private bool AllPointsOnMap(float long1, float lat1, float long2, float lat2)
		{
			return long1 > _currentMapBoundsMin.x && long1 < _currentMapBoundsMax.x
			                                   && long2 > _currentMapBoundsMin.x && long2 < _currentMapBoundsMax.x
			                                   && lat1 > _currentMapBoundsMin.y && lat1 < _currentMapBoundsMax.y
			                                   && lat2 > _currentMapBoundsMin.y && lat2 < _currentMapBoundsMax.y;
		}
		
        /// <summary>
        /// Takes min/max per axis so the corners can come in any order. The y origin is flipped for
        /// the cutter: with corner1=(270,216) and corner2=(810,864) the call gets x=270,
        /// y=1080-864=216, width 540, height 648.
        /// </summary>
        private void SetBoundariesOnMap(float long1, float lat1, float long2, float lat2)
        {
	        var renderVector = new Vector2(RENDER_TEXTURE_SIZE, RENDER_TEXTURE_SIZE);
	        
            var corner1 = CordsToRelativePos(new Vector2(Mathf.Min(long1, long2), Mathf.Min(lat1, lat2))) * renderVector;
            var corner2 = CordsToRelativePos(new Vector2(Mathf.Max(long1, long2), Mathf.Max(lat1, lat2))) * renderVector;

            _cutter.CutMap((int)corner1.x, RENDER_TEXTURE_SIZE - (int)corner2.y, (int)(corner2.x - corner1.x), (int)(corner2.y - corner1.y));
        }

		/// <summary>
		/// Maps coordinates linearly into 0..1 over the current bounds on each axis. A value
		/// outside the bounds gives a result below 0 or above 1.
		/// </summary>
		private Vector2 CordsToRelativePos(Vector2 cords)
		{
			return (cords - _currentMapBoundsMin) / (_currentMapBoundsMax - _currentMapBoundsMin);
		}

        /// <summary>
        /// The block runs from tile xTile-1 up to the far edge of tile xTile+1, so an edge index of
        /// xTile+2 gives three tiles, matching MAP_SIZE. For xTile=100 that is tiles 99, 100 and
        /// 101. Y works the same way: the yTile+2 edge gives the minimum latitude and the yTile-1
        /// edge the maximum.
        /// </summary>
        private void SetMapBounds(float longitude, float latitude, int zoom)
        {
            int xTile = DataMathf.Long2TileX(longitude, zoom);
            int yTile = DataMathf.Lat2TileY(latitude, zoom);

            // Upper left tile of the map
            Vector2Int maxCords = new Vector2Int(xTile - 1, yTile - 1);
            // Bottom right border of the map
            Vector2Int minCords = new Vector2Int(xTile + 1 + 1, yTile + 1 + 1); // +1 for catching the bottom right border of the last tile and +1 cuz it is an index of a tile

            _currentMapBoundsMin = new Vector2(DataMathf.TileX2Long(maxCords.x,zoom), DataMathf.TileY2Lat(minCords.y,zoom));
            _currentMapBoundsMax = new Vector2(DataMathf.TileX2Long(minCords.x,zoom), DataMathf.TileY2Lat(maxCords.y,zoom));
        }
	}
}
