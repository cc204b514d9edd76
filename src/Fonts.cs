/*
 * Picks a TextMeshPro font from the game for mod labels and builds world-space text objects that
 * use it. Font scans all loaded font assets, preferring a name containing "daruma". Otherwise it
 * takes the first font whose name lacks "icon", "emoji" and "sprite". When nothing is found, the
 * scan repeats on the next access. CreateText parents a scaled, autosized label under an anchor.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeakCasino
{
    internal static class Fonts
    {
        private static TMP_FontAsset? _font;
        /// <summary>
        /// Set only after a font is found, so an empty result leaves the search open for later
        /// calls.
        /// </summary>
        private static bool _searched;

        public static TMP_FontAsset? Font
        {
            get
            {
                if (_font != null || _searched)
                {
                    return _font;
                }
                try
                {
                    TMP_FontAsset? fallback = null;
                    // FindObjectsOfTypeAll also returns loaded assets that are not in a scene.
                    foreach (TMP_FontAsset fa in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                    {
                        if (fa == null)
                        {
                            continue;
                        }
                        string n = fa.name.ToLowerInvariant();
                        // A "daruma" match ends the scan at once; otherwise the first usable
                        // fallback is kept.
                        if (n.Contains("daruma"))
                        {
                            _font = fa;
                            break;
                        }
                        if (fallback == null && !n.Contains("icon") && !n.Contains("emoji") && !n.Contains("sprite"))
                        {
                            fallback = fa;
                        }
                    }
                    if (_font == null)
                    {
                        _font = fallback;
                    }
                    if (_font != null)
                    {
                        _searched = true;
                    }
                }
                catch (System.Exception ex)
                {
                    CasinoLog.Warning("[Fonts] Suche fehlgeschlagen: " + ex.Message);
                }
                return _font;
            }
        }

        /// <summary>TextMeshPro label sized in centimetres (text is laid out in centimetre units, then scaled by 0.01),
        /// so autosizing stays crisp. Returns null on any failure; callers must tolerate that.</summary>
        public static TextMeshPro? CreateText(Transform anchor, float widthCm, float heightCm,
            Color color, float minSize, float maxSize)
        {
            try
            {
                GameObject go = new GameObject("Text");
                go.transform.SetParent(anchor, false);
                // The size is set in layout units, so widthCm 50 gives a label 0.5 m wide in the
                // world.
                go.transform.localScale = Vector3.one * 0.01f;          // 1 layout unit = 0.01 m
                TextMeshPro tmp = go.AddComponent<TextMeshPro>();
                // With no font found, TextMeshPro keeps its default font.
                if (Font != null) tmp.font = Font;
                tmp.rectTransform.sizeDelta = new Vector2(widthCm, heightCm);
                tmp.alignment = TextAlignmentOptions.Center;
                tmp.enableAutoSizing = true;
                tmp.fontSizeMin = minSize;
                tmp.fontSizeMax = maxSize;
                // Starts at the maximum size, and autosizing shrinks the text toward fontSizeMin
                // when it does not fit.
                tmp.fontSize = maxSize;
                tmp.color = color;
                tmp.text = "";
                return tmp;
            }
            catch (System.Exception ex)
            {
                CasinoLog.Warning("[Fonts] Text an '" + anchor.name + "' fehlgeschlagen: " + ex.Message);
                return null;
            }
        }
    }
}
