// Stand-in for OpenStreetMap's map tiles: every tile is the same blank PNG.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace MapServices
{
    public static class Tile
    {
        private const int SIZE = 256;

        /// <summary>A blank 256 x 256 tile (RGB, light grey), made once.</summary>
        public static readonly byte[] Blank = Png(SIZE, SIZE, 0xEE);

        /// <summary>Whether the path is a tile's, /tiles/{zoom}/{x}/{y}.png.</summary>
        public static bool IsTilePath(string path)
        {
            string[] parts = path.Split('/');
            // Zoom, x and y only need to parse as integers, so a negative zoom or an x or y beyond
            // 2^zoom − 1 still gets the blank tile, though the OpenStreetMap tile scheme has no
            // such tile.
            return parts.Length == 5 && parts[1] == "tiles" && parts[4].EndsWith(".png", StringComparison.Ordinal)
                && int.TryParse(parts[2], out _) && int.TryParse(parts[3], out _) && int.TryParse(parts[4][..^4], out _);
        }

        private static byte[] Png(int width, int height, byte grey)
        {
            var header = new MemoryStream();
            WriteInt(header, width);
            WriteInt(header, height);
            header.Write(new byte[] { 8, 2, 0, 0, 0 });
            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + width * 3];
                Array.Fill(row, grey, 1, width * 3);
                for (int y = 0; y < height; y++)
                {
                    zlib.Write(row);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            Chunk(png, "IHDR", header.ToArray());
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] typed = Encoding.ASCII.GetBytes(type);
            WriteInt(png, data.Length);
            png.Write(typed);
            png.Write(data);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typed.Concat(data))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            WriteInt(png, (int)~crc);
        }

        private static void WriteInt(Stream stream, int value)
        {
            stream.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        }
    }
}
