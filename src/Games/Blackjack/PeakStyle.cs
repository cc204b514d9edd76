/*
 * Builds colored materials in the game's look by cloning a loaded material that uses the
 * W/Peak_Standard shader. It falls back to copies of a given URP material when no template exists,
 * the style is switched off or cloning throws. Template looks for its source once and lazily.
 * Styled derives one material per key from it and caches the result.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeakCasino.Games.Blackjack;

/// <summary>
/// Materialien im Stil des Spiels: ein geladenes Material mit dem Shader
/// "W/Peak_Standard" dient als Vorlage. Fehlt er: URP-Ersatzmaterialien.
/// </summary>
internal static class PeakStyle
{
    private const string ShaderName = "W/Peak_Standard";

    /// <summary>Konfig-Schalter fuer die Spiel-Optik (ohne Konfig an).</summary>
    public static bool Enabled => Plugin.PeakShader == null || Plugin.PeakShader.Value;

    private static Material _template;
    /// <summary>
    /// _searched makes the scan run at most once, so when nothing was found later calls return null
    /// without scanning again.
    /// </summary>
    private static bool _searched;

    public static Material Template
    {
        get
        {
            if (_template != null || _searched) return _template;
            _searched = true;
            try
            {
                Material fallback = null;
                // FindObjectsOfTypeAll also returns loaded assets outside the scene, so any loaded
                // Peak material can serve as the source.
                foreach (var m in Resources.FindObjectsOfTypeAll<Material>())
                {
                    if (m == null || m.shader == null || m.shader.name != ShaderName) continue;
                    // Runtime instance copies are skipped so that only source materials are
                    // picked.
                    if (m.name.Contains("(Instance)")) continue;
                    if (m.GetFloat("_UseAlpha") > 0.5f) continue; // transparent nie als Vorlage
                    // The first usable material is kept as a fallback. A name containing one of
                    // PreferredNames, matched case-insensitively, wins and ends the scan.
                    // Otherwise the fallback becomes the template.
                    fallback ??= m;
                    foreach (string want in PreferredNames)
                        if (m.name.IndexOf(want, System.StringComparison.OrdinalIgnoreCase) >= 0)
                        { _template = m; break; }
                    if (_template != null) break;
                }
                _template ??= fallback;
                CasinoLog.Info(_template != null
                    ? $"[Blackjack/Style] PEAK-Vorlage: '{_template.name}'"
                    : "[Blackjack/Style] Kein Material mit W/Peak_Standard geladen - URP-Fallback.");
            }
            catch (System.Exception e) { CasinoLog.Warning("[Blackjack/Style] Vorlagensuche fehlgeschlagen: " + e.Message); }
            return _template;
        }
    }

    private static readonly Dictionary<string, Material> Cache = new();

    // Bevorzugte Vorlagen: Materialname enthaelt einen dieser Begriffe.
    private static readonly string[] PreferredNames = { "Kiosk", "Counter", "Desk", "Table", "Chair", "Bench", "Crate", "Box", "Wood" };

    /// <summary>Gecachtes Derivat der Vorlage - ohne Basistextur, die Farbe liegt voll auf _BaseColor.</summary>
    public static Material Styled(string key, Material urpFallback, Color color, float smoothness, float metallic)
    {
        // A cached material that Unity has destroyed compares equal to null, so it is rebuilt
        // rather than returned.
        if (Cache.TryGetValue(key, out var cached) && cached != null) return cached;
        Material m = null;
        var tpl = Enabled ? Template : null;
        if (tpl != null)
        {
            try
            {
                m = new Material(tpl) { name = "PeakCasino_Blackjack_" + key };
                // The base texture is removed and its blend amount set to zero, so only the flat
                // _BaseColor shows. The tint is white so it does not shift that color.
                m.SetTexture("_BaseTexture", null);
                m.SetFloat("_BaseTexAmount", 0f);
                m.SetFloat("_UseUV2", 0f);
                m.DisableKeyword("_USEUV2_ON");
                m.SetColor("_BaseColor", color);
                m.SetColor("_Tint", Color.white);
                m.SetFloat("_BaseSmooth", smoothness);
                m.SetFloat("_BaseMetallic", metallic);
                m.SetFloat("_Triplanar1On", 1f);
                m.SetFloat("_Triplanar2On", 1f);
                m.SetFloat("_Triplanar3On", 1f);
                m.SetFloat("_VertexColorAmount", 0f);
                m.SetFloat("_Interactable", 0f);
                m.EnableKeyword("_INTERACTABLE_ON");
            }
            catch (System.Exception e)
            {
                CasinoLog.Warning("[Blackjack/Style] Klonen fehlgeschlagen: " + e.Message);
                // A failed clone falls through to the URP path below.
                m = null;
            }
        }
        if (m == null)
        {
            m = new Material(urpFallback) { name = "PeakCasino_Blackjack_" + key + "_URP" };
            m.SetColor("_BaseColor", color);
            m.SetFloat("_Smoothness", smoothness);
            m.SetFloat("_Metallic", metallic);
            // Emission is enabled but set to black, so the material does not glow until
            // _EmissionColor is changed.
            m.EnableKeyword("_EMISSION");
            m.SetColor("_EmissionColor", Color.black);
        }
        // The entry is stored by key alone, so a later call with the same key returns this
        // material and ignores any new color, smoothness or metallic values.
        Cache[key] = m;
        return m;
    }
}
