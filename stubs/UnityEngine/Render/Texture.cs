// Stand-in for Unity's UnityEngine.Texture and Texture2D (the game's engine); plain, a texture keeps its
// size and sampling settings; its pixels are taken and not kept, as nothing reads them back. Nothing is
// uploaded to a graphics card.
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }

    public enum FilterMode { Bilinear = 1 }

    public enum TextureWrapMode { Repeat = 0 }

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
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public void SetPixel(int x, int y, Color color) { }

        /// <summary>Needs a colour for every pixel, as the engine does.</summary>
        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length < width * height)
                throw new ArgumentException($"SetPixels32: {colors.Length} colours for {width}x{height} pixels");
        }

        /// <summary>Would upload the pixels to the graphics card.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }
}
