/*
 * Road shape with type, surface (default asphalt), lanes, width, and whether its contours form a
 * path or an area, defaulting to Path.
 */
namespace Taldatec.CoAdapt.MapGenerator.Data
{
    public class OpenStreetMapHighwayData : OpenStreetMapElementData
    {
        public enum ContourDataTypeEnum
        {
            Path,
            Area
        }
        public string Type = string.Empty;
        public string Surface = "asphalt";
        public int Lanes = 1;
        public float Width = 1f;
        public ContourDataTypeEnum ContourDataType;
    }
}
