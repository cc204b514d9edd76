/*
 * Gives each NPC body a repeatable set of skin, hair and shirt colours derived from an integer
 * seed. Apply draws the three palette picks and a tint roll from one seeded random sequence, then
 * walks every skinned mesh renderer, including inactive ones. It writes _BaseColor through a
 * per-slot property block, and only on slots whose shared material is named exactly Skin, Hair or
 * Shirt. The string arrays list the body model names for guests and for staff.
 */
using UnityEngine;

namespace PeakCasino.Npcs
{
    /// <summary>
    /// NPC look. A seeded random pick of skin, hair and shirt colour per body
    /// tints the material slots matched by NAME ("Skin"/"Hair"/"Shirt"); every
    /// other material keeps the asset's own look. Colours go through a property
    /// block per renderer slot, so the shared materials stay untouched. The
    /// shirt is tinted only when clothes tinting is asked for and the seed is
    /// lucky.
    /// </summary>
    public static class NpcLook
    {
        /// Body models used for casino guests.
        public static readonly string[] Guests =
        {
            "Casual_Male", "Casual_Female",
            "Casual2_Male", "Casual2_Female",
            "Casual3_Male", "Casual3_Female",
            "Casual_Bald",
            "OldClassy_Male", "OldClassy_Female",
            "Cowboy_Male", "Cowboy_Female",
            "Kimono_Female",
            "Suit_Male", "Suit_Female",
        };
        /// <summary>
        /// Staff use only these two models, which also appear in the guest list.
        /// </summary>
        public static readonly string[] Staff = { "Suit_Male", "Suit_Female" };

        // Fixed palettes, so a casino scene never shows a sick-green NPC.
        public static readonly Color[] SkinTones =
        {
            new Color(1f,     0.86f, 0.74f),
            new Color(0.96f,  0.78f, 0.64f),
            new Color(0.9f,   0.7f,  0.55f),
            new Color(0.8f,   0.6f,  0.44f),
            new Color(0.7f,   0.5f,  0.36f),
            new Color(0.58f,  0.4f,  0.28f),
            new Color(0.45f,  0.3f,  0.2f),
            new Color(0.33f,  0.22f, 0.15f),
        };
        public static readonly Color[] HairColors =
        {
            new Color(0.10f, 0.07f, 0.05f),
            new Color(0.28f, 0.17f, 0.09f),
            new Color(0.50f, 0.32f, 0.16f),
            new Color(0.85f, 0.70f, 0.40f),
            new Color(0.60f, 0.20f, 0.10f),
            new Color(0.75f, 0.75f, 0.75f),
            new Color(0.20f, 0.20f, 0.22f),
        };
        public static readonly Color[] ShirtColors =
        {
            new Color(0.75f, 0.15f, 0.20f),
            new Color(0.20f, 0.35f, 0.70f),
            new Color(0.15f, 0.50f, 0.35f),
            new Color(0.85f, 0.75f, 0.30f),
            new Color(0.55f, 0.30f, 0.65f),
            new Color(0.90f, 0.90f, 0.88f),
            new Color(0.15f, 0.15f, 0.18f),
            new Color(0.95f, 0.55f, 0.25f),
        };

        public static void Apply(GameObject body, int seed, bool tintClothes)
        {
            // The same seed always gives the same sequence, and so the same look. The order of the
            // four draws below is part of that mapping: reordering them changes the look for every
            // seed.
            var rng = new System.Random(seed * 7919 + 17);
            var skin  = SkinTones[rng.Next(SkinTones.Length)];
            var hair  = HairColors[rng.Next(HairColors.Length)];
            var shirt = ShirtColors[rng.Next(ShirtColors.Length)];
            // The shirt is tinted in about 60% of seeds, and only when tintClothes is set; the
            // shirt colour is still drawn either way, so the draw order stays fixed.
            bool tint = tintClothes && rng.NextDouble() < 0.6;
            foreach (var smr in body.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                // Names are read from the shared materials, and index i addresses the same submesh
                // slot in SetPropertyBlock.
                var mats = smr.sharedMaterials;
                for (int i = 0; i < mats.Length; i++)
                {
                    // Empty material slots are skipped.
                    if (mats[i] == null) continue;
                    Color? color = mats[i].name switch
                    {
                        "Skin"  => skin,
                        "Hair"  => hair,
                        "Shirt" => tint ? shirt : (Color?)null,
                        _       => null,
                    };
                    // Materials with any other name, and the shirt when tint is off, keep their
                    // asset colour.
                    if (color == null) continue;
                    // A new block per slot holds only _BaseColor, so any block already on that
                    // slot is replaced.
                    var block = new MaterialPropertyBlock();
                    block.SetColor("_BaseColor", color.Value);
                    smr.SetPropertyBlock(block, i);
                }
            }
        }
    }
}
