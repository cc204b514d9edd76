/*
 * Creates one slot-machine GameObject with a SlotMachine component. It tries the asset-bundle
 * prefab first and builds a primitive cabinet if the prefab is absent or its setup throws. The
 * prefab path swaps materials by name for tier-colored variants, while the procedural path creates
 * tier materials with Lit. Both paths pass reels, lever pivot, lamp renderers, the three lamp
 * materials and hover renderers into Attach. Attach adds the text displays, collider, three audio
 * sources and the SlotMachine component, and each path calls Initialize only after every field is
 * set. The shader, reel mesh and procedural reel material are created lazily once and kept in
 * static fields that all machines share.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace PeakCasino.Games.Slots;

/// <summary>
/// Builds the slot machine at runtime: from the asset bundle's prefab when available,
/// otherwise from primitives (colliders removed, materials from URP shaders,
/// textual displays as TextMeshPro).
/// </summary>
public static class SlotMachineBuilder
{
    /// <summary>
    /// Local-unit drum dimensions for the procedural reel mesh: radius 0.13 and width 0.16 give a
    /// drum 0.26 across, and 72 segments make each facet span 5 degrees.
    /// </summary>
    private const float ReelRadius = 0.13f;
    private const float ReelWidth = 0.16f;
    private const int ReelSegments = 72;

    /// <summary>
    /// Lazily filled caches; once set, every procedurally built machine reuses the same mesh,
    /// material and shader.
    /// </summary>
    private static Mesh _reelMesh;
    private static Material _reelMaterial;
    private static Shader _litShader;

    /// <summary>
    /// Returns a ready machine whichever path succeeds. An exception from the prefab path is
    /// logged, the half-built instance is destroyed and the primitive path runs instead, so a
    /// prefab lacking Reel0..Reel2 or LeverPivot still yields a working machine.
    /// </summary>
    public static SlotMachine Build(int id, MachineTier tier, Vector3 position, Quaternion rotation)
    {
        // Bundle model first; primitive model as fallback.
        var prefab = GameBundles.Prefab("peakslots", "SlotMachine");
        if (prefab != null)
        {
            GameObject root = null;
            // root is declared outside the try so the catch can reach the partial instance; it
            // stays null only if Instantiate itself threw.
            try { return BuildFromPrefab(prefab, id, tier, position, rotation, out root); }
            catch (Exception e)
            {
                CasinoLog.Error($"[Slots.Builder] Bundle-Modell fehlgeschlagen, Fallback auf Primitive: {e}");
                // Destroying the root also removes any components Attach had already added, so no
                // broken copy stays beside the fallback.
                if (root != null) Object.Destroy(root);
            }
        }
        else CasinoLog.Warning("[Slots.Builder] Kein Prefab 'SlotMachine' im Bundle " +
                               "'peakslots' - Modell aus Primitiven.");
        return BuildProcedural(id, tier, position, rotation);
    }

    /// <summary>
    /// Adapts an instantiated prefab. Material slots are matched by exact material name and
    /// replaced with tier variants, lamp renderers are sorted by object name, and named children
    /// supply the reels, lever pivot and effects.
    /// </summary>
    static SlotMachine BuildFromPrefab(GameObject prefab, int id, MachineTier tier,
        Vector3 position, Quaternion rotation, out GameObject root)
    {
        root = Object.Instantiate(prefab, position, rotation);
        root.name = $"PeakCasinoSlots_Machine_{id}_{tier}";
        // Forces the whole hierarchy onto the Default layer, whatever layers the prefab was saved
        // with.
        SetLayerRecursive(root.transform, LayerMask.NameToLayer("Default"));

        var glow = TierInfo.GlowColor(tier);
        Material bodyMat = null, trimMat = null, lampProto = null, reelProto = null, marqueeMat = null;
        var bodyRenderers = new List<Renderer>();
        var lamps = new List<Renderer>();
        Renderer beacon = null;
        // The true argument includes inactive children, so hidden parts are recolored too.
        foreach (var renderer in root.GetComponentsInChildren<Renderer>(true))
        {
            // Particle renderers are skipped so the effect materials keep their own look.
            if (renderer is ParticleSystemRenderer) continue;
            var mats = renderer.sharedMaterials;
            bool changed = false;
            for (int i = 0; i < mats.Length; i++)
            {
                var mat = mats[i];
                if (mat == null) continue;
                switch (mat.name)
                {
                    // The ??= creates each tier material on the first matching slot and shares it
                    // with every later slot of that name. A renderer holding both body and trim
                    // slots is added to bodyRenderers twice.
                    case "M_Body":
                        bodyMat ??= PeakStyle.Styled($"Body_{tier}", mat, TierInfo.BodyColor(tier),
                            TierInfo.Smoothness(tier), TierInfo.Metallic(tier));
                        mats[i] = bodyMat; bodyRenderers.Add(renderer); changed = true;
                        break;
                    case "M_Trim":
                        trimMat ??= PeakStyle.Styled($"Trim_{tier}", mat, TierInfo.TrimColor(tier),
                            TierInfo.Smoothness(tier), Mathf.Min(1f, TierInfo.Metallic(tier) + 0.1f));
                        mats[i] = trimMat; bodyRenderers.Add(renderer); changed = true;
                        break;
                    // Lamp slots are not replaced here; the last matching material becomes the
                    // prototype. Renderers named Lamp_... become board lamps, and any other lamp
                    // renderer is taken as the beacon, with the last one seen winning.
                    case "M_Lamp":
                        lampProto = mat;
                        if (renderer.name.StartsWith("Lamp_", StringComparison.Ordinal)) lamps.Add(renderer);
                        else beacon = renderer;
                        break;
                    case "M_Reel": reelProto = mat; break;
                    case "M_Marquee": marqueeMat ??= Emissive(mat, glow, glow); mats[i] = marqueeMat; changed = true; break;
                }
            }
            // sharedMaterials hands back a copy of the array, so edits only take effect when
            // assigned back; only renderers with a change are rewritten.
            if (changed) renderer.sharedMaterials = mats;
        }

        // One shared material set for all board lamps.
        var lampBase = lampProto != null ? lampProto : Lit(glow, 0.2f, 0.9f, glow);
        // The three lamp states are copies of one base that differ in color and emission strength:
        // off at 0.35 of glow with 0.15 emission, on at glow with 1.6, bright as white with 4
        // times glow. Without a prototype, a Lit material with glow emission serves as the base.
        var lampOff = Emissive(lampBase, glow * 0.35f, glow * 0.15f);
        var lampOn = Emissive(lampBase, glow, glow * 1.6f);
        var lampBright = Emissive(lampBase, Color.white, glow * 4f);
        foreach (var lamp in lamps) lamp.sharedMaterial = lampOff;
        if (beacon != null) beacon.sharedMaterial = lampOn; // beacon stays lit

        // Each prefab machine gets its own reel material, shared by its three reels, whereas
        // procedural machines all share the cached ReelMaterial.
        var reelMat = reelProto != null
            ? new Material(reelProto)
            : Lit(Color.white, 0f, 0.35f);
        // The strip is set under URP's _BaseMap, the Standard shader's _MainTex and mainTexture,
        // so it shows whichever shader the material uses.
        reelMat.SetTexture("_BaseMap", SlotTextures.ReelStrip);
        reelMat.SetTexture("_MainTex", SlotTextures.ReelStrip);
        reelMat.mainTexture = SlotTextures.ReelStrip;
        var reels = new Transform[3];
        for (int i = 0; i < 3; i++)
        {
            // Transform.Find with a plain name searches only direct children, so the reels must be
            // immediate children named Reel0 to Reel2, each with a Renderer.
            reels[i] = root.transform.Find($"Reel{i}");
            // A missing reel or pivot throws, and Build catches this to switch to the primitive
            // model.
            if (reels[i] == null) throw new Exception($"Reel{i} fehlt im Prefab");
            reels[i].GetComponent<Renderer>().sharedMaterial = reelMat;
        }
        var pivot = root.transform.Find("LeverPivot");
        if (pivot == null) throw new Exception("LeverPivot fehlt im Prefab");
        // Takes the first Light anywhere in the hierarchy, inactive ones included, as the marquee
        // light and tints it with the glow color.
        var marquee = root.GetComponentInChildren<Light>(true);
        if (marquee != null) marquee.color = glow;

        var machine = Attach(root, id, tier, reels, pivot, lamps.ToArray(),
            lampOff, lampOn, lampBright, bodyRenderers.ToArray(), glow);
        machine.MarqueeLight = marquee;
        // Every effect is optional: FindFx yields null for a missing child or one without a
        // ParticleSystem.
        machine.FxCoins = FindFx(root, "FX_Coins");
        machine.FxSparkle = FindFx(root, "FX_Sparkle");
        machine.FxCurse = FindFx(root, "FX_Curse");
        machine.FxCoinRain = FindFx(root, "FX_CoinRain");
        machine.FxConfetti = FindFx(root, "FX_Confetti");
        machine.FxRays = FindFx(root, "FX_Rays");
        machine.FxLose = FindFx(root, "FX_Lose");
        machine.FxLeverSpark = FindFx(root, "FX_LeverSpark");
        machine.FxReelStop = new[]
            { FindFx(root, "FX_ReelStop0"), FindFx(root, "FX_ReelStop1"), FindFx(root, "FX_ReelStop2") };
        // Initialize runs only after the effect fields are assigned.
        machine.Initialize();
        return machine;
    }

    static ParticleSystem FindFx(GameObject root, string name)
    {
        var t = root.transform.Find(name);
        return t != null ? t.GetComponent<ParticleSystem>() : null;
    }

    /// <summary>
    /// Copies the prototype so the source material stays untouched. It then sets the color under
    /// both URP and Standard property names and turns emission on.
    /// </summary>
    static Material Emissive(Material proto, Color color, Color emission)
    {
        var mat = new Material(proto);
        mat.SetColor("_BaseColor", color);
        mat.SetColor("_Color", color);
        mat.EnableKeyword("_EMISSION");
        mat.SetColor("_EmissionColor", emission);
        return mat;
    }

    // Moves every child of the prefab onto the given layer so interaction rays hit the machine.
    static void SetLayerRecursive(Transform t, int layer)
    {
        t.gameObject.layer = layer;
        for (var i = 0; i < t.childCount; i++) SetLayerRecursive(t.GetChild(i), layer);
    }

    /// <summary>
    /// Final step shared by both build paths. It adds the front text, a cabinet-sized collider and
    /// three 3D audio sources, then adds the SlotMachine component and wires in everything passed
    /// here; hover and glow become HoverRenderers and HoverGlow.
    /// </summary>
    static SlotMachine Attach(GameObject root, int id, MachineTier tier, Transform[] reels,
        Transform pivot, Renderer[] lamps, Material lightOff, Material lightOn,
        Material lightBright, Renderer[] hover, Color glow)
    {
        // Text displays on the front of the machine.
        var titleText = Text(root, "TitleText",      new Vector3(0f, 1.86f, 0.198f), 70f, 20f, 40f, 120f, glow);
        // Arguments after the name are local position, box width and height in TMP units (0.01 m
        // each, so the title box is 0.7 by 0.2 m), minimum and maximum auto-size, and color.
        var messageText = Text(root, "MessageText",  new Vector3(0f, 1.645f, 0.226f), 56f,  8f, 20f,  60f, new Color(1f, 0.85f, 0.4f));
        var priceText = Text(root, "PriceText",      new Vector3(0f, 0.55f, 0.272f),  42f,  9.5f, 12f, 40f, new Color(1f, 0.95f, 0.85f));

        // Collider covering the whole cabinet as interaction target.
        var coll = root.AddComponent<BoxCollider>();
        // The box spans x ±0.46 and y from -0.02 to 2.12, so it reaches above the procedural
        // marquee cap, whose top is at 2.04.
        coll.center = new Vector3(0f, 1.05f, 0.02f);
        coll.size = new Vector3(0.92f, 2.14f, 0.72f);
        // Spatial 3D sound for one-shot clips.
        var audio = root.AddComponent<AudioSource>();
        // Fully 3D with linear falloff: full volume within 2 m, fading to silence at 16 m, with
        // doppler pitch shift disabled.
        audio.spatialBlend = 1f;
        audio.rolloffMode = AudioRolloffMode.Linear;
        audio.minDistance = 2f;
        audio.maxDistance = 16f;
        audio.playOnAwake = false;
        audio.dopplerLevel = 0f;
        // Dedicated spatial source for spin/win loops.
        var loopObject = new GameObject("LoopAudio");
        loopObject.transform.SetParent(root.transform, false);
        loopObject.transform.localPosition = new Vector3(0f, 1.3f, 0.2f);
        // The loop source has a shorter 1.5 to 12 m range, starts at zero volume and does not play
        // on awake.
        var loopAudio = loopObject.AddComponent<AudioSource>();
        loopAudio.spatialBlend = 1f;
        loopAudio.rolloffMode = AudioRolloffMode.Linear;
        loopAudio.minDistance = 1.5f;
        loopAudio.maxDistance = 12f;
        loopAudio.playOnAwake = false;
        loopAudio.loop = true;
        loopAudio.volume = 0f;
        loopAudio.dopplerLevel = 0f;
        // Machine drone with a steep custom rolloff curve, so loudness falls off
        // gradually with distance and reaches silence at maxDistance.
        var ambientObject = new GameObject("AmbientAudio");
        ambientObject.transform.SetParent(root.transform, false);
        ambientObject.transform.localPosition = new Vector3(0f, 1.9f, 0.2f);
        var ambient = ambientObject.AddComponent<AudioSource>();
        ambient.spatialBlend = 1f;
        ambient.rolloffMode = AudioRolloffMode.Custom;
        ambient.minDistance = 1.0f;
        ambient.maxDistance = 10f;
        // The curve's x axis is distance as a fraction of maxDistance. With maxDistance 10, the
        // drone is at 0.6 volume at 1.2 m, 0.22 at 4 m and silent at 10 m.
        ambient.SetCustomCurve(AudioSourceCurveType.CustomRolloff, new AnimationCurve(
            new Keyframe(0f, 1f), new Keyframe(0.12f, 0.6f), new Keyframe(0.4f, 0.22f),
            new Keyframe(0.75f, 0.06f), new Keyframe(1f, 0f)));
        ambient.playOnAwake = false;
        ambient.loop = true;
        ambient.volume = 0f;
        ambient.dopplerLevel = 0f;
        ambient.spread = 20f; // not omnidirectional: panning stays audible across the room
        SlotAudio.Route(audio);
        SlotAudio.Route(loopAudio);
        SlotAudio.Route(ambient);

        // The component is added last, after all children and sources exist; callers still set
        // extra fields and must call Initialize.
        var machine = root.AddComponent<SlotMachine>();
        machine.Id = id;
        machine.Tier = tier;
        machine.Reels = reels;
        machine.LeverPivot = pivot;
        machine.Lights = lamps;
        machine.LightOff = lightOff;
        machine.LightOn = lightOn;
        machine.LightBright = lightBright;
        machine.TitleText = titleText;
        machine.MessageText = messageText;
        machine.PriceText = priceText;
        machine.Audio = audio;
        machine.LoopAudio = loopAudio;
        machine.AmbientAudio = ambient;
        machine.HoverRenderers = hover;
        machine.HoverGlow = glow;
        return machine;
    }

    // ----- Fallback: procedural model from primitives (bundle prefab unavailable) -----
    static SlotMachine BuildProcedural(int id, MachineTier tier, Vector3 position, Quaternion rotation)
    {
        // The root carries no mesh of its own. Every visible part is a child placed in local
        // coordinates, so the position and rotation set here move the whole cabinet.
        var root = new GameObject($"PeakCasinoSlots_Machine_{id}_{tier}");
        root.transform.SetPositionAndRotation(position, rotation);
        root.layer = LayerMask.NameToLayer("Default");

        // Lit takes color, metallic, smoothness and emission. Passing black emission still enables
        // the emission keyword on body and trim.
        var body = Lit(TierInfo.BodyColor(tier), TierInfo.Metallic(tier), TierInfo.Smoothness(tier), Color.black);
        var trim = Lit(TierInfo.TrimColor(tier), Mathf.Min(1f, TierInfo.Metallic(tier) + 0.10f), TierInfo.Smoothness(tier), Color.black);
        var plastic = Lit(TierInfo.PanelColor(tier), 0.1f, 0.6f);
        var glow = TierInfo.GlowColor(tier);
        // Same three lamp states and strengths as the prefab path, built directly with Lit.
        var lampOff = Lit(glow * 0.35f, 0.2f, 0.9f, glow * 0.15f);
        var lampOn = Lit(glow, 0.2f, 0.9f, glow * 1.6f);
        var lampBright = Lit(Color.white, 0.2f, 0.9f, glow * 4f);
        var red = Lit(new Color(0.9f, 0.1f, 0.1f), 0.2f, 0.7f, new Color(0.6f, 0.05f, 0.05f));
        var chrome = Lit(new Color(0.85f, 0.87f, 0.9f), 1f, 0.95f);
        var dark = Lit(new Color(0.05f, 0.05f, 0.06f), 0.1f, 0.4f);

        // Only renderers collected in hover become HoverRenderers; inserts, buttons, trays and
        // dividers are left out.
        var hover = new List<Renderer>();
        // ----- Base plinth + wide lower cabinet -----
        hover.Add(Box(root, "Plinth", new(0f, 0.05f, 0f), new(0.82f, 0.10f, 0.62f), trim));
        hover.Add(Box(root, "Cabinet", new(0f, 0.55f, 0f), new(0.70f, 0.90f, 0.52f), body));
        Box(root, "BellyPanel", new(0f, 0.50f, 0.262f), new(0.58f, 0.52f, 0.012f), plastic);
        hover.Add(Box(root, "TrimLeft", new(-0.34f, 0.55f, 0.260f), new(0.04f, 0.9f, 0.03f), trim));
        hover.Add(Box(root, "TrimRight", new(0.34f, 0.55f, 0.260f), new(0.04f, 0.9f, 0.03f), trim));
        // Coin trough with raised lip and sidewalls.
        Box(root, "Tray", new(0f, 0.9f, 0.33f), new(0.52f, 0.05f, 0.18f), trim);
        Box(root, "TrayLip", new(0f, 0.945f, 0.415f), new(0.52f, 0.09f, 0.02f), trim);
        Box(root, "TrayLeft", new(-0.25f, 0.945f, 0.33f), new(0.02f, 0.09f, 0.18f), trim);
        Box(root, "TrayRight", new(0.25f, 0.945f, 0.33f), new(0.02f, 0.09f, 0.18f), trim);
        hover.Add(Box(root, "Deck", new(0f, 1.02f, 0.29f), new(0.70f, 0.06f, 0.16f), body));
        // Button (chrome ring + red body) and recessed coin mouth.
        Cylinder(root, "ButtonRing", new(0.20f, 1.055f, 0.290f), Quaternion.identity, new(0.12f, 0.006f, 0.12f), chrome);
        Cylinder(root, "Button", new(0.2f, 1.065f, 0.29f), Quaternion.identity, new(0.09f, 0.012f, 0.09f), red);
        Box(root, "CoinSlot", new(-0.18f, 1.055f, 0.290f), new(0.10f, 0.012f, 0.03f), dark);

        // ----- Upper cabinet: frame around the reel window -----
        hover.Add(Box(root, "UpperCabinet", new(0f, 1.30f, -0.02f), new(0.72f, 0.60f, 0.48f), body));
        Box(root, "ReelBackdrop", new(0f, 1.30f, 0.222f), new(0.62f, 0.36f, 0.006f), plastic);
        hover.Add(Box(root, "FrameTop", new(0f, 1.505f, 0.250f), new(0.66f, 0.05f, 0.06f), trim));
        hover.Add(Box(root, "FrameBottom", new(0f, 1.095f, 0.250f), new(0.66f, 0.05f, 0.06f), trim));
        hover.Add(Box(root, "FrameLeft", new(-0.32f, 1.30f, 0.250f), new(0.04f, 0.46f, 0.06f), trim));
        hover.Add(Box(root, "FrameRight", new(0.32f, 1.30f, 0.250f), new(0.04f, 0.46f, 0.06f), trim));
        Box(root, "DividerLeft", new(-0.095f, 1.30f, 0.240f), new(0.012f, 0.32f, 0.03f), dark);
        Box(root, "DividerRight", new(0.095f, 1.30f, 0.240f), new(0.012f, 0.32f, 0.03f), dark);

        // ----- Three reels: drum with the reel-strip texture wrapped around -----
        var reels = new Transform[3];
        // Reels sit at x -0.19, 0 and 0.19, so the dividers at ±0.095 fall exactly between them.
        // Every reel shares the cached mesh and material and casts no shadow.
        for (var i = 0; i < 3; i++)
        {
            var reelObj = new GameObject($"Reel{i}");
            reelObj.transform.SetParent(root.transform, false);
            reelObj.transform.localPosition = new(-0.19f + i * 0.19f, 1.30f, 0.115f);
            reelObj.AddComponent<MeshFilter>().sharedMesh = ReelMesh;
            var renderer = reelObj.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = ReelMaterial;
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            reels[i] = reelObj.transform;
        }

        // Payline: thin red strip across the reels.
        var payline = Box(root, "Payline", new(0f, 1.30f, 0.252f), new(0.6f, 0.006f, 0.004f), red);
        payline.shadowCastingMode = ShadowCastingMode.Off;

        // ----- Display panel under the sign: recessed glass behind TMP messages -----
        Box(root, "DisplayHousing", new(0f, 1.645f, 0.19f), new(0.64f, 0.12f, 0.06f), trim);
        Box(root, "DisplayPanel", new(0f, 1.645f, 0.222f), new(0.58f, 0.09f, 0.004f), dark);

        // ----- Marquee with sign panel and cap -----
        hover.Add(Box(root, "Marquee", new(0f, 1.86f, -0.02f), new(0.84f, 0.30f, 0.42f), trim));
        Box(root, "MarqueePanel", new(0f, 1.86f, 0.192f), new(0.74f, 0.22f, 0.006f), plastic);
        Box(root, "MarqueeCap", new(0f, 2.02f, -0.02f), new(0.88f, 0.04f, 0.46f), body);

        // ----- Marquee lamps: one row top, one row bottom, one lamp on each side -----
        var lamps = new List<Renderer>();
        // Fourteen lamps go into the list in this order: the top row left to right at x -0.36,
        // -0.216, -0.072, 0.072, 0.216, 0.36, then the bottom row right to left, then the left and
        // right side lamps. Attach passes this order on as Lights.
        for (var i = 0; i < 6; i++)
        {
            var x = -0.36f + i * 0.144f;
            lamps.Add(Sphere(root, $"LampTop{i}", new(x, 1.985f, 0.20f), 0.045f, lampOff));
        }
        for (var i = 0; i < 6; i++)
        {
            var x = 0.36f - i * 0.144f;
            lamps.Add(Sphere(root, $"LampBottom{i}", new(x, 1.735f, 0.20f), 0.045f, lampOff));
        }
        lamps.Add(Sphere(root, "LampLeft", new(-0.40f, 1.86f, 0.20f), 0.045f, lampOff));
        lamps.Add(Sphere(root, "LampRight", new(0.40f, 1.86f, 0.20f), 0.045f, lampOff));

        // ----- Lever: chrome housing on the right side, pivoting arm with red knob -----
        Cylinder(root, "LeverHousing", new(0.39f, 1.35f, 0f), Quaternion.Euler(0f, 0f, 90f), new(0.07f, 0.035f, 0.07f), chrome);
        // The pivot is an empty object at the lever hinge, with arm and knob as children, so
        // rotating it about local x swings the whole lever. It starts at
        // SlotMachine.LeverIdleAngle.
        var pivotObj = new GameObject("LeverPivot");
        pivotObj.transform.SetParent(root.transform, false);
        pivotObj.transform.localPosition = new(0.445f, 1.35f, 0f);
        pivotObj.transform.localRotation = Quaternion.Euler(SlotMachine.LeverIdleAngle, 0f, 0f);
        // Unity's cylinder primitive is 2 units tall, so a y scale of 0.17 gives a 0.34 arm
        // centered at 0.17. The arm runs from the pivot to 0.34, and the knob centered at 0.36
        // caps its end.
        Cylinder(pivotObj, "LeverArm", new(0f, 0.17f, 0f), Quaternion.identity, new(0.024f, 0.17f, 0.024f), chrome);
        Sphere(pivotObj, "LeverKnob", new(0f, 0.36f, 0f), 0.10f, red);

        var machine = Attach(root, id, tier, reels, pivotObj.transform, lamps.ToArray(),
            lampOff, lampOn, lampBright, hover.ToArray(), glow);
        machine.Initialize();
        return machine;
    }

    /// <summary>
    /// The cube and sphere primitives measure 1 unit, so size and diameter map directly to local
    /// dimensions.
    /// </summary>
    static Renderer Box(GameObject parent, string name, Vector3 localPos, Vector3 size, Material material)
        => Place(GameObject.CreatePrimitive(PrimitiveType.Cube), parent, name, localPos, Quaternion.identity, size, material);

    static Renderer Cylinder(GameObject parent, string name, Vector3 localPos, Quaternion localRot, Vector3 scale, Material material)
        => Place(GameObject.CreatePrimitive(PrimitiveType.Cylinder), parent, name, localPos, localRot, scale, material);

    static Renderer Sphere(GameObject parent, string name, Vector3 localPos, float diameter, Material material)
        => Place(GameObject.CreatePrimitive(PrimitiveType.Sphere), parent, name, localPos, Quaternion.identity, Vector3.one * diameter, material);

    /// <summary>
    /// Parents with worldPositionStays false so the given values apply relative to the parent; the
    /// part inherits the parent's layer.
    /// </summary>
    static Renderer Place(GameObject go, GameObject parent, string name, Vector3 localPos, Quaternion localRot, Vector3 scale, Material material)
    {
        // Decorative meshes must not block the player or steal interaction rays.
        var col = go.GetComponent<Collider>();
        if (col != null) Object.Destroy(col);
        go.name = name;
        go.layer = parent.layer;
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPos;
        go.transform.localRotation = localRot;
        go.transform.localScale = scale;
        var renderer = go.GetComponent<Renderer>();
        renderer.sharedMaterial = material;
        return renderer;
    }

    /// <summary>
    /// TextMeshPro with auto-size, facing the player at the front of the machine.
    /// World size = local size x 0.01.
    /// </summary>
    static TMP_Text Text(GameObject parent, string name, Vector3 localPos,
        float widthCm, float heightCm, float minSize, float maxSize, Color color)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPos;
        go.transform.localRotation = Quaternion.Euler(0f, 180f, 0f); // glyph front toward the player (-z)
        go.transform.localScale = Vector3.one * 0.01f;
        // If adding or configuring TextMeshPro throws, the object is destroyed and null is
        // returned, so the matching text field on SlotMachine ends up null.
        try
        {
            var tmp = go.AddComponent<TextMeshPro>();
            var font = Fonts.Font;
            if (font != null) tmp.font = font;
            tmp.rectTransform.sizeDelta = new Vector2(widthCm, heightCm);
            tmp.alignment = TextAlignmentOptions.Center;
            // Auto-size shrinks the text from maxSize down to minSize to fit the box, and anything
            // still too long is cut off.
            tmp.enableAutoSizing = true;
            tmp.fontSizeMin = minSize;
            tmp.fontSizeMax = maxSize;
            tmp.fontSize = maxSize;
            tmp.color = color;
            tmp.textWrappingMode = TextWrappingModes.Normal;
            tmp.overflowMode = TextOverflowModes.Truncate;
            tmp.characterSpacing = 2f;
            tmp.text = "";
            return tmp;
        }
        catch (Exception e)
        {
            CasinoLog.Warning($"[Slots.Builder] Text '{name}' konnte nicht angelegt werden: {e.Message}");
            Object.Destroy(go);
            return null;
        }
    }

    /// <summary>
    /// Caches the first shader found, in the order URP Lit, Simple Lit, Unlit, then the built-in
    /// Standard shader. If none exists the field stays null and the search repeats on the next
    /// access.
    /// </summary>
    static Shader LitShader
    {
        get
        {
            if (_litShader != null) return _litShader;
            _litShader = Shader.Find("Universal Render Pipeline/Lit")
                         ?? Shader.Find("Universal Render Pipeline/Simple Lit")
                         ?? Shader.Find("Universal Render Pipeline/Unlit")
                         ?? Shader.Find("Standard");
            CasinoLog.Debug($"[Slots.Builder] Shader: {(_litShader != null ? _litShader.name : "keiner")}");
            return _litShader;
        }
    }

    /// <summary>URP-lit material with matte/metal variation and optional emission.</summary>
    public static Material Lit(Color color, float metallic, float smoothness, Color? emission = null)
    {
        // Every call creates a new material. Color and smoothness are written under both URP and
        // built-in property names so either shader picks them up.
        var mat = new Material(LitShader);
        mat.SetColor("_BaseColor", color);
        mat.SetColor("_Color", color);
        mat.SetFloat("_Metallic", metallic);
        mat.SetFloat("_Smoothness", smoothness);
        mat.SetFloat("_Glossiness", smoothness); // built-in standard naming
        if (emission.HasValue)
        {
            mat.EnableKeyword("_EMISSION");
            // Marks the emission as realtime so it can feed realtime global illumination.
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
            mat.SetColor("_EmissionColor", emission.Value);
        }
        return mat;
    }

    static Material ReelMaterial
    {
        get
        {
            // Built once and shared by every procedural reel on every machine. Culling is switched
            // off through the _Cull property.
            if (_reelMaterial != null) return _reelMaterial;
            _reelMaterial = Lit(Color.white, 0f, 0.35f);
            _reelMaterial.SetInt("_Cull", (int)CullMode.Off); // drum visible from both sides
            _reelMaterial.SetTexture("_BaseMap", SlotTextures.ReelStrip);
            _reelMaterial.SetTexture("_MainTex", SlotTextures.ReelStrip);
            _reelMaterial.mainTexture = SlotTextures.ReelStrip;
            return _reelMaterial;
        }
    }

    /// <summary>
    /// An open drum around the local x axis with no end caps, built once and cached.
    /// </summary>
    static Mesh ReelMesh
    {
        get
        {
            if (_reelMesh != null) return _reelMesh;
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();
            const float halfWidth = ReelWidth / 2f;
            // i runs up to ReelSegments inclusive, so the first and last rings coincide at 0 and
            // 360 degrees. This duplicate seam lets v run from 1 down to 0 without wrapping, and
            // the 73 rings give 146 vertices.
            for (var i = 0; i <= ReelSegments; i++)
            {
                var t = (float)i / ReelSegments;
                var angle = t * Mathf.PI * 2f; // 360 deg drum
                // Points lie in the y-z plane around the x axis; at t = 0.25 (90 degrees), the
                // outward direction is (0, 0, 1), which puts the vertex at z = 0.13.
                var outward = new Vector3(0f, Mathf.Cos(angle), Mathf.Sin(angle));
                verts.Add(new Vector3(-halfWidth, outward.y * ReelRadius, outward.z * ReelRadius));
                verts.Add(new Vector3(halfWidth, outward.y * ReelRadius, outward.z * ReelRadius));
                norms.Add(outward);
                norms.Add(outward);
                // The -halfWidth vertex gets u = 1 and the +halfWidth vertex u = 0, while v falls
                // as the angle grows.
                uvs.Add(new Vector2(1f, 1f - t));
                uvs.Add(new Vector2(0f, 1f - t));
                // Each of the 72 segments adds one quad from vertices v to v+3 as two triangles,
                // with even indices on one edge and odd on the other, for 144 triangles.
                if (i < ReelSegments)
                {
                    var v = i * 2;
                    tris.Add(v); tris.Add(v + 2); tris.Add(v + 1);
                    tris.Add(v + 1); tris.Add(v + 2); tris.Add(v + 3);
                }
            }
            var mesh = new Mesh { name = "PeakCasinoSlots_Reel" };
            mesh.SetVertices(verts);
            mesh.SetNormals(norms);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
            _reelMesh = mesh;
            return mesh;
        }
    }
}
