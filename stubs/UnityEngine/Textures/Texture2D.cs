// Stand-in for UnityEngine.Texture2D and TextureFormat (Unity is not available here): a texture holding real
// pixels, stored as Unity stores them (8 bits a channel; RGB24 keeps no alpha), rows from the bottom up. PNG writing is
// handed on to StbImageWriteSharp, image reading to StbImageSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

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

        private Color32[] _pixels;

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

        public TextureFormat format { get; private set; }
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

        /// <summary>Copies the rect of the active render texture (the screen when there is none) to (destX, destY). Nothing
        /// renders here, so a render texture holds no image: the pixels read inside its bounds are blank (clear).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            int sourceWidth = RenderTexture.active != null ? RenderTexture.active.width : Screen.width;
            int sourceHeight = RenderTexture.active != null ? RenderTexture.active.height : Screen.height;
            int x0 = Mathf.RoundToInt(source.x), y0 = Mathf.RoundToInt(source.y);
            for (int y = Mathf.Max(y0, 0); y < Mathf.Min(y0 + Mathf.RoundToInt(source.height), sourceHeight); y++)
            {
                for (int x = Mathf.Max(x0, 0); x < Mathf.Min(x0 + Mathf.RoundToInt(source.width), sourceWidth); x++)
                {
                    SetPixel(destX + x - x0, destY + y - y0, Color.clear);
                }
            }
        }

        /// <summary>RGB for RGB24, RGBA otherwise; PNG rows go from the top down, so rows are flipped.</summary>
        public byte[] EncodeToPNG()
        {
            int n = format == TextureFormat.RGB24 ? 3 : 4;
            var data = new byte[width * height * n];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color32 c = _pixels[(height - 1 - y) * width + x];
                    int i = (y * width + x) * n;
                    data[i] = c.r;
                    data[i + 1] = c.g;
                    data[i + 2] = c.b;
                    if (n == 4)
                    {
                        data[i + 3] = c.a;
                    }
                }
            }
            using var stream = new MemoryStream();
            var components = n == 3 ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha;
            new ImageWriter().WritePng(data, width, height, components, stream);
            return stream.ToArray();
        }

        /// <summary>Replaces size and pixels with a PNG (the texture becomes RGBA32) or a JPG (RGB24); false, and the
        /// texture unchanged, when the bytes are neither or cannot be read.</summary>
        public bool LoadImage(byte[] data)
        {
            bool png = data != null && data.Length > 8 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            bool jpg = data != null && data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8;
            ImageResult image;
            try
            {
                image = png || jpg ? ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha) : null;
            }
            catch (Exception)
            {
                image = null;
            }
            if (image == null)
            {
                return false;
            }
            base.width = image.Width;
            base.height = image.Height;
            format = png ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            _pixels = new Color32[image.Width * image.Height];
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    int i = ((image.Height - 1 - y) * image.Width + x) * 4;
                    _pixels[y * image.Width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], png ? image.Data[i + 3] : (byte)255);
                }
            }
            return true;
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
