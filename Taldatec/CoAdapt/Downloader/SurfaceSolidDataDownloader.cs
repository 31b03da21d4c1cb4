using Taldatec.CoAdapt.MapGenerator.Data;

namespace Taldatec.CoAdapt.Downloader
{
    /// <summary>
    /// Downloads the terrain heights of the map's bounding box, one for each point of the height map.
    /// </summary>
    public class SurfaceSolidDataDownloader : DataDownloader
    {
        protected override string GetQuery(MapGeneratorData data)
        {
            // The extra parameters follow the bbox query, which already starts the query string
            // with '?'.
            return $"{GetBoundingBoxQuery(data.MapBoundingBox)}&width={data.HeightMapWidth}&length={data.HeightMapLength}";
        }
    }
}
