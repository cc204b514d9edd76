// TableBuilder.cs - baut das Tisch-Prefab (Bundle peakroulette) an einer Position auf:
// Prototyp-Materialien gegen Tier-Materialien getauscht, Marquee-Licht aus dem Prefab
// eingefaerbt, Chip-Material aus dem Chip-Prefab uebernommen, Anker aus dem Prefab.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeakCasino.Games.Roulette
{
    /// <summary>
    /// Baut einen Tisch aus dem Prefab auf einer Position. Die Geometrie haelt der
    /// Prefab. Der Builder ordnet nur zu: Tier-Farben auf Materialien,
    /// Anker, Interaktion und den WheelInteract.
    /// </summary>
    public static class TableBuilder
    {
        /// <summary>Meter pro Spielfeld-Pixel im Prefab.</summary>
        private const float PxToM = 0.001015625f;
        /// <summary>Hoehe der Tischoberkante (Y lokal).</summary>
        private const float TableTop = 0.8f;

        /// <summary>
        /// Tier palette for the table body. Tiers 0 to 3 have their own colours, and the default
        /// branch is what tier 4 gets, since Build clamps tiers to 0..4.
        /// </summary>
        private static Color BodyColor(int tier)
        {
            switch (tier)
            {
                case 0: return new Color(0.42f, 0.3f, 0.22f);
                case 1: return new Color(0.55f, 0.36f, 0.18f);
                case 2: return new Color(0.7f, 0.72f, 0.78f);
                case 3: return new Color(0.85f, 0.65f, 0.15f);
                default: return new Color(0.12f, 0.12f, 0.16f);
            }
        }

        /// <summary>
        /// Trim palette, indexed like BodyColor. The default (tier 4) trim is a light cyan instead
        /// of a dark tone.
        /// </summary>
        private static Color TrimColor(int tier)
        {
            switch (tier)
            {
                case 0: return new Color(0.25f, 0.18f, 0.14f);
                case 1: return new Color(0.3f, 0.18f, 0.08f);
                case 2: return new Color(0.25f, 0.28f, 0.38f);
                case 3: return new Color(0.45f, 0.1f, 0.1f);
                default: return new Color(0.35f, 0.85f, 1f);
            }
        }

        /// <summary>
        /// Glow colour that drives the marquee material, the lamp states, the marquee light, the
        /// title text and the hover glow.
        /// </summary>
        private static Color GlowColor(int tier)
        {
            switch (tier)
            {
                case 0: return new Color(1f, 0.55f, 0.2f);
                case 1: return new Color(1f, 0.7f, 0.25f);
                case 2: return new Color(0.6f, 0.85f, 1f);
                case 3: return new Color(1f, 0.85f, 0.25f);
                default: return new Color(0.5f, 1f, 1f);
            }
        }

        /// <summary>
        /// Body metallic value. The trim adds 0.1, capped at 1.
        /// </summary>
        private static float Metallic(int tier)
        {
            switch (tier)
            {
                case 0: return 0.25f;
                case 1: return 0.6f;
                case 2: return 0.9f;
                case 3: return 0.9f;
                default: return 0.7f;
            }
        }

        /// <summary>
        /// Smoothness, shared by body and trim.
        /// </summary>
        private static float Smoothness(int tier)
        {
            switch (tier)
            {
                case 0: return 0.2f;
                case 1: return 0.5f;
                case 2: return 0.8f;
                case 3: return 0.85f;
                default: return 0.9f;
            }
        }

        /// <summary>Baut den Tisch. Bei Fehler bricht der Aufrufer das Spawnen ab.</summary>
        public static RouletteTable Build(int id, int tier, Vector3 position, Quaternion rotation)
        {
            // Any tier outside 0..4 is clamped, e.g. tier 7 becomes 4 and uses every default
            // branch, and tier -1 becomes 0.
            tier = Mathf.Clamp(tier, 0, 4);
            // Prefab aus dem Bundle laden und klonen.
            GameObject prefab = GameBundles.Prefab("peakroulette", "RouletteTable");
            if (prefab == null) throw new Exception("Tisch-Prefab fehlt (Bundle peakroulette nicht geladen).");
            GameObject root = UnityEngine.Object.Instantiate(prefab, position, rotation);
            root.name = $"PeakCasino_Roulette_{id}";
            // Forces the whole hierarchy onto Default. The objects created later (WheelInteract,
            // spots, highlights) copy root.layer, so they end up on the same layer.
            SetLayerRecursive(root.transform, LayerMask.NameToLayer("Default"));

            // --- Materialien und Lichter ---------------------------------------------
            // Rollenbasiert: Korpus, Rand und Marquee bekommen je eine gemeinsame
            // Instanz fuer alle Renderer dieser Rolle; Lampen werden gesammelt.
            Color glow = GlowColor(tier);

            // Materials are created lazily, one per role, on the first renderer that uses that
            // role. Every later renderer of the role gets the same instance. lampProto ends up as
            // the last M_Lamp material seen.
            Material bodyMat = null, trimMat = null, lampProto = null,
                marqueeMat = null;
            List<Renderer> hoverRenderers = new List<Renderer>();
            List<Renderer> wheelRenderers = new List<Renderer>();
            var lights = new List<Renderer>();

            foreach (Renderer r in root.GetComponentsInChildren<Renderer>(true))
            {
                // Particle renderers are skipped entirely, so they never count as hover or wheel
                // renderers either.
                if (r is ParticleSystemRenderer) continue; // FX-Renderer behalten ihr Material
                Material[] shared = r.sharedMaterials;
                bool changed = false;
                for (int i = 0; i < shared.Length; i++)
                {
                    Material mat = shared[i];
                    if (mat == null) continue;
                    // Matched by exact material name on shared materials; any other name is left
                    // alone.
                    switch (mat.name)
                    {
                        case "M_Body":
                            if (bodyMat == null) bodyMat = PeakStyle.Styled(
                                $"Body_{tier}", mat, BodyColor(tier), Smoothness(tier), Metallic(tier));
                            // Written into the copied array; the renderer only gets the array back
                            // below if something changed.
                            shared[i] = bodyMat; changed = true;
                            hoverRenderers.Add(r); // Korpus hebt sich beim Hover gemeinsam mit dem Rand
                            break;
                        case "M_Trim":
                            if (trimMat == null) trimMat = PeakStyle.Styled(
                                $"Trim_{tier}", mat, TrimColor(tier), Smoothness(tier), Mathf.Min(1f, Metallic(tier) + 0.1f));
                            shared[i] = trimMat; changed = true;
                            hoverRenderers.Add(r); // Rand hebt sich beim Hover
                            break;
                        case "M_Lamp":
                            lampProto = mat;
                            // Only renderers whose name starts with "Lamp_" become switchable
                            // lights. Other M_Lamp users keep their material but still supply the
                            // lamp prototype.
                            if (r.name.StartsWith("Lamp_", StringComparison.Ordinal)) lights.Add(r);
                            break;
                        case "M_Marquee":
                            // Emission equals the base colour, so the marquee shows the tier glow
                            // at full strength.
                            if (marqueeMat == null) marqueeMat = Emissive(mat, glow, glow);
                            shared[i] = marqueeMat; changed = true;
                            break;
                        // andere Materialien bleiben unveraendert
                    }
                }
                // Assigning the whole array is needed, because changing elements of the copy
                // returned by sharedMaterials does not reach the renderer.
                if (changed) r.sharedMaterials = shared;
                // The wheel hover set is chosen by renderer name, independent of materials, and
                // later handed to WheelInteract.
                if (r.name == "Bowl" || r.name == "BowlSlope" || r.name == "WheelHead") wheelRenderers.Add(r);
            }

            // Chip-Material aus dem Chip-Prefab
            Material chipMat = null;
            GameObject chipPrefab = GameBundles.Prefab("peakroulette", "Chip");
            // The chip material stays null if the chip prefab is missing or has no renderer with
            // M_Chip.
            if (chipPrefab != null)
                foreach (var rr in chipPrefab.GetComponentsInChildren<Renderer>(true))
                    if (rr.sharedMaterial != null && rr.sharedMaterial.name == "M_Chip") { chipMat = rr.sharedMaterial; break; }

            // Without any M_Lamp in the prefab, a plain URP Lit material serves as the prototype
            // for the three lamp states.
            Material lampProtoMat = lampProto != null
                ? lampProto : new Material(Shader.Find("Universal Render Pipeline/Lit"));
            // Three lamp states, all copies of the prototype. Example for tier 0, glow (1, 0.55,
            // 0.2): off has base (0.35, 0.1925, 0.07) with emission at 0.15 times glow; on has
            // base glow with 1.6 times emission; bright has a white base with 4 times emission.
            Material lampOff = Emissive(lampProtoMat, glow * 0.35f, glow * 0.15f);
            Material lampOn = Emissive(lampProtoMat, glow, glow * 1.6f);
            Material lampBright = Emissive(lampProtoMat, Color.white, glow * 4f);
            // Every collected lamp starts in the off state.
            foreach (Renderer l in lights) l.sharedMaterial = lampOff;

            // Marquee-Licht aus dem Prefab in der Tierfarbe
            Light marqueeLight = root.GetComponentInChildren<Light>(true);
            if (marqueeLight != null) marqueeLight.color = glow;

            // --- Anker und Komponenten ------------------------------------------------
            RouletteTable table = root.AddComponent<RouletteTable>();
            table.Id = id;
            table.Tier = tier;
            // Require throws on a missing path, which ends the build with an exception for the
            // caller.
            table.WheelPivot = Require(root, "WheelPivot");
            table.BallPivot = Require(root, "BallPivot");
            table.Ball = Require(root, "BallPivot/Ball");
            // Transform.Find returns null when the path is absent, so Dolly may be null.
            table.Dolly = root.transform.Find("Dolly"); // optional
            table.ChipPrefab = chipPrefab;
            table.ChipMaterial = chipMat;
            table.Lights = lights.ToArray();
            table.LightOff = lampOff;
            table.LightOn = lampOn;
            table.LightBright = lampBright;
            table.MarqueeLight = marqueeLight;

            // Hover-Helligkeit der Prefab-Renderer (Korpus + Rand)
            table.HoverRenderers = hoverRenderers.ToArray();
            table.HoverGlow = glow;

            // FX je Effektgruppe aus dem Prefab; fehlende bleiben null.
            table.FxCoins = FindFx(root, "FX_Coins");
            table.FxLose = FindFx(root, "FX_Lose");
            table.FxBallDrop = FindFx(root, "FX_BallDrop");
            table.FxConfetti = FindFx(root, "FX_Confetti");
            table.FxRays = FindFx(root, "FX_Rays");
            table.FxSparkle = FindFx(root, "FX_Sparkle");

            // A byte counter covers keys 0..48. Keys without a matching transform are skipped, so
            // only the anchors found get spots further down.
            for (byte k = 0; k <= 48; k++) // 49 Anker
            {
                Transform anchor = root.transform.Find(RouletteRules.AnchorName(k));
                if (anchor != null) table.Anchors[k] = anchor;
            }

            // Texte: TMP an den Prefab-Ankern.
            Transform titleAnchor = Require(root, "TitleAnchor");
            Transform messageAnchor = Require(root, "MessageAnchor");
            // Sizes are in text units at the 0.01 scale set in Text. The title is 70 × 20, which
            // is 0.7 m × 0.2 m, auto-sized 40 to 120, in the glow colour. The message is 56 × 8
            // with sizes 20 to 60. Either may be null if TMP setup fails.
            table.TitleText = Text(root, "TitleText", titleAnchor.localPosition, 70f, 20f, 40f, 120f, glow);
            table.MessageText = Text(root, "MessageText", messageAnchor.localPosition, 56f, 8f, 20f, 60f, new Color(1f, 0.85f, 0.4f));

            // Kollider des Tischs bis zur Oberkante
            BoxCollider tableCollider = root.AddComponent<BoxCollider>();
            // The box runs from the floor to the table top: the centre at half of 0.8 (0.4 m) and
            // the height 0.8, so the collider's bottom sits at the root's origin.
            tableCollider.center = new Vector3(0f, TableTop / 2f, 0f);
            tableCollider.size = new Vector3(2.46f, TableTop, 1.1f);

            // Interaktion am Rad: eigener Kollider, nicht am drehenden Pivot
            GameObject wheelInteract = new GameObject("WheelInteract");
            wheelInteract.transform.SetParent(root.transform, false);
            // Same horizontal spot as the loop audio (x 0.68), about where the wheel sits.
            wheelInteract.transform.localPosition = new Vector3(0.68f, 0.98f, 0f);
            wheelInteract.layer = root.layer; // Outliner liest die Layer-Maske: sonst bleibt der Hover aus
            BoxCollider wc = wheelInteract.AddComponent<BoxCollider>();
            wc.size = new Vector3(0.92f, 0.36f, 0.92f);
            WheelInteract wi = wheelInteract.AddComponent<WheelInteract>();
            wi.Table = table;
            wi.HoverRenderers = wheelRenderers.ToArray();

            // Felder: ein Spot je Anker mit Collider und Highlight.
            foreach (var kv in table.Anchors) BuildSpot(root, table, kv.Key, kv.Value);

            // Audio: 3D-Source am Tisch
            AudioSource tableAudio = root.AddComponent<AudioSource>();
            // Fully 3D table sound with linear fade from 2 m to 16 m. Doppler is off, so a moving
            // listener does not shift the pitch.
            tableAudio.spatialBlend = 1f;
            tableAudio.rolloffMode = AudioRolloffMode.Linear;
            tableAudio.minDistance = 2f;
            tableAudio.maxDistance = 16f;
            tableAudio.playOnAwake = false;
            tableAudio.dopplerLevel = 0f;
            table.Audio = tableAudio;

            // Loop-Source am Rad
            GameObject loopObj = new GameObject("LoopAudio");
            loopObj.transform.SetParent(root.transform, false);
            loopObj.transform.localPosition = new Vector3(0.68f, 0.95f, 0f);
            // Looping wheel sound at the wheel position, fading linearly from 1.5 m to 12 m, at
            // 0.6 volume.
            AudioSource loopAudio = loopObj.AddComponent<AudioSource>();
            loopAudio.spatialBlend = 1f;
            loopAudio.rolloffMode = AudioRolloffMode.Linear;
            loopAudio.minDistance = 1.5f;
            loopAudio.maxDistance = 12f;
            loopAudio.playOnAwake = false;
            loopAudio.loop = true;
            loopAudio.volume = 0.6f;
            loopAudio.dopplerLevel = 0f;
            table.LoopAudio = loopAudio;

            GameObject ambientObj = new GameObject("AmbientAudio");
            ambientObj.transform.SetParent(root.transform, false);
            ambientObj.transform.localPosition = new Vector3(0f, 1.9f, -0.4f);
            AudioSource ambient = ambientObj.AddComponent<AudioSource>();
            ambient.spatialBlend = 1f;
            ambient.rolloffMode = AudioRolloffMode.Custom;
            ambient.minDistance = 1f;
            ambient.maxDistance = 10f;
            // Custom rolloff over distance scaled to maxDistance: full volume at the source, 0.22
            // at 4 m, and silent at 10 m.
            ambient.SetCustomCurve(AudioSourceCurveType.CustomRolloff, new AnimationCurve(
                new Keyframe(0f, 1f), new Keyframe(0.12f, 0.6f), new Keyframe(0.4f, 0.22f),
                new Keyframe(0.75f, 0.06f), new Keyframe(1f, 0f)));
            ambient.playOnAwake = false;
            ambient.loop = true;
            // Starts silent; it can only be heard once its volume is raised.
            ambient.volume = 0f;
            ambient.dopplerLevel = 0f;
            ambient.spread = 20f;
            table.AmbientAudio = ambient;

            // All three sources are routed the same way before the table starts.
            RouletteAudio.Route(tableAudio);
            RouletteAudio.Route(loopAudio);
            RouletteAudio.Route(ambient);

            // Called last, after every reference the table uses has been assigned.
            table.Initialize();
            return table;
        }

        // Feldgroesse je Anker in Spielfeld-Pixeln, umgerechnet mit PxToM.
        private static Vector2 SpotSize(byte key)
        {
            // Spot footprints in field pixels times PxToM. Zero is 90 × 300 px (0.0914 × 0.3047
            // m). Keys 1 to 36 are 80 × 100 (0.0813 × 0.1016 m). Keys 46 to 48 are 90 × 100, keys
            // 43 to 45 are 320 × 70 (0.325 × 0.0711 m), and keys 37 to 42 fall through to 160 ×
            // 70. The ≥ 46 test must come before ≥ 43.
            if (key == 0) return new Vector2(90f, 300f) * PxToM;            // Zero
            if (key <= 36) return new Vector2(80f, 100f) * PxToM;           // Zahlen 1-36
            if (key >= 46) return new Vector2(90f, 100f) * PxToM;
            if (key >= 43) return new Vector2(320f, 70f) * PxToM;
            return new Vector2(160f, 70f) * PxToM;
        }

        private static void BuildSpot(GameObject root, RouletteTable table, byte key, Transform anchor)
        {
            Vector2 size = SpotSize(key);
            GameObject spot = new GameObject("Spot_" + RouletteRules.AnchorName(key));
            spot.transform.SetParent(root.transform, false);
            // The collider centre sits at 0.815, so its 0.03 m height spans 0.80 to 0.83, just
            // above the table top.
            spot.transform.localPosition = new Vector3(anchor.localPosition.x, 0.815f, anchor.localPosition.z);
            spot.layer = root.layer; // Outliner liest die Layer-Maske: sonst bleibt der Hover aus
            BoxCollider bc = spot.AddComponent<BoxCollider>();
            bc.size = new Vector3(size.x, 0.03f, size.y);
            BetSpot bs = spot.AddComponent<BetSpot>();
            bs.Table = table;
            bs.Key = key;

            // Highlight flach über dem Feld
            GameObject hi = GameObject.CreatePrimitive(PrimitiveType.Cube);
            hi.name = "Highlight";
            Collider col = hi.GetComponent<Collider>();
            // The primitive's own collider is removed so it can't compete with the spot collider
            // for raycasts. Object.Destroy takes effect at the end of the frame.
            if (col != null) UnityEngine.Object.Destroy(col);
            hi.transform.SetParent(root.transform, false);
            // At 0.809 with a thickness of 0.003, the highlight spans about 0.8075 to 0.8105,
            // resting on the felt inside the spot collider.
            hi.transform.localPosition = new Vector3(anchor.localPosition.x, 0.809f, anchor.localPosition.z);
            hi.transform.localScale = new Vector3(size.x, 0.003f, size.y);
            hi.layer = root.layer;
            Renderer r = hi.GetComponent<Renderer>();
            // One static material is shared by every highlight of every table.
            r.sharedMaterial = HighlightMaterial();
            // kein Schatten
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // Starts hidden; the BetSpot receives the reference to toggle it.
            hi.SetActive(false);
            bs.Highlight = hi;
        }

        private static Material _highlightMaterial;

        /// <summary>Transparentes Unlit-Highlight für Spielfelder.</summary>
        private static Material HighlightMaterial()
        {
            // Created once and cached statically for all later tables.
            if (_highlightMaterial != null) return _highlightMaterial;
            // Shader.Find returns null for a missing shader, which triggers the fallback to Lit.
            Shader sh = Shader.Find("Universal Render Pipeline/Unlit")
                        ?? Shader.Find("Universal Render Pipeline/Lit");
            Material hm = new Material(sh) { name = "PeakCasino_Roulette_Highlight" };
            // The alpha of 0.45 only shows because of the transparent settings below.
            Color glow = new Color(1f, 0.9f, 0.3f, 0.45f);
            hm.SetColor("_BaseColor", glow);
            hm.SetColor("_Color", glow);
            // URP transparent setup: alpha blending (_Blend 0), no depth writes, SrcAlpha and
            // OneMinusSrcAlpha, the transparent render queue 3000 and the surface keyword. With
            // any of these missing, the overlay draws opaque or sorts wrongly.
            hm.SetFloat("_Surface", 1f); // Transparent
            hm.SetFloat("_Blend", 0f);
            hm.SetFloat("_ZWrite", 0f);
            hm.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            hm.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            hm.SetOverrideTag("RenderType", "Transparent");
            hm.renderQueue = 3000;
            hm.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            _highlightMaterial = hm;
            return hm;
        }

        private static Transform Require(GameObject root, string path)
        {
            // Paths may be nested, e.g. "BallPivot/Ball", and are resolved relative to the root.
            Transform t = root.transform.Find(path);
            if (t == null) throw new Exception($"'{path}' fehlt im Prefab");
            return t;
        }

        /// <summary>FX-Nachfahr des Tisch-Roots; null wenn im Prefab nicht vorhanden.</summary>
        private static ParticleSystem FindFx(GameObject root, string name)
        {
            Transform t = root.transform.Find(name);
            // Null if the transform is missing or has no ParticleSystem on it.
            return t != null ? t.GetComponent<ParticleSystem>() : null;
        }

        /// <summary>Emissive Kopie eines Prototyp-Materials (URP Lit).</summary>
        private static Material Emissive(Material proto, Color color, Color emission)
        {
            // Copies the prototype so that changes stay off the shared asset. Both _BaseColor and
            // _Color are set to cover both property names, and _EMISSION must be enabled for
            // _EmissionColor to light up.
            Material m = new Material(proto);
            m.SetColor("_BaseColor", color);
            m.SetColor("_Color", color);
            m.EnableKeyword("_EMISSION");
            m.SetColor("_EmissionColor", emission);
            return m;
        }

        /// <summary>
        /// Depth-first over every descendant, inactive ones included.
        /// </summary>
        private static void SetLayerRecursive(Transform t, int layer)
        {
            t.gameObject.layer = layer;
            for (int i = 0; i < t.childCount; i++) SetLayerRecursive(t.GetChild(i), layer);
        }

        /// <summary>TMP-Text am Tisch, 180 Grad um Y gedreht; null bei Fehler.</summary>
        private static TMPro.TMP_Text Text(GameObject parent, string name, Vector3 localPos, float widthCm, float heightCm, float minSize, float maxSize, Color color)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPos;
            // Turned 180° about Y relative to the root. The 0.01 scale makes one sizeDelta unit
            // one centimetre.
            go.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            go.transform.localScale = Vector3.one * 0.01f;
            try
            {
                TMPro.TextMeshPro tmp = go.AddComponent<TMPro.TextMeshPro>();
                TMPro.TMP_FontAsset f = Fonts.Font;
                if (f != null) tmp.font = f;
                tmp.rectTransform.sizeDelta = new Vector2(widthCm, heightCm);
                tmp.alignment = TMPro.TextAlignmentOptions.Center;
                tmp.enableAutoSizing = true;
                tmp.fontSizeMin = minSize;
                tmp.fontSizeMax = maxSize;
                // Starts at the maximum size; auto-sizing shrinks it down to fontSizeMin to fit
                // the box, and anything still too large is truncated.
                tmp.fontSize = maxSize;
                tmp.color = color;
                tmp.textWrappingMode = TMPro.TextWrappingModes.Normal;
                tmp.overflowMode = TMPro.TextOverflowModes.Truncate;
                tmp.characterSpacing = 2f;
                tmp.text = "";
                return tmp;
            }
            catch (Exception ex)
            {
                // On failure the half-built object is destroyed and null is returned, so TitleText
                // or MessageText may be null.
                CasinoLog.Warning($"[Roulette/Builder] Text '{name}' konnte nicht angelegt werden: {ex.Message}");
                UnityEngine.Object.Destroy(go);
                return null;
            }
        }
    }
}
