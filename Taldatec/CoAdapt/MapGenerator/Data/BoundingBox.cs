/*
 * Four map-area edges; Left/Right are read as longitudes, Bottom/Top as latitudes.
 */
using System;

namespace Taldatec.CoAdapt.MapGenerator.Data
{
    [Serializable]
    public struct BoundingBox
    {
        public float Left;
        public float Bottom;
        public float Right;
        public float Top;
    }
}
