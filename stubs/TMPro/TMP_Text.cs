// Stand-in for TextMeshPro's TMPro text types (TMP_Text, TextMeshPro, TMP_FontAsset and the option enums),
// the text package of the game's engine; plain: a text keeps what it was given, nothing is laid out or drawn.
// The host program reads world texts by walking TMP_Text components.
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Center, Bottom }

    public enum TextOverflowModes { Overflow, Truncate }

    public enum TextWrappingModes { NoWrap, Normal }

    public sealed class TMP_FontAsset : Object
    {
        private TMP_FontAsset() { }

        /// <summary>Makes one of the game's font assets (host-facing).</summary>
        public static TMP_FontAsset Create(string name) => new TMP_FontAsset { name = name };
    }

    public abstract class TMP_Text : UnityEngine.UI.Graphic
    {
        private Material _fontMaterial;

        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public float characterSpacing { get; set; }
        public float outlineWidth { get; set; }

        /// <summary>This text's own material instance, made on first use.</summary>
        public Material fontMaterial
        {
            get
            {
                return _fontMaterial ??= new Material(Shader.Find("TextMeshPro/Distance Field"))
                {
                    name = (font != null ? font.name + " Material" : "TMP Material") + " (Instance)",
                };
            }
        }
    }

    /// <summary>A text in the world.</summary>
    public sealed class TextMeshPro : TMP_Text
    {
    }
}
