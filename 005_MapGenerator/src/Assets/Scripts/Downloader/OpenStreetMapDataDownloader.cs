using Taldatec.CoAdapt.MapGenerator.Data;

namespace Taldatec.CoAdapt.Downloader
{
    /// <summary>
    /// Downloads the OpenStreetMap data (OSM XML, API 0.6 "map" call) of the map's bounding box.
    /// </summary>
    public class OpenStreetMapDataDownloader : DataDownloader
    {
        protected override string GetQuery(MapGeneratorData data)
        {
            return GetBoundingBoxQuery(data.MapBoundingBox);
        }
    }
}
