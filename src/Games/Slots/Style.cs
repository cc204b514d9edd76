/*
 * Turns a machine tier into a localisation key, a spin price and colour and surface values, and
 * builds materials from them. PeakStyle searches the loaded materials once for an opaque one that
 * uses the game's own shader and keeps it as template. Styled makes one material per key: a
 * recoloured copy of that template, or a recoloured copy of the passed URP material when there is
 * no template, the shader is switched off, or cloning fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeakCasino.Games.Slots;

public static class TierInfo
{
    public const int Count = 5;

    /// <summary>
    /// Values outside 0 to 4 are pinned to the nearest end before the cast, so 7 becomes 4 and -1
    /// becomes 0; the range matches Count.
    /// </summary>
    public static MachineTier FromInt(int tier) => (MachineTier)(byte)Mathf.Clamp(tier, 0, 4);

    public static string NameKey(MachineTier tier) => tier switch
    {
        MachineTier.Rusty => "tier.rusty",
        MachineTier.Bronze => "tier.bronze",
        MachineTier.Silver => "tier.silver",
        MachineTier.Gold => "tier.gold",
        _ => "tier.diamond"
    };

    /// <summary>
    /// The tier's underlying number picks the price in Stakes.SlotSpin: 0 to 3 give 5, 10, 25 and
    /// 50 chips, and any other number gives 100.
    /// </summary>
    public static int Price(MachineTier tier) => Stakes.SlotSpin((byte)tier);

    public static Color BodyColor(MachineTier tier) => tier switch
    {
        MachineTier.Rusty   => new Color(0.42f, 0.30f, 0.22f),
        MachineTier.Bronze  => new Color(0.55f, 0.36f, 0.18f),
        MachineTier.Silver  => new Color(0.70f, 0.72f, 0.78f),
        MachineTier.Gold    => new Color(0.85f, 0.65f, 0.15f),
        _                   => new Color(0.12f, 0.12f, 0.16f)
    };

    public static Color TrimColor(MachineTier tier) => tier switch
    {
        MachineTier.Rusty   => new Color(0.25f, 0.18f, 0.14f),
        MachineTier.Bronze  => new Color(0.30f, 0.18f, 0.08f),
        MachineTier.Silver  => new Color(0.25f, 0.28f, 0.38f),
        MachineTier.Gold    => new Color(0.45f, 0.10f, 0.10f),   // Weinrot
        _                   => new Color(0.35f, 0.85f, 1f)        // leuchtendes Cyan
    };
    public static Color PanelColor(MachineTier tier) => tier switch
    {
        MachineTier.Rusty   => new Color(0.16f, 0.14f, 0.12f),
        MachineTier.Bronze  => new Color(0.12f, 0.10f, 0.08f),
        MachineTier.Silver  => new Color(0.10f, 0.11f, 0.14f),
        MachineTier.Gold    => new Color(0.14f, 0.08f, 0.06f),
        _                   => new Color(0.04f, 0.04f, 0.07f)
    };

    public static Color GlowColor(MachineTier tier) => tier switch
    {
        MachineTier.Rusty  => new Color(1f, 0.55f, 0.20f),
        MachineTier.Bronze => new Color(1f, 0.70f, 0.25f),
        MachineTier.Silver => new Color(0.6f, 0.85f, 1f),
        MachineTier.Gold   => new Color(1f, 0.85f, 0.25f),
        _                  => new Color(0.5f, 1f, 1f)
    };

    public static float Metallic(MachineTier tier) => tier switch
    {
        MachineTier.Rusty => 0.25f, MachineTier.Bronze => 0.6f,
        MachineTier.Silver => 0.9f, MachineTier.Gold => 0.9f, _ => 0.7f
    };

    public static float Smoothness(MachineTier tier) => tier switch
    {
        MachineTier.Rusty => 0.2f, MachineTier.Bronze => 0.5f,
        MachineTier.Silver => 0.8f, MachineTier.Gold => 0.85f, _ => 0.9f
    };
}

/// <summary>
/// Verwendet den Shader des Spiels weiter: ein geladenes, opakes Material mit
/// W/Peak_Standard dient als Vorlage, bevorzugt eines mit passendem Namen.
/// Ohne Vorlage wird das URP-Material als Fallback eingefaerbt.
/// </summary>
public static class PeakStyle
{
    private const string ShaderName = "W/Peak_Standard";

    /// <summary>Ob die Vorlage des Spiels verwendet werden darf.</summary>
    public static bool Enabled => Plugin.PeakShader == null || Plugin.PeakShader.Value;

    /// <summary>Bevorzugte Namensteile fuer die Vorlage.</summary>
    private static readonly string[] PreferredNames =
    {
        "Kiosk", "Counter", "Desk", "Table", "Chair", "Bench", "Crate", "Box", "Wood"
    };

    private static Material _template;
    /// <summary>
    /// Set on first access whether or not a material is found, so a failed search is not repeated
    /// and materials loaded later are never considered.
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
                // Holds the first opaque material that passed the filters, used when no name
                // matches.
                Material lastOpaque = null;
                foreach (Material m in Resources.FindObjectsOfTypeAll<Material>())
                {
                    if (m == null || m.shader == null || m.shader.name != ShaderName) continue;
                    // Skips per-renderer copies, which Unity names with an "(Instance)" suffix, so
                    // runtime copies are not taken as template.
                    if (m.name.Contains("(Instance)")) continue;
                    if (m.GetFloat("_UseAlpha") > 0.5f) continue;
                    if (lastOpaque == null) lastOpaque = m;
                    // The first material in search order whose name contains any preferred part,
                    // ignoring case, wins; the order of PreferredNames does not rank matches.
                    foreach (string want in PreferredNames)
                        if (m.name.IndexOf(want, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            _template = m;
                            break;
                        }
                    if (_template != null) break;
                }
                if (_template is null) _template = lastOpaque;
                CasinoLog.Info(_template != null
                    ? $"[Slots.Style] PEAK-Vorlage: '{_template.name}'"
                    : "[Slots.Style] Kein Material mit W/Peak_Standard geladen - URP-Fallback.");
            }
            catch (Exception ex) { CasinoLog.Warning("[Slots.Style] Vorlagensuche fehlgeschlagen: " + ex.Message); }
            // After an exception, whatever was assigned so far is returned, and because _searched
            // is already set the search is not retried.
            return _template;
        }
    }

    /// <summary>
    /// Keyed only by the caller's key: a second call with the same key returns the first material
    /// even if colour, smoothness or metallic differ.
    /// </summary>
    private static readonly Dictionary<string, Material> Cache = new Dictionary<string, Material>();

    /// <summary>Material je Schluessel einmal erzeugen: Kopie der Vorlage oder,
    /// ohne Vorlage, eingefaerbte Kopie des URP-Fallbacks.</summary>
    public static Material Styled(string key, Material urpFallback, Color color, float smoothness, float metallic)
    {
        // The null check catches a destroyed material, which is rebuilt and replaces the stale
        // entry.
        if (Cache.TryGetValue(key, out Material cached) && cached != null) return cached;

        Material mat = null;
        Material template = Enabled ? Template : null;
        if (template != null)
        {
            try
            {
                // The clone has its texture, UV2 and vertex-colour amounts zeroed, and the passed
                // colour, smoothness and metallic are written over the template's values.
                mat = new Material(template) { name = "PeakCasinoSlots_" + key };
                mat.SetTexture("_BaseTexture", null);
                mat.SetFloat("_BaseTexAmount", 0f);
                mat.SetFloat("_UseUV2", 0f);
                mat.DisableKeyword("_USEUV2_ON");
                mat.SetColor("_BaseColor", color);
                mat.SetColor("_Tint", Color.white);
                mat.SetFloat("_BaseSmooth", smoothness);
                mat.SetFloat("_BaseMetallic", metallic);
                mat.SetFloat("_Triplanar1On", 1f);
                mat.SetFloat("_Triplanar2On", 1f);
                mat.SetFloat("_Triplanar3On", 1f);
                mat.SetFloat("_VertexColorAmount", 0f);
                mat.SetFloat("_Interactable", 0f);
                mat.EnableKeyword("_INTERACTABLE_ON");
            }
            catch (Exception ex)
            {
                CasinoLog.Warning("[Slots.Style] Klonen fehlgeschlagen: " + ex.Message);
                // Any failing setter drops the partial clone, so the URP path below builds the
                // material instead.
                mat = null;
            }
        }

        if (mat == null)
        {
            mat = new Material(urpFallback) { name = "PeakCasinoSlots_" + key + "_URP" };
            mat.SetColor("_BaseColor", color);
            mat.SetFloat("_Smoothness", smoothness);
            mat.SetFloat("_Metallic", metallic);
            mat.EnableKeyword("_EMISSION");
            mat.SetColor("_EmissionColor", Color.black);
        }

        // Both paths are cached, so a fallback material stays in use for its key even if the
        // shader setting changes later.
        Cache[key] = mat;
        return mat;
    }
}
