using System;
using System.Net.Http;
using System.Threading.Tasks;
using Taldatec.CoAdapt.MapGenerator.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.Downloader
{
    /// <summary>
    /// Downloads the OpenStreetMap data (OSM XML, API 0.6 "map" call) of the map's bounding box.
    /// The menus search places (Nominatim's "search" call) and show the map's tiles ("{zoom}/{x}/{y}.png") through it.
    /// </summary>
    public class OpenStreetMapDataDownloader : DataDownloader
    {
        /// <summary>
        /// One client shared by all calls.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        private static string _searchUrl = "https://nominatim.openstreetmap.org/search";
        private static string _tilesUrl = "https://tile.openstreetmap.org";

        protected override string GetQuery(MapGeneratorData data)
        {
            return GetBoundingBoxQuery(data.MapBoundingBox);
        }

        /// <summary>The places found for the query, as Nominatim's JSON array ("[]" when none is found).</summary>
        public static async Task<string> GetSearchResponse(string query)
        {
            try
            {
                return await _httpClient.GetStringAsync($"{_searchUrl}?format=json&q={Uri.EscapeDataString(query)}");
            }
            catch (HttpRequestException e)
            {
                Debug.LogWarning($"{nameof(OpenStreetMapDataDownloader)}: {_searchUrl}: {e.Message}");
                // An empty string, unlike "[]", means the request failed. Only
                // HttpRequestException is caught; other exceptions reach the awaiting caller.
                return "";
            }
        }

        /// <summary>
        /// Shows the width x height tiles around the coordinates in the images, row by row from the north-west tile.
        /// </summary>
        public static async void SetMapToTexturesAroundCords(float longitude, float latitude, int zoom, int width, int height, RawImage[] images)
        {
            // Integer halving centres odd sizes: width 3 covers tiles center-1 to center+1, and
            // width 4 covers center-2 to center+1.
            int minX = DataMathf.Long2TileX(longitude, zoom) - width / 2;
            int minY = DataMathf.Lat2TileY(latitude, zoom) - height / 2;

            // Tiles load one at a time in this order, and images needs at least width*height
            // entries.
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    string url = $"{_tilesUrl}/{zoom}/{minX + x}/{minY + y}.png";
                    try
                    {
                        var tile = new Texture2D(2, 2);
                        // LoadImage resizes the 2x2 texture to the size of the PNG.
                        tile.LoadImage(await _httpClient.GetByteArrayAsync(url));
                        images[y * width + x].texture = tile;
                    }
                    catch (HttpRequestException e)
                    {
                        // A failed tile leaves its image's previous texture.
                        Debug.LogWarning($"{nameof(OpenStreetMapDataDownloader)}: {url}: {e.Message}");
                    }
                }
            }
        }
    }
}
