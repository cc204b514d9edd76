using System.Collections.Generic;
using UnityEngine;

namespace PeakCasino.Games.Roulette;

/// <summary>
/// Kleidet das Casino-Inventar im PEAK-Stil, indem ein geladenes Material mit dem Spiel-Shader
/// "W/Peak_Standard" als Vorlage geklont wird.
///
/// Der Klon bekommt keine Basistextur, kein UV2, Triplanar an allen Kanaelen und keinen
/// Vertex-Color-Anteil; Farbe, Glanz und Metall kommen vom Aufrufer.
///
/// Findet sich keine Vorlage, ist der Stil per Config aus oder scheitert das Klonen, faellt jeder
/// Aufruf auf das uebergebene URP-Material zurueck.
/// </summary>
public static class PeakStyle
{
    /// <summary>
    /// Only materials on this shader can serve as template; everything else in the scan is skipped.
    /// </summary>
    private const string ShaderName = "W/Peak_Standard";

    private static readonly Dictionary<string, Material> Cache = new();

    /// <summary>
    /// Bevorzugte Vorlagen nach Namensteil. Passt keine, wird der erste geeignete Treffer genommen.
    /// </summary>
    private static readonly string[] PreferredNames = { "Kiosk", "Counter", "Desk", "Table", "Chair", "Bench", "Crate", "Box", "Wood" };

    private static Material _template;
    private static bool _searched;

    /// <summary>
    /// Standardmaessig an; per Config (PeakShader) abschaltbar.
    /// </summary>
    public static bool Enabled => Plugin.PeakShader == null || Plugin.PeakShader.Value;

    /// <summary>
    /// Fertige PEAK-Vorlage oder null. Beim ersten Aufruf gesucht, danach zwischengespeichert.
    /// Ausgelassen werden Laufzeit-Instanzen und Materialien mit _UseAlpha.
    /// </summary>
    public static Material Template
    {
        get
        {
            // Once searched, the result stays fixed even when it is null, so the full material
            // scan runs at most once per session.
            if (_template != null || _searched)
            {
                return _template;
            }

            _searched = true;
            try
            {
                Material fallback = null;
                foreach (var material in Resources.FindObjectsOfTypeAll<Material>())
                {
                    if (material == null || material.shader == null || material.shader.name != ShaderName)
                    {
                        continue;
                    }
                    // Runtime copies named "(Instance)" and materials with _UseAlpha above 0.5
                    // never serve as template.
                    if (material.name.Contains("(Instance)") || material.GetFloat("_UseAlpha") > 0.5f)
                    {
                        continue;
                    }

                    if (fallback == null)
                    {
                        fallback = material;
                    }

                    // The first material in scan order whose name contains any preferred word
                    // wins. The list order only decides among words of that one material, not
                    // between materials. Matching ignores case.
                    foreach (var preferred in PreferredNames)
                    {
                        if (material.name.IndexOf(preferred, System.StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            _template = material;
                            break;
                        }
                    }

                    if (_template != null)
                    {
                        break;
                    }
                }

                // Kein bevorzugter Name gefunden - der erste geeignete Treffer.
                if (_template == null)
                {
                    // Stays null when no material qualified, and every later call then takes the
                    // URP path.
                    _template = fallback;
                }

                CasinoLog.Info(_template != null
                    ? "[Roulette/Style] PEAK-Vorlage: '" + _template.name + "'"
                    : "[Roulette/Style] Kein Material mit W/Peak_Standard geladen - URP-Fallback.");
            }
            catch (System.Exception exception)
            {
                CasinoLog.Warning($"[Roulette/Style] Vorlagensuche fehlgeschlagen: {exception.Message}");
            }

            return _template;
        }
    }

    /// <summary>
    /// Liefert ein Material je Schluessel: Klon der PEAK-Vorlage mit eigener Farbe, sonst ein
    /// URP-Material auf Basis von urpFallback. Ergebnisse werden zwischengespeichert.
    /// </summary>
    public static Material Styled(string key, Material urpFallback, Color color, float smoothness, float metallic)
    {
        // The key alone identifies the material, so a later call with the same key but another
        // color returns the first result. A destroyed cached material compares equal to null and
        // is rebuilt.
        if (Cache.TryGetValue(key, out var cached) && cached != null)
        {
            return cached;
        }

        Material result = null;
        // Enabled is read on each call, so turning the style off only affects keys not yet cached.
        var template = Enabled ? Template : null;
        if (template != null)
        {
            try
            {
                result = new Material(template)
                {
                    name = "PeakCasino_Roulette_" + key,
                };

                // Ohne Basistextur und UV2, einfarbig mit Triplanar auf allen Kanaelen.
                result.SetTexture("_BaseTexture", null);
                result.SetFloat("_BaseTexAmount", 0f);
                result.SetFloat("_UseUV2", 0f);
                result.DisableKeyword("_USEUV2_ON");
                result.SetColor("_BaseColor", color);
                result.SetColor("_Tint", Color.white);
                result.SetFloat("_BaseSmooth", smoothness);
                result.SetFloat("_BaseMetallic", metallic);
                result.SetFloat("_Triplanar1On", 1f);
                result.SetFloat("_Triplanar2On", 1f);
                result.SetFloat("_Triplanar3On", 1f);
                result.SetFloat("_VertexColorAmount", 0f);
                result.SetFloat("_Interactable", 0f);
                result.EnableKeyword("_INTERACTABLE_ON");
            }
            catch (System.Exception exception)
            {
                CasinoLog.Warning($"[Roulette/Style] Klonen fehlgeschlagen: {exception.Message}");
                // A failed clone falls through to the URP branch below.
                result = null;
            }
        }

        if (result == null)
        {
            result = new Material(urpFallback)
            {
                name = "PeakCasino_Roulette_" + key + "_URP",
            };
            result.SetColor("_BaseColor", color);
            result.SetFloat("_Smoothness", smoothness);
            result.SetFloat("_Metallic", metallic);
            // Emission is switched on with a black color, so it adds no light until a caller sets
            // _EmissionColor.
            result.EnableKeyword("_EMISSION");
            result.SetColor("_EmissionColor", Color.black);
        }

        Cache[key] = result;
        return result;
    }
}
