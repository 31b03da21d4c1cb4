/*
 * Geometry and geographic helpers: a 2D line intersection used by height sampling, haversine
 * distance and rectangle area on Earth in kilometres, and conversions between longitude/latitude
 * and Web Mercator tile indices at zoom z, where each axis has 2^z tiles. The distance and area
 * functions take degrees. The tile functions come in inverse pairs that return a tile's north-west
 * corner.
 */
using UnityEngine;

namespace Taldatec.CoAdapt.MapGenerator.Data
{
    public static class DataMathf
    {
        /// <summary>
        /// Writes each line as a*x + b*y = c and solves by Cramer's rule; parallel or identical
        /// lines give a zero determinant and return (-1,-1). E.g. (0,0)-(2,2) with (0,2)-(2,0):
        /// a1=2, b1=-2, c1=0, a2=-2, b2=-2, c2=-4, det=-8, result (1,1).
        /// </summary>
        public static Vector2 IntersectionPointOfTwoLines(Vector2 line1PointA, Vector2 line1PointB, Vector2 line2PointA, Vector2 line2PointB)
        {
            var a1 = line1PointB.y - line1PointA.y;
            var b1 = line1PointA.x - line1PointB.x;
            var c1 = (a1 * line1PointA.x) + (b1 * line1PointA.y);

            var a2 = line2PointB.y - line2PointA.y;
            var b2 = line2PointA.x - line2PointB.x;
            var c2 = (a2 * line2PointA.x) + (b2 * line2PointA.y);

            var determinant = (a1 * b2) - (a2 * b1);

            if (determinant == 0f)
            {
                return -Vector2.one;
            }

            return new Vector2((b2 * c1 - b1 * c2) / determinant, (a1 * c2 - a2 * c1) / determinant);
        }

        /// <summary>
        /// Haversine great-circle distance with Earth radius 6371, so the result is in kilometres;
        /// degree inputs are converted to radians and the trigonometry runs in double. E.g. (0,0)
        /// to (0,1) gives about 111.2 km.
        /// </summary>
        public static float CalculateDistanceOnEarth(float latitude1, float longitude1, float latitude2, float longitude2)
        {
            longitude1 *= Mathf.Deg2Rad;
            longitude2 *= Mathf.Deg2Rad;
            latitude1 *= Mathf.Deg2Rad;
            latitude2 *= Mathf.Deg2Rad;

            var deltaLongitude = longitude2 - longitude1;
            var temp = System.Math.Pow(System.Math.Sin((latitude2 - latitude1) / 2d), 2) + System.Math.Cos(latitude1) * System.Math.Cos(latitude2) * System.Math.Pow(System.Math.Sin(deltaLongitude / 2d), 2);
            return (float)(2d * System.Math.Asin(System.Math.Sqrt(temp)) * 6371d);
        }

        /// <summary>
        /// Multiplies the east-west span along latitude1 by the north-south span along longitude1,
        /// treating the area as a flat rectangle in square kilometres.
        /// </summary>
        public static float CalculateRectangularAreaOnEarth(float latitude1, float longitude1, float latitude2, float longitude2)
        {
            var width = CalculateDistanceOnEarth(latitude1, longitude1, latitude1, longitude2);
            var length = CalculateDistanceOnEarth(latitude1, longitude1, latitude2, longitude1);
            return width * length;
        }

        /// <summary>
        /// E.g. lon 0 at z=1 gives (180/360)*2 = 1; lon 180 gives 2^z, one past the last tile.
        /// </summary>
        public static int Long2TileX(double lon, int z) 
        {
            return (int)System.Math.Floor((lon + 180d) / 360d * (1 << z));
        }
  
        /// <summary>
        /// Row index counted down from the northern edge, so higher latitudes give smaller y.
        /// </summary>
        public static int Lat2TileY(double lat, int z)
        { 
            var latRad = lat / 180d * System.Math.PI;
            return (int)System.Math.Floor((1d - System.Math.Log(System.Math.Tan(latRad) + 1d / System.Math.Cos(latRad)) / System.Math.PI) / 2d * (1 << z));
        }

        /// <summary>
        /// Inverse of Long2TileX, giving the west edge of tile x; TileX2Long(1,1) = 1/2*360-180 =
        /// 0.
        /// </summary>
        public static float TileX2Long(int x, int z) 
        {
            return (float) x / (1 << z) * 360 - 180;
        }
  
        /// <summary>
        /// Inverse of Lat2TileY via atan(sinh); returns the northern edge of row y, about 85.05
        /// degrees for y=0.
        /// </summary>
        public static float TileY2Lat(int y, int z) 
        {
            var latRad = (float)(System.Math.PI - 2d * System.Math.PI * y / (1 << z));   
            return (float)(180d / System.Math.PI * System.Math.Atan(0.5d * (System.Math.Exp(latRad) - System.Math.Exp(-latRad))));
        }
    }
}
