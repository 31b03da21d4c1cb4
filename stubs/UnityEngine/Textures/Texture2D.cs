// Stand-in for UnityEngine.Texture2D and TextureFormat (Unity is not available here): a texture holding real
// pixels, stored as Unity stores them (8 bits a channel; RGB24 keeps no alpha), rows from the bottom up.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4
    }

    public class Texture2D : Texture
    {
        private static Texture2D _white;
        private static Texture2D _gray;

        private readonly Color32[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            base.width = width;
            base.height = height;
            format = textureFormat;
            _pixels = new Color32[width * height];
        }

        public static Texture2D whiteTexture => _white ??= Filled(Color.white);
        public static Texture2D grayTexture => _gray ??= Filled(Color.gray);

        public TextureFormat format { get; }
        public override int width { get => base.width; set => throw new InvalidOperationException("Texture2D size is fixed"); }
        public override int height { get => base.height; set => throw new InvalidOperationException("Texture2D size is fixed"); }

        /// <summary>Clamped at the edges, as the default wrap mode does.</summary>
        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return Load(_pixels[y * width + x]);
        }

        public Color[] GetPixels()
        {
            var colors = new Color[_pixels.Length];
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = Load(_pixels[i]);
            }
            return colors;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                _pixels[y * width + x] = Store(color);
            }
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != _pixels.Length)
            {
                throw new ArgumentException("SetPixels: array size " + colors.Length + " does not match " + width + "x" + height);
            }
            for (int i = 0; i < colors.Length; i++)
            {
                _pixels[i] = Store(colors[i]);
            }
        }

        /// <summary>Uploads to the graphics card in Unity; there is none here, the pixels are already kept.</summary>
        public void Apply()
        {
        }

        internal override Object CloneObject()
        {
            var copy = new Texture2D(width, height, format, false) { name = name + "(Clone)" };
            Array.Copy(_pixels, copy._pixels, _pixels.Length);
            return copy;
        }

        private static Texture2D Filled(Color color)
        {
            var texture = new Texture2D(4, 4);
            texture.SetPixels(Array.ConvertAll(new Color[16], c => color));
            return texture;
        }

        private Color32 Store(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), format == TextureFormat.RGB24 ? (byte)255 : ToByte(c.a));
        }

        private static Color Load(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

        private static byte ToByte(float v) => (byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255f);

        private struct Color32
        {
            public byte r, g, b, a;

            public Color32(byte r, byte g, byte b, byte a)
            {
                this.r = r;
                this.g = g;
                this.b = b;
                this.a = a;
            }
        }
    }
}
