/*
 * Building shape plus height, level count (default 1), and roof colour and shape strings.
 */
namespace Taldatec.CoAdapt.MapGenerator.Data
{
    public class OpenStreetMapBuildingData : OpenStreetMapElementData
    {
        public int Height = 0;
        public int Levels = 1;
        public string RoofColor = string.Empty;
        public string RoofShape = string.Empty;
    }
}
