/*
 * Paints the nine reel symbol faces into one tall texture on first use and caches it. BuildStrip
 * creates a 128 by 1152 Canvas. For each index 0 to 8 it draws a background and a symbol into a
 * separate 128-pixel tile, then blits that tile into the strip at row i * 128. Canvas is a plain
 * Color32 array whose fill primitives all write through a clipping Set, while StarPoints and Grow
 * build vertex lists for FillPolygon. The finished pixels are copied into a mipmapped, repeating
 * Unity texture.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeakCasino.Games.Slots
{
    /// <summary>
    /// Every symbol face of the reels, drawn pixel by pixel.
    /// </summary>
    public static class SlotTextures
    {
        /// <summary>
        /// Edge length in pixels of one tile. The drawing coordinates below are literal values for
        /// a 128-pixel tile centred on 64.
        /// </summary>
        public const int Tile = 128;
        static Texture2D _strip;

        public static Texture2D ReelStrip
        {
            get
            {
                // Built on first access and then cached; Unity's equality check treats a destroyed
                // texture as null, so a destroyed strip is rebuilt.
                if (_strip == null) _strip = BuildStrip();
                return _strip;
            }
        }

        static Texture2D BuildStrip()
        {
            Canvas strip = new Canvas(Tile, Tile * 9);
            for (int i = 0; i < 9; i++)
            {
                // Tile i shows the symbol whose enum value is i; a value with no case in
                // DrawSymbol gets only its background.
                var symbol = (SlotSymbol)(byte)i;
                Canvas tile = new Canvas(Tile, Tile);
                DrawBackground(tile, symbol);
                DrawSymbol(tile, symbol);
                // Canvas rows count upward like Unity texture rows, so tile 0 ends up at the
                // bottom of the strip and tile 8 at the top.
                strip.Blit(tile, 0, i * Tile);
            }

            // Mipmaps requested here are generated by Apply(true, false), which also keeps the
            // pixels readable. Repeat wrapping makes coordinates beyond 0..1 wrap to the other end
            // of the strip.
            Texture2D tex = new Texture2D(strip.Width, strip.Height, TextureFormat.RGBA32, true)
            {
                name = "PeakCasinoSlots_ReelStrip",
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Repeat,
                anisoLevel = 4
            };
            tex.SetPixels32(strip.Pixels);
            tex.Apply(true, false);
            return tex;
        }

        // ----------------------------------------------------------------------------------------- pixel canvas
        public sealed class Canvas
        {
            public readonly int Width;
            public readonly int Height;
            /// <summary>
            /// Row-major storage, indexed y * Width + x with row 0 first; it starts as transparent
            /// black.
            /// </summary>
            public readonly Color32[] Pixels;

            public Canvas(int width, int height)
            {
                Width = width;
                Height = height;
                Pixels = new Color32[width * height];
            }

            public void Set(int x, int y, Color color)
            {
                // Out-of-range writes are dropped silently, and every fill below relies on this
                // for clipping at the tile edges.
                if (x < 0 || y < 0 || x >= Width || y >= Height) return;
                Pixels[y * Width + x] = color;
            }

            public void Blit(Canvas source, int x0, int y0)
            {
                // Copies pixels verbatim, alpha included, with no blending; source pixels that
                // fall outside this canvas are skipped.
                for (int sy = 0; sy < source.Height; sy++)
                {
                    int y = y0 + sy;
                    if (y < 0 || y >= Height) continue;
                    for (int sx = 0; sx < source.Width; sx++)
                    {
                        int x = x0 + sx;
                        if (x < 0 || x >= Width) continue;
                        Pixels[y * Width + x] = source.Pixels[sy * source.Width + sx];
                    }
                }
            }

            public void FillRect(int x, int y, int w, int h, Color color)
            {
                for (int yy = y; yy < y + h; yy++)
                    for (int xx = x; xx < x + w; xx++)
                        Set(xx, yy, color);
            }

            public void FillRoundedRect(int x, int y, int w, int h, int radius, Color color)
            {
                for (int yy = y; yy < y + h; yy++)
                    for (int xx = x; xx < x + w; xx++)
                    {
                        // dx and dy measure how far the pixel lies past the inset corner square on
                        // each axis, and are zero along the straight edges. Example: with x 0, w
                        // 10 and radius 3, dx is 3 at column 0, 0 for columns 3 to 6, and 3 at
                        // column 9; the corner pixel, with dx 3 and dy 3, gives 18 > 9 and is left
                        // out.
                        int dx = Mathf.Max(radius - (xx - x), xx - (x + w - 1 - radius), 0);
                        int dy = Mathf.Max(radius - (yy - y), yy - (y + h - 1 - radius), 0);
                        if (dx * dx + dy * dy <= radius * radius) Set(xx, yy, color);
                    }
            }

            public void FillCircle(float cx, float cy, float r, Color color)
            {
                FillEllipse(cx, cy, r, r, 0f, color);
            }

            /// <summary>Ellipse rotated by <paramref name="angleDeg"/>, sampled at pixel centres.</summary>
            public void FillEllipse(float cx, float cy, float rx, float ry, float angleDeg, Color color)
            {
                // Each pixel centre is rotated into the ellipse's own axes and tested against the
                // ellipse equation. The scan covers a square of half-size max(rx, ry) + 1.
                // Example: FillCircle(44, 50, 20) scans columns 23 to 65 and rows 29 to 71.
                float cos = Mathf.Cos(angleDeg * Mathf.Deg2Rad), sin = Mathf.Sin(angleDeg * Mathf.Deg2Rad);
                float reach = Mathf.Max(rx, ry) + 1f;
                for (int yy = (int)(cy - reach); yy <= (int)(cy + reach); yy++)
                    for (int xx = (int)(cx - reach); xx <= (int)(cx + reach); xx++)
                    {
                        float dx = xx + 0.5f - cx, dy = yy + 0.5f - cy;
                        float u = dx * cos + dy * sin, v = -dx * sin + dy * cos;
                        if (u * u / (rx * rx) + v * v / (ry * ry) <= 1f) Set(xx, yy, color);
                    }
            }

            public void ThickLine(float x0, float y0, float x1, float y1, float width, Color color)
            {
                float length = Vector2.Distance(new Vector2(x0, y0), new Vector2(x1, y1));
                // Circles of radius width / 2 are stamped about every half pixel, which gives
                // round line ends. Example: from (64, 112) to (44, 64) the length is 52, so there
                // are 104 steps and 105 circles.
                int steps = Mathf.Max(1, (int)(length * 2f));
                for (int i = 0; i <= steps; i++)
                {
                    float t = i / (float)steps;
                    FillCircle(Mathf.Lerp(x0, x1, t), Mathf.Lerp(y0, y1, t), width / 2f, color);
                }
            }

            /// <summary>Scanline fill of a simple polygon (convex or not, no holes).</summary>
            public void FillPolygon(Vector2[] points, Color color)
            {
                if (points.Length < 3) return;
                float minY = float.MaxValue, maxY = float.MinValue;
                foreach (Vector2 p in points) { minY = Mathf.Min(minY, p.y); maxY = Mathf.Max(maxY, p.y); }

                var crossings = new List<float>();
                // Rows are clamped to the canvas after the float bounds are truncated to int.
                for (int y = Mathf.Max(0, (int)minY); y <= Mathf.Min(Height - 1, (int)maxY); y++)
                {
                    // Edges are tested at the row's pixel centre. The half-open test counts a
                    // vertex shared by two edges only once and skips horizontal edges, which would
                    // otherwise divide by zero.
                    float scan = y + 0.5f;
                    crossings.Clear();
                    for (int i = 0; i < points.Length; i++)
                    {
                        Vector2 a = points[i], b = points[(i + 1) % points.Length];
                        if ((a.y <= scan && b.y > scan) || (b.y <= scan && a.y > scan))
                            crossings.Add(a.x + (scan - a.y) / (b.y - a.y) * (b.x - a.x));
                    }
                    crossings.Sort();
                    // Sorted crossings are paired even-odd, so each pair bounds one inside span;
                    // the loop fills the pixels whose centres, x + 0.5, lie between the two
                    // crossings.
                    for (int i = 0; i + 1 < crossings.Count; i += 2)
                    {
                        int x0 = Mathf.CeilToInt(crossings[i] - 0.5f), x1 = Mathf.FloorToInt(crossings[i + 1] - 0.5f);
                        for (int x = x0; x <= x1; x++) Set(x, y, color);
                    }
                }
            }
        }

        // ----------------------------------------------------------------------------------------- tiles
        static void DrawBackground(Canvas c, SlotSymbol symbol)
        {
            // Vertical gradient with a bright band in the middle.
            for (int y = 0; y < c.Height; y++)
            {
                // t runs from 0 at the bottom row to 1 at the top, so sin(t * PI) raises
                // brightness from 0.9 at both edges to 1.0 in the middle.
                float t = y / (float)(c.Height - 1);
                float glow = Mathf.Lerp(0.9f, 1.0f, Mathf.Sin(t * Mathf.PI));
                Color band = new Color(0.97f * glow, 0.95f * glow, 0.86f * glow, 1f);
                for (int x = 0; x < c.Width; x++) c.Set(x, y, band);
            }

            // Dark bezel top and bottom, light rim at the sides.
            Color bezel = new Color(0.18f, 0.16f, 0.14f), rim = new Color(0.75f, 0.72f, 0.64f);
            // The borders are 4 rows at the bottom and top and 3 columns at each side, drawn after
            // the gradient so they cover it.
            c.FillRect(0, 0, c.Width, 4, bezel);
            c.FillRect(0, c.Height - 4, c.Width, 4, bezel);
            c.FillRect(0, 0, 3, c.Height, rim);
            c.FillRect(c.Width - 3, 0, 3, c.Height, rim);

            if (symbol == SlotSymbol.Skull)
                c.FillRect(3, 4, c.Width - 6, c.Height - 8, new Color(0.22f, 0.1f, 0.16f));

            // Sunburst rays behind the luck symbols.
            if (symbol == SlotSymbol.Seven || symbol == SlotSymbol.Diamond)
            {
                Color ray = symbol == SlotSymbol.Seven ? new Color(1f, 0.85f, 0.55f) : new Color(0.75f, 0.95f, 1f);
                // Eight wedges start every 45 degrees, each PI/16 wide and 90 pixels long from the
                // centre, so they run past the tile edge and are clipped.
                for (int i = 0; i < 8; i++)
                {
                    float a0 = i * Mathf.PI / 4f, a1 = a0 + Mathf.PI / 16f;
                    c.FillPolygon(new[]
                    {
                        new Vector2(64, 64),
                        new Vector2(64 + Mathf.Cos(a0) * 90, 64 + Mathf.Sin(a0) * 90),
                        new Vector2(64 + Mathf.Cos(a1) * 90, 64 + Mathf.Sin(a1) * 90)
                    }, ray);
                }
            }
        }

        static void DrawSymbol(Canvas c, SlotSymbol symbol)
        {
            // Most symbols are painted outline first: a larger shape in ink or a darker colour,
            // then a smaller fill on top. Later calls overwrite earlier ones, so the call order is
            // the layering.
            Color ink = new Color(0.12f, 0.08f, 0.08f);

            switch (symbol)
            {
                case SlotSymbol.Cherry:
                {
                    // Two cherries on a curving green stem.
                    Color stem = new Color(0.20f, 0.45f, 0.15f), leaf = new Color(0.30f, 0.62f, 0.22f);
                    Color berry = new Color(0.85f, 0.08f, 0.12f), highlight = new Color(1f, 0.6f, 0.6f);
                    // Rows count upward, so the stems start near the top of the tile at y 112 and
                    // the berries sit below at y 50.
                    c.ThickLine(64, 112, 44, 64, 5f, stem);
                    c.ThickLine(64, 112, 86, 64, 5f, stem);
                    c.FillEllipse(82, 106, 18, 7, 25f, leaf);
                    // An ink circle of radius 23 under a berry of radius 20 leaves a 3-pixel
                    // outline.
                    c.FillCircle(44, 50, 23, ink);
                    c.FillCircle(86, 50, 23, ink);
                    c.FillCircle(44, 50, 20, berry);
                    c.FillCircle(86, 50, 20, berry);
                    c.FillCircle(37, 58, 6, highlight);
                    c.FillCircle(79, 58, 6, highlight);
                    break;
                }
                case SlotSymbol.Lemon:
                {
                    Color peel = new Color(0.98f, 0.85f, 0.10f), shine = new Color(1f, 0.97f, 0.65f), nub = new Color(0.95f, 0.75f, 0.05f);
                    c.FillEllipse(64, 64, 43, 31, 30, ink);
                    c.FillEllipse(64, 64, 40, 28, 30, peel);
                    c.FillCircle(28, 43, 7, peel);          // stem nub
                    c.FillCircle(100, 85, 7, peel);
                    c.FillEllipse(54, 78, 12, 6, 30, shine);
                    c.FillEllipse(64, 64, 18, 12, 30, nub);
                    break;
                }
                case SlotSymbol.Bell:
                {
                    Color brass = new Color(0.95f, 0.72f, 0.15f), shade = new Color(0.55f, 0.36f, 0.05f);
                    Vector2[] hull =
                    {
                        new Vector2(50, 100), new Vector2(78, 100),
                        new Vector2(84, 80), new Vector2(90, 58), new Vector2(98, 42),
                        new Vector2(30, 42),
                        new Vector2(38, 58), new Vector2(44, 80)
                    };
                    // The outline is the hull scaled by 1.08 about (64, 70); for example, vertex
                    // (98, 42) moves to about (100.7, 39.8).
                    c.FillPolygon(Grow(hull, 64, 70, 1.08f), ink);
                    c.FillPolygon(hull, brass);
                    c.FillRect(26, 32, 76, 12, ink);
                    c.FillRect(28, 34, 72, 8, shade);
                    c.FillCircle(64, 26, 10, ink);
                    c.FillCircle(64, 26, 8, shade);
                    c.FillCircle(64, 104, 10, ink);
                    c.FillCircle(64, 104, 8, brass);
                    c.FillEllipse(54, 80, 5, 14, 10, new Color(1f, 0.92f, 0.6f));   // polished slide
                    break;
                }
                case SlotSymbol.Bar:
                {
                    Color lacquer = new Color(0.10f, 0.12f, 0.30f), gold = new Color(0.95f, 0.78f, 0.25f);
                    for (int i = 0; i < 3; i++)
                    {
                        // Three bars, each 20 pixels tall, start at y 26, 53 and 80, leaving
                        // 7-pixel gaps between them.
                        int top = 26 + i * 27;
                        c.FillRoundedRect(18, top, 92, 20, 6, gold);
                        c.FillRoundedRect(21, top + 3, 86, 14, 4, lacquer);
                        c.FillRect(30, top + 8, 68, 3, new Color(0.85f, 0.85f, 0.95f));     // sheen stripe
                    }
                    break;
                }
                case SlotSymbol.Seven:
                {
                    Color red = new Color(0.90f, 0.10f, 0.12f), deep = new Color(0.45f, 0.03f, 0.05f);
                    Vector2[] top =
                    {
                        new Vector2(22, 108), new Vector2(106, 108),
                        new Vector2(106, 88), new Vector2(22, 88)
                    };
                    Vector2[] leg =
                    {
                        new Vector2(106, 108), new Vector2(106, 88),
                        new Vector2(60, 18), new Vector2(34, 18)
                    };
                    // Both parts of the seven are grown by 1.10 about the tile centre and drawn
                    // dark before the red fill.
                    c.FillPolygon(Grow(top, 64, 64, 1.10f), deep);
                    c.FillPolygon(Grow(leg, 64, 64, 1.10f), deep);
                    c.FillPolygon(top, red);
                    c.FillPolygon(leg, red);
                    c.FillRect(28, 98, 70, 4, new Color(1f, 0.55f, 0.55f));                 // cheek highlight
                    break;
                }
                case SlotSymbol.Star:
                {
                    Color gold = new Color(1f, 0.86f, 0.15f), deep = new Color(0.85f, 0.45f, 0.05f);
                    // The larger star, with radii 50 and 22, in the darker colour frames the gold
                    // star with radii 44 and 19.
                    c.FillPolygon(StarPoints(64, 62, 50, 22, 5), deep);
                    c.FillPolygon(StarPoints(64, 62, 44, 19, 5), gold);
                    c.FillCircle(56, 72, 5, new Color(1f, 0.98f, 0.75f));
                    break;
                }
                case SlotSymbol.Heart:
                {
                    Color red = new Color(0.88f, 0.10f, 0.25f), highlight = new Color(1f, 0.6f, 0.7f);
                    c.FillCircle(46, 78, 25, ink);
                    c.FillCircle(82, 78, 25, ink);
                    // The heart's point is the triangle tip at y 16, near the bottom of the tile,
                    // since rows count upward.
                    c.FillPolygon(new[] { new Vector2(22, 72), new Vector2(106, 72), new Vector2(64, 16) }, ink);
                    c.FillCircle(46, 78, 22, red);
                    c.FillCircle(82, 78, 22, red);
                    c.FillPolygon(new[] { new Vector2(25, 71), new Vector2(103, 71), new Vector2(64, 20) }, red);
                    c.FillCircle(40, 88, 6, highlight);
                    break;
                }
                case SlotSymbol.Skull:
                {
                    Color bone = new Color(0.96f, 0.95f, 0.90f), hollow = new Color(0.05f, 0.03f, 0.05f);
                    // The skull has no ink outline; it stands on the dark panel from
                    // DrawBackground.
                    c.FillCircle(64, 76, 34, bone);             // cranium
                    c.FillRect(44, 28, 40, 26, bone);           // jaw
                    c.FillCircle(52, 80, 10, hollow);
                    c.FillCircle(76, 80, 10, hollow);
                    c.FillCircle(50, 82, 3, new Color(0.9f, 0.1f, 0.1f));
                    c.FillCircle(74, 82, 3, new Color(0.9f, 0.1f, 0.1f));
                    c.FillPolygon(new[] { new Vector2(64, 68), new Vector2(58, 56), new Vector2(70, 56) }, hollow);
                    for (int x = 50; x <= 78; x += 7) c.FillRect(x, 28, 2, 18, hollow);   // teeth gaps
                    c.FillRect(44, 45, 40, 2, hollow);
                    break;
                }
                case SlotSymbol.Diamond:
                {
                    Color cyan = new Color(0.35f, 0.85f, 0.98f), deep = new Color(0.15f, 0.45f, 0.75f);
                    Color sparkle = new Color(0.8f, 0.97f, 1f);
                    // Layers: a dark grown outline, the cyan body, a darker lower triangle, a
                    // light upper triangle, then a cyan triangle inside the lower half.
                    c.FillPolygon(Grow(new[] { new Vector2(64, 112), new Vector2(106, 74), new Vector2(64, 16), new Vector2(22, 74) }, 64, 64, 1.08f), new Color(0.08f, 0.2f, 0.35f));
                    c.FillPolygon(new[] { new Vector2(64, 112), new Vector2(106, 74), new Vector2(64, 16), new Vector2(22, 74) }, cyan);
                    c.FillPolygon(new[] { new Vector2(22, 74), new Vector2(106, 74), new Vector2(64, 16) }, deep);       // pavilion
                    c.FillPolygon(new[] { new Vector2(40, 74), new Vector2(88, 74), new Vector2(64, 108) }, sparkle);    // table
                    c.FillPolygon(new[] { new Vector2(44, 74), new Vector2(64, 20), new Vector2(84, 74) }, cyan);        // crown
                    break;
                }
            }
        }

        static Vector2[] StarPoints(float cx, float cy, float outer, float inner, int points)
        {
            // Returns 2 * points vertices alternating outer and inner radius, starting straight up
            // at PI/2 and stepping PI/points. Example: StarPoints(64, 62, 50, 22, 5) puts vertex 0
            // at (64, 112) and vertex 1 at 126 degrees on the inner radius.
            var result = new Vector2[points * 2];
            for (int i = 0; i < points * 2; i++)
            {
                float radius = i % 2 == 0 ? outer : inner;
                float angle = Mathf.PI / 2f + i * Mathf.PI / points;
                result[i] = new Vector2(cx + Mathf.Cos(angle) * radius, cy + Mathf.Sin(angle) * radius);
            }
            return result;
        }

        static Vector2[] Grow(Vector2[] poly, float cx, float cy, float factor)
        {
            // Scales each vertex's offset from (cx, cy) by factor into a new array, leaving the
            // input array unchanged.
            var result = new Vector2[poly.Length];
            for (int i = 0; i < poly.Length; i++)
                result[i] = new Vector2(cx + (poly[i].x - cx) * factor, cy + (poly[i].y - cy) * factor);
            return result;
        }
    }
}
