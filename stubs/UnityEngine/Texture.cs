// Stand-in for the Unity engine: textures (PNG decoded through StbImageSharp) and fonts.
using System;
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture2D : Object
    {
        static Texture2D white;
        Color[] pixels;
        public int width { get; private set; }
        public int height { get; private set; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;

        public Texture2D(int width, int height) { Resize(width, height); }
        /// <summary>
        /// Format and mip chain are ignored.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null) { white = new Texture2D(4, 4); Array.Fill(white.pixels, Color.white); }
                return white;
            }
        }

        void Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }

        /// <summary>Decodes a PNG and takes its size; false when the bytes are not an image.</summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try { image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            Resize(image.Width, image.Height);
            // Engine rows run bottom to top; the file's run top to bottom.
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = ((height - 1 - y) * width + x) * 4;
                    pixels[y * width + x] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
                }
            return true;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != pixels.Length) throw new ArgumentException("Array size must match the texture size.");
            Array.Copy(colors, pixels, colors.Length);
        }

        /// <summary>
        /// Does nothing, as pixels are only stored here; Unity uploads them to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Font : Object { }
}
