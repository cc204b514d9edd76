// Stand-in for Unity's UnityEngine.Texture and Texture2D (the game's engine); plain, a texture keeps its
// size, sampling settings and pixels. Nothing is uploaded to a graphics card.
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }

    public enum FilterMode { Bilinear = 1 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public class Texture : Object
    {
        public int width { get; private protected set; }
        public int height { get; private protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
    }

    public sealed class Texture2D : Texture
    {
        /// <summary>Row by row from the bottom row up, as the engine orders them.</summary>
        private Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        /// <summary>Coordinates outside the texture repeat or clamp after the wrap mode.</summary>
        private int Index(int x, int y)
        {
            x = wrapMode == TextureWrapMode.Repeat ? ((x % width) + width) % width : Mathf.Clamp(x, 0, width - 1);
            y = wrapMode == TextureWrapMode.Repeat ? ((y % height) + height) % height : Mathf.Clamp(y, 0, height - 1);
            return y * width + x;
        }

        public void SetPixel(int x, int y, Color color) => _pixels[Index(x, y)] = color;

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length < _pixels.Length)
                throw new ArgumentException($"SetPixels32: {colors.Length} colours for {width}x{height} pixels");
            for (int i = 0; i < _pixels.Length; i++) _pixels[i] = colors[i];
        }

        /// <summary>Would upload the pixels to the graphics card; the pixels stay here either way.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        protected internal override Object CloneObject()
        {
            var copy = (Texture2D)base.CloneObject();
            copy._pixels = (Color[])_pixels.Clone();
            return copy;
        }
    }
}
