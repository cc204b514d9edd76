// Stand-in for Unity's immediate-mode GUI (UnityEngine.GUI, GUISkin, GUIStyle, GUIStyleState, GUIContent,
// TextAnchor, FontStyle) of the game's engine; plain, records the labels drawn in a frame's Repaint so the
// host program can print them. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public static class GUI
    {
        /// <summary>One GUI.Label of the current frame's Repaint.</summary>
        public readonly struct DrawnLabel
        {
            public readonly Rect Position;
            public readonly string Text;
            /// <summary>GUI.color times the style's normal text colour.</summary>
            public readonly Color Color;

            public DrawnLabel(Rect position, string text, Color color)
            {
                Position = position;
                Text = text;
                Color = color;
            }

            public override string ToString() => $"{Position} {Text}";
        }

        /// <summary>The labels drawn in this frame's Repaint (host-facing).</summary>
        public static readonly List<DrawnLabel> Labels = new List<DrawnLabel>();

        private static GUISkin _skin;

        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get => _skin ??= new GUISkin(); set => _skin = value; }

        /// <summary>Called by the frame loop before the Repaint event: a new frame's labels begin.</summary>
        internal static void BeginRepaint() => Labels.Clear();

        public static void Label(Rect position, string text, GUIStyle style)
        {
            if (Event.current == null || Event.current.type != EventType.Repaint) return;
            Labels.Add(new DrawnLabel(position, text ?? "", color * style.normal.textColor));
        }

        public static void DrawTexture(Rect position, Texture image) { }
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle label { get; set; } = new GUIStyle { wordWrap = true };
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = Color.white;
    }

    public sealed class GUIContent
    {
        public string text { get; set; }

        public GUIContent(string text) => this.text = text;
    }

    public sealed class GUIStyle
    {
        /// <summary>The size the engine's default font is drawn at when fontSize is 0.</summary>
        private const int DefaultFontSize = 13;

        private static readonly Regex Tag = new Regex("<[^<>]*>");

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }

        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();

        /// <summary>
        /// Estimated height of the content at this width: lines of 1.2 x the font size, a glyph
        /// 0.5 x the font size wide, wrapped at word boundaries when wordWrap is set.
        /// </summary>
        public float CalcHeight(GUIContent content, float width)
        {
            float size = fontSize > 0 ? fontSize : DefaultFontSize;
            string text = content?.text ?? "";
            if (richText) text = Tag.Replace(text, "");
            int perLine = Math.Max(1, (int)(width / (size * 0.5f)));
            int lines = 0;
            foreach (string line in text.Split('\n'))
                lines += wordWrap ? WrappedLines(line, perLine) : 1;
            return lines * size * 1.2f;
        }

        /// <summary>Lines one paragraph takes when wrapped greedily at perLine characters.</summary>
        private static int WrappedLines(string paragraph, int perLine)
        {
            int lines = 1;
            int used = 0;
            foreach (string word in paragraph.Split(' '))
            {
                int need = used == 0 ? word.Length : used + 1 + word.Length;
                if (need <= perLine)
                {
                    used = need;
                    continue;
                }
                if (used > 0) lines++;
                // A word longer than a line breaks inside the word.
                lines += Math.Max(0, (word.Length - 1) / perLine);
                used = word.Length - (word.Length - 1) / perLine * perLine;
            }
            return lines;
        }
    }
}
