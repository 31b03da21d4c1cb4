// Stand-in for a terrain elevation service's data: a coarse height grid from a data file, interpolated bilinearly.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace MapServices
{
    /// <summary>Heights in metres above sea level on a lon/lat grid, row by row from the south-west corner, x (east) fastest.</summary>
    public class HeightGrid
    {
        private readonly double _left;
        private readonly double _bottom;
        private readonly double _right;
        private readonly double _top;
        private readonly int _columns;
        private readonly int _rows;
        private readonly double[] _heights;

        public HeightGrid(string path)
        {
            using JsonDocument json = JsonDocument.Parse(File.ReadAllText(path));
            JsonElement root = json.RootElement;
            _left = root.GetProperty("left").GetDouble();
            _bottom = root.GetProperty("bottom").GetDouble();
            _right = root.GetProperty("right").GetDouble();
            _top = root.GetProperty("top").GetDouble();
            _columns = root.GetProperty("columns").GetInt32();
            _rows = root.GetProperty("rows").GetInt32();
            _heights = root.GetProperty("heights").EnumerateArray().Select(h => h.GetDouble()).ToArray();
        }

        /// <summary>Whether the grid's area holds the box: the service has no heights outside it.</summary>
        public bool Covers(double left, double bottom, double right, double top) =>
            left >= _left && bottom >= _bottom && right <= _right && top <= _top;

        /// <summary>The height at a point of the grid, bilinear between the four grid values around it.</summary>
        public double At(double lon, double lat)
        {
            double gx = Math.Clamp((lon - _left) / (_right - _left), 0, 1) * (_columns - 1);
            double gy = Math.Clamp((lat - _bottom) / (_top - _bottom), 0, 1) * (_rows - 1);
            int x = Math.Min((int)gx, _columns - 2);
            int y = Math.Min((int)gy, _rows - 2);
            double south = Lerp(_heights[x + _columns * y], _heights[x + 1 + _columns * y], gx - x);
            double north = Lerp(_heights[x + _columns * (y + 1)], _heights[x + 1 + _columns * (y + 1)], gx - x);
            return Lerp(south, north, gy - y);
        }

        /// <summary>width x length heights over a box: heights[x + width * y] at lon = left + (right - left) * x / (width - 1),
        /// lat = bottom + (top - bottom) * y / (length - 1).</summary>
        public float[] Grid(double left, double bottom, double right, double top, int width, int length)
        {
            var heights = new float[width * length];
            for (int y = 0; y < length; y++)
            {
                double lat = Lerp(bottom, top, length == 1 ? 0 : (double)y / (length - 1));
                for (int x = 0; x < width; x++)
                {
                    heights[x + width * y] = (float)At(Lerp(left, right, width == 1 ? 0 : (double)x / (width - 1)), lat);
                }
            }
            return heights;
        }

        private static double Lerp(double a, double b, double t) => a + (b - a) * t;
    }
}
