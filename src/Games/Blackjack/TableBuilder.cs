/*
 * Turns the blackjack table prefab from the peakblackjack bundle into a working table. Build
 * instantiates the prefab, clamps the tier and hands the instance to Assemble, destroying it again
 * if assembly throws. Assemble recolours the prefab's named materials with TableTier values,
 * derives the lamp materials, adds text, click boxes, highlight slabs and audio sources, fills the
 * fields of the BlackjackTable component, and calls its Initialize last. The highlight material is
 * built once and shared by every table. TableTier maps tiers 0 to 4 to colours and surface values,
 * with 4 as VIP.
 */
using PeakCasino.Games.Blackjack.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace PeakCasino.Games.Blackjack
{
    /// <summary>
    /// Baut eine Instanz des Blackjack-Tisch-Prefabs auf und faerbt sie nach Tisch-Stufe ein.
    /// </summary>
    internal static class TableBuilder
    {
        /// <summary>
        /// Bundle name passed to GameBundles.Prefab for the table, chip and card prefabs.
        /// </summary>
        private const string Bundle = "peakblackjack";
        /// <summary>
        /// Height of the table surface in local units. Colliders, highlights and the shoe, dealer
        /// and ambient positions are all placed relative to it.
        /// </summary>
        private const float TableTop = 0.8f;

        /// <summary>
        /// Created lazily by HighlightMaterial and reused for all highlight slabs of all tables.
        /// </summary>
        private static Material _highlightMaterial;

        /// <summary>
        /// Returns a fully wired table, or throws: either when the prefab is not available or when
        /// a required child is missing.
        /// </summary>
        public static BlackjackTable Build(int id, int tier, Vector3 position, Quaternion rotation)
        {
            var prefab = GameBundles.Prefab(Bundle, "BlackjackTable");
            if (prefab == null)
            {
                throw new System.Exception("Tisch-Prefab fehlt (Bundle peakblackjack nicht geladen).");
            }

            // An out-of-range tier such as 7 becomes 4 and -1 becomes 0, so the material names and
            // colours below only ever see tiers 0 to 4.
            tier = TableTier.Clamp(tier);
            var go = Object.Instantiate(prefab, position, rotation);
            // On any failure in Assemble the half-built instance is destroyed and the exception is
            // rethrown, so the scene is not left with an unusable table.
            try
            {
                return Assemble(go, id, tier);
            }
            catch
            {
                Object.Destroy(go);
                throw;
            }
        }

        private static BlackjackTable Assemble(GameObject root, int id, int tier)
        {
            // One glow colour drives the marquee, all three lamp states, the scene light and the
            // title text.
            var glow = TableTier.GlowColor(tier);
            root.name = $"PeakCasino_Blackjack_Table_{id}";
            // Moves every object of the instance, including inactive children, to the Default
            // layer. Objects created later copy root.layer so that they stay on the same layer.
            SetLayerRecursive(root.transform, LayerMask.NameToLayer("Default"));

            // Koerper- und Zierleisten-Materialien werden nach Stufe gefaerbt: jedes Material wird
            // einmal angelegt und ueberall eingesetzt, wo es vorkommt.
            Material body = null, trim = null, lamp = null, marquee = null, chipMaterial = null;
            // Lamp renderers are collected so they can be switched as a group. Shoe renderers are
            // handed to ShoeInteract for hover feedback.
            var lampRenderers = new System.Collections.Generic.List<Renderer>();
            var shoeRenderers = new System.Collections.Generic.List<Renderer>();
            foreach (var renderer in root.GetComponentsInChildren<Renderer>(true))
            {
                // Particle renderers are skipped, so the FX materials keep their prefab look.
                if (renderer is ParticleSystemRenderer)
                {
                    continue;
                }
                // Unity returns a copy of this array, so edits only take effect when the array is
                // assigned back below.
                var shared = renderer.sharedMaterials;
                var changed = false;
                for (var i = 0; i < shared.Length; i++)
                {
                    var material = shared[i];
                    if (material == null)
                    {
                        continue;
                    }
                    switch (material.name)
                    {
                        case "M_Body":
                            // The ?? creates each tinted material once per table on its first
                            // occurrence. Every later slot named M_Body gets that same instance.
                            body = body ?? PeakStyle.Styled("Body_" + tier, material,
                                TableTier.BodyColor(tier), TableTier.Smoothness(tier), TableTier.Metallic(tier));
                            shared[i] = body;
                            changed = true;
                            break;
                        case "M_Trim":
                            // Trim is 0.1 more metallic than the body, capped at 1: tier 0 gives
                            // 0.25 + 0.1 = 0.35, and tiers 2 and 3 give 0.9 + 0.1 = 1.0.
                            trim = trim ?? PeakStyle.Styled("Trim_" + tier, material,
                                TableTier.TrimColor(tier), TableTier.Smoothness(tier),
                                Mathf.Min(1f, TableTier.Metallic(tier) + 0.1f));
                            shared[i] = trim;
                            changed = true;
                            break;
                        // Lamp slots are not replaced here. The last M_Lamp seen becomes the
                        // prototype for the lamp materials, and only renderers whose name starts
                        // with "Lamp_" are switched later.
                        case "M_Lamp":
                            lamp = material;
                            if (renderer.name.StartsWith("Lamp_", System.StringComparison.Ordinal))
                            {
                                lampRenderers.Add(renderer);
                            }
                            break;
                        case "M_Marquee":
                            // The marquee uses the glow colour as both base colour and emission.
                            marquee = marquee ?? Emissive(material, glow, glow);
                            shared[i] = marquee;
                            changed = true;
                            break;
                    }
                }
                if (changed)
                {
                    renderer.sharedMaterials = shared;
                }
                // Checked for every renderer whether or not it was recoloured; the match is
                // ordinal and case-sensitive.
                if (renderer.name.StartsWith("Shoe", System.StringComparison.Ordinal))
                {
                    shoeRenderers.Add(renderer);
                }
            }

            // The chip material comes from the first renderer of the Chip prefab whose shared
            // material is named M_Chip. It stays null when there is no prefab or no match.
            var chip = GameBundles.Prefab(Bundle, "Chip");
            if (chip != null)
            {
                foreach (var renderer in chip.GetComponentsInChildren<Renderer>(true))
                {
                    if (renderer.sharedMaterial != null && renderer.sharedMaterial.name == "M_Chip")
                    {
                        chipMaterial = renderer.sharedMaterial;
                        break;
                    }
                }
            }

            // Eigene Lampen-Materialien fuer aus, an und hell, vom M_Lamp abgeleitet.
            var prototype = lamp != null ? lamp : new Material(Shader.Find("Universal Render Pipeline/Lit"));
            // For tier 0 the glow is (1, 0.55, 0.2). Off scales it by 0.35 to (0.35, 0.19, 0.07)
            // with emission times 0.15; on keeps the glow and boosts emission by 1.6; bright is
            // white with emission four times the glow.
            var lampOff = Emissive(prototype, glow * 0.35f, glow * 0.15f);
            var lampOn = Emissive(prototype, glow, glow * 1.6f);
            var lampBright = Emissive(prototype, Color.white, glow * 4f);
            foreach (var lampRenderer in lampRenderers)
            {
                // Every lamp starts in the off state.
                lampRenderer.sharedMaterial = lampOff;
            }

            // Szenenlicht in der Leuchtfarbe der Stufe.
            var sceneLight = root.GetComponentInChildren<Light>(true);
            // The scene light is optional; without one, MarqueeLight stays null.
            if (sceneLight != null)
            {
                sceneLight.color = glow;
            }

            // All fields are set before table.Initialize is called at the end of Assemble.
            var table = root.AddComponent<BlackjackTable>();
            table.Id = id;
            table.Tier = tier;
            table.ChipPrefab = chip;
            table.CardPrefab = GameBundles.Prefab(Bundle, "Card");
            table.ChipMaterial = chipMaterial;
            table.Lights = lampRenderers.ToArray();
            table.LightOff = lampOff;
            table.LightOn = lampOn;
            table.LightBright = lampBright;
            table.MarqueeLight = sceneLight;
            // Require throws for missing anchors, which makes Build destroy the instance.
            // ShoeAnchor and the FX systems are optional and may stay null.
            table.DealerHand = Require(root, "DealerHand");
            table.ShoeAnchor = root.transform.Find("ShoeAnchor");
            table.FxCoins = FindFx(root, "FX_Coins");
            table.FxLose = FindFx(root, "FX_Lose");
            table.FxDeal = FindFx(root, "FX_Deal");
            table.FxConfetti = FindFx(root, "FX_Confetti");
            table.FxRays = FindFx(root, "FX_Rays");
            table.FxSparkle = FindFx(root, "FX_Sparkle");

            // Each seat needs both a BetSpot_s and a HandSpot_s child, with indexes counting from
            // 0.
            for (var s = 0; s < BlackjackRules.Seats; s++)
            {
                table.BetSpots[s] = Require(root, $"BetSpot_{s}");
                table.HandSpots[s] = Require(root, $"HandSpot_{s}");
            }

            // Titel- und Meldungstext an ihren Ankern.
            var titleAnchor = Require(root, "TitleAnchor");
            var messageAnchor = Require(root, "MessageAnchor");
            // Text returns null if TextMeshPro setup fails, so TitleText or MessageText can be
            // null. With the 0.01 scale, 70 by 20 units become 0.7 m by 0.2 m.
            table.TitleText = Text(root, "TitleText", titleAnchor.localPosition, 70f, 20f, 40f, 120f, glow);
            table.MessageText = Text(root, "MessageText", messageAnchor.localPosition, 56f, 8f, 16f, 60f,
                new Color(1f, 0.85f, 0.4f));

            // Trefferkasten ueber den ganzen Tisch.
            var tableCollider = root.AddComponent<BoxCollider>();
            // With its centre at half height and a height of TableTop, the box spans from y 0 to
            // 0.8 over a 1.9 by 1.1 footprint.
            tableCollider.center = new Vector3(0f, TableTop * 0.5f, 0f);
            tableCollider.size = new Vector3(1.9f, TableTop, 1.1f);

            // Anklickbare Flaechen je Platz (Einsatz und Hand) und fuer den Dealer.
            for (var s = 0; s < BlackjackRules.Seats; s++)
            {
                // Spot places the click box at the anchor's x and z, but just above the table top
                // rather than at the anchor's own height.
                var betSpot = Spot(root, $"Seat_{s}_Bet", table.BetSpots[s].localPosition,
                    new Vector2(0.11f, 0.11f), out var betHighlight).AddComponent<SeatSpot>();
                betSpot.Table = table;
                betSpot.Seat = s;
                betSpot.Highlight = betHighlight;

                var handSpot = Spot(root, $"Seat_{s}_Hand", table.HandSpots[s].localPosition,
                    new Vector2(0.15f, 0.13f), out var handHighlight).AddComponent<HandSpot>();
                handSpot.Table = table;
                handSpot.Seat = s;
                handSpot.Highlight = handHighlight;
            }

            // The dealer click box sits 0.03 to the side of and 0.01 behind the dealer hand
            // anchor, spanning y 0.80 to 0.84.
            var dealerRoot = new GameObject("DealerSpot");
            dealerRoot.transform.SetParent(root.transform, false);
            dealerRoot.transform.localPosition = new Vector3(
                table.DealerHand.localPosition.x + 0.03f, TableTop + 0.02f,
                table.DealerHand.localPosition.z - 0.01f);
            dealerRoot.layer = root.layer;
            dealerRoot.AddComponent<BoxCollider>().size = new Vector3(0.26f, 0.04f, 0.16f);
            dealerRoot.AddComponent<DealerSpot>().Table = table;

            // Anklick-Flaeche fuer den Kartenschlitten.
            var shoeRoot = new GameObject("ShoeInteract");
            shoeRoot.transform.SetParent(root.transform, false);
            // This is a fixed position; it is not read from ShoeAnchor.
            shoeRoot.transform.localPosition = new Vector3(-0.62f, TableTop + 0.05f, -0.33f);
            shoeRoot.layer = root.layer;
            shoeRoot.AddComponent<BoxCollider>().size = new Vector3(0.15f, 0.12f, 0.27f);
            var shoeInteract = shoeRoot.AddComponent<ShoeInteract>();
            shoeInteract.Table = table;
            shoeInteract.HoverRenderers = shoeRenderers.ToArray();

            // Dealer-Audio am Tisch, 3D.
            var audio = root.AddComponent<AudioSource>();
            audio.spatialBlend = 1f;
            audio.rolloffMode = AudioRolloffMode.Linear;
            audio.minDistance = 2f;
            audio.maxDistance = 16f;
            audio.playOnAwake = false;
            audio.dopplerLevel = 0f;
            table.Audio = audio;

            // Leerlauf-Audio ueber dem Tisch mit eigener Abfallkurve.
            var ambientRoot = new GameObject("AmbientAudio");
            ambientRoot.transform.SetParent(root.transform, false);
            ambientRoot.transform.localPosition = new Vector3(0f, TableTop + 1.1f, -0.5f);
            var ambient = ambientRoot.AddComponent<AudioSource>();
            ambient.spatialBlend = 1f;
            ambient.rolloffMode = AudioRolloffMode.Custom;
            ambient.minDistance = 1f;
            ambient.maxDistance = 10f;
            ambient.SetCustomCurve(AudioSourceCurveType.CustomRolloff, new AnimationCurve(
                new Keyframe(0f, 1f), new Keyframe(0.12f, 0.6f), new Keyframe(0.4f, 0.22f),
                new Keyframe(0.75f, 0.06f), new Keyframe(1f, 0f)));
            ambient.playOnAwake = false;
            ambient.loop = true;
            // The loop starts silent; its volume is raised elsewhere.
            ambient.volume = 0f;
            ambient.dopplerLevel = 0f;
            ambient.spread = 20f;
            table.AmbientAudio = ambient;

            // Both sources are passed to BlackjackAudio.Route before the table initialises.
            BlackjackAudio.Route(audio);
            BlackjackAudio.Route(ambient);

            // Runs last, after every reference above has been assigned.
            table.Initialize();
            return table;
        }

        /// <summary>
        /// Anklickbare Flaeche ueber einem Platz. Gibt die Anklickflaeche zurueck; die
        /// halbdurchsichtige Markierung sitzt als eigenes Geschwister darueber und ist zunaechst aus.
        /// </summary>
        private static GameObject Spot(GameObject root, string name, Vector3 anchorLocal, Vector2 size, out GameObject highlight)
        {
            // The click box is 0.04 thick at TableTop + 0.02, so it spans y 0.80 to 0.84, just
            // above the felt.
            var go = new GameObject(name);
            go.transform.SetParent(root.transform, false);
            go.transform.localPosition = new Vector3(anchorLocal.x, TableTop + 0.02f, anchorLocal.z);
            go.layer = root.layer;
            go.AddComponent<BoxCollider>().size = new Vector3(size.x, 0.04f, size.y);

            // A flattened cube serves as the highlight. Its collider is removed so the slab cannot
            // intercept clicks meant for the spot; Object.Destroy takes effect at the end of the
            // frame.
            var quad = GameObject.CreatePrimitive(PrimitiveType.Cube);
            quad.name = name + "_Highlight";
            var unused = quad.GetComponent<Collider>();
            if (unused != null)
            {
                Object.Destroy(unused);
            }
            // The highlight is a sibling under root, not a child of the click box, so it is
            // unaffected by the box's transform. It sits 0.807 to 0.810 high, just above the
            // surface.
            quad.transform.SetParent(root.transform, false);
            quad.transform.localPosition = new Vector3(anchorLocal.x, TableTop + 0.0085f, anchorLocal.z);
            quad.transform.localScale = new Vector3(size.x, 0.003f, size.y);
            quad.layer = root.layer;
            var quadRenderer = quad.GetComponent<Renderer>();
            quadRenderer.sharedMaterial = HighlightMaterial();
            quadRenderer.shadowCastingMode = ShadowCastingMode.Off;
            quad.SetActive(false);
            highlight = quad;
            return go;
        }

        /// <summary>Halbdurchsichtiges Gelb als Schwebemarkierung unter den Flaechen.</summary>
        private static Material HighlightMaterial()
        {
            // One material instance is shared by every highlight, so changing it changes all of
            // them.
            if (_highlightMaterial != null)
            {
                return _highlightMaterial;
            }
            // Falls back to the Lit shader if Unlit is not found.
            var shader = Shader.Find("Universal Render Pipeline/Unlit")
                ?? Shader.Find("Universal Render Pipeline/Lit");
            var material = new Material(shader) { name = "PeakCasino_Blackjack_Highlight" };
            var color = new Color(1f, 0.9f, 0.3f, 0.45f);
            material.SetColor("_BaseColor", color);
            material.SetColor("_Color", color);
            // These values switch the URP material to a transparent surface with alpha blending,
            // no depth writes and render queue 3000, so the 0.45 alpha shows the table through the
            // slab.
            material.SetFloat("_Surface", 1f);
            material.SetFloat("_Blend", 0f);
            material.SetFloat("_ZWrite", 0f);
            material.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
            material.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha);
            material.SetOverrideTag("RenderType", "Transparent");
            material.renderQueue = 3000;
            material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            _highlightMaterial = material;
            return material;
        }

        /// <summary>
        /// The path is searched relative to root and may contain slashes. Throwing here aborts
        /// Assemble and triggers the cleanup in Build.
        /// </summary>
        private static Transform Require(GameObject root, string path)
        {
            var transform = root.transform.Find(path);
            if (transform == null)
            {
                throw new System.Exception($"'{path}' fehlt im Prefab");
            }
            return transform;
        }

        /// <summary>
        /// Returns null when the child is missing or has no ParticleSystem, so each FX field is
        /// optional.
        /// </summary>
        private static ParticleSystem FindFx(GameObject root, string name)
        {
            var child = root.transform.Find(name);
            return child != null ? child.GetComponent<ParticleSystem>() : null;
        }

        /// <summary>
        /// Kopie des Materials mit Grundfarbe und eingeschalteter Emission.
        /// </summary>
        private static Material Emissive(Material proto, Color color, Color emission)
        {
            // Always returns a new instance and never changes the prototype; callers keep the
            // result to avoid duplicates.
            var mat = new Material(proto);
            mat.SetColor("_BaseColor", color);
            mat.SetColor("_Color", color);
            mat.EnableKeyword("_EMISSION");
            mat.SetColor("_EmissionColor", emission);
            return mat;
        }

        /// <summary>
        /// Walks transform children, which includes inactive ones.
        /// </summary>
        private static void SetLayerRecursive(Transform t, int layer)
        {
            t.gameObject.layer = layer;
            for (var i = 0; i < t.childCount; i++)
            {
                SetLayerRecursive(t.GetChild(i), layer);
            }
        }

        /// <summary>
        /// Eigenes world-space TextMeshPro. Skalierung 1/100 richtet es am Raum (1 unit = 1 m) aus.
        /// </summary>
        private static TMP_Text Text(GameObject parent, string name, Vector3 localPos,
            float widthCm, float heightCm, float minSize, float maxSize, Color color)
        {
            // The 180-degree turn about Y makes the text face the opposite way from the anchor's
            // forward direction.
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPos;
            go.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            go.transform.localScale = Vector3.one * 0.01f;
            // On failure the object is destroyed and null returned, so the table can still be
            // built without this text.
            try
            {
                var text = go.AddComponent<TextMeshPro>();
                var font = Fonts.Font;
                if (font != null)
                {
                    text.font = font;
                }
                text.rectTransform.sizeDelta = new Vector2(widthCm, heightCm);
                text.alignment = TextAlignmentOptions.Center;
                text.enableAutoSizing = true;
                text.fontSizeMin = minSize;
                text.fontSizeMax = maxSize;
                text.fontSize = maxSize;
                text.color = color;
                text.textWrappingMode = TextWrappingModes.Normal;
                text.overflowMode = TextOverflowModes.Truncate;
                text.characterSpacing = 2f;
                text.text = "";
                return text;
            }
            catch (System.Exception e)
            {
                CasinoLog.Warning($"[Blackjack/Builder] Text '{name}' konnte nicht angelegt werden: {e.Message}");
                Object.Destroy(go);
                return null;
            }
        }
    }

    /// <summary>
    /// Farben und Materialwerte je Tisch-Stufe (0 bis 4, 4 = VIP).
    /// </summary>
    internal static class TableTier
    {
        /// <summary>
        /// The highest tier; Clamp limits every tier to the range 0 to Vip.
        /// </summary>
        public const int Vip = 4;

        public static int Clamp(int tier)
        {
            return Mathf.Clamp(tier, 0, Vip);
        }

        /// <summary>
        /// Each tier switch here uses default for tier 4, the VIP case, since Build clamps tiers
        /// before use.
        /// </summary>
        public static Color BodyColor(int tier)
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

        public static Color TrimColor(int tier)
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

        public static Color GlowColor(int tier)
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
        /// Tiers 2 and 3 share 0.9, and the trim adds 0.1 on top of these values, capped at 1.
        /// </summary>
        public static float Metallic(int tier)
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

        public static float Smoothness(int tier)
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
    }
}
