/*
 * Loads an AssetBundle embedded in the mod assembly on the first lookup and indexes its
 * GameObjects by name. Ensure runs only once. A missing resource, a null bundle or an exception
 * leaves both collections empty for the rest of the session. Each loaded prefab has its material
 * shaders replaced with same-named shaders from the game before it is stored. Get and PrefabNames
 * both trigger the load.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace PeakCasino
{
    /// <summary>
    /// The AssetBundle embedded as a resource. Holds prefabs looked up by name;
    /// their material shaders are re-resolved by name against the game on load.
    /// </summary>
    internal static class CasinoBundle
    {
        private const string ResourceName = "PeakCasino.Assets.peakcasino.bundle";

        private static AssetBundle? _bundle;
        /// <summary>
        /// Set before any work, so a failed load is never retried.
        /// </summary>
        private static bool _tried;
        /// <summary>
        /// Lookup ignores case; a later prefab with a duplicate name replaces the earlier one in
        /// the dictionary, but both names stay in Names.
        /// </summary>
        private static readonly Dictionary<string, GameObject> Prefabs =
            new Dictionary<string, GameObject>(System.StringComparer.OrdinalIgnoreCase);
        private static readonly List<string> Names = new List<string>();

        public static IReadOnlyList<string> PrefabNames { get { Ensure(); return Names; } }

        public static GameObject? Get(string name)
        {
            Ensure();
            // Returns null for an unknown name or when the bundle did not load.
            return Prefabs.TryGetValue(name, out GameObject prefab) ? prefab : null;
        }

        private static void Ensure()
        {
            if (_tried)
            {
                return;
            }
            _tried = true;
            try
            {
                using Stream? stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName);
                if (stream == null)
                {
                    CasinoLog.Warning("[Bundle] Kein eingebettetes Bundle.");
                    return;
                }
                using MemoryStream ms = new MemoryStream();
                // The whole resource is copied into memory because LoadFromMemory takes a byte
                // array.
                stream.CopyTo(ms);
                byte[] data = ms.ToArray();
                _bundle = AssetBundle.LoadFromMemory(data);
                if (_bundle == null)
                {
                    CasinoLog.Warning($"[Bundle] AssetBundle.LoadFromMemory lieferte null ({data.Length} Bytes).");
                    return;
                }
                foreach (GameObject prefab in _bundle.LoadAllAssets<GameObject>())
                {
                    RebindShaders(prefab);
                    Prefabs[prefab.name] = prefab;
                    Names.Add(prefab.name);
                }
                // Sorted ignoring case so listings have a stable order.
                Names.Sort(System.StringComparer.OrdinalIgnoreCase);
                // Integer division rounds the size down, e.g. 1500 bytes shows as 1 KB.
                CasinoLog.Info($"[Bundle] Geladen: {data.Length / 1024} KB, {Names.Count} Prefabs.");
            }
            catch (System.Exception ex)
            {
                CasinoLog.Error($"[Bundle] Laden fehlgeschlagen: {ex}");
            }
        }

        /// <summary>AssetBundle shader references may not match the game's shaders;
        /// reassign each to the game's shader of the same name where one is found.</summary>
        private static void RebindShaders(GameObject prefab)
        {
            // The true argument includes inactive child renderers.
            foreach (Renderer r in prefab.GetComponentsInChildren<Renderer>(true))
            {
                foreach (Material m in r.sharedMaterials)
                {
                    if (m == null || m.shader == null)
                    {
                        continue;
                    }
                    // The shared material is changed, so every instance of the prefab gets the
                    // game's shader; a name with no match keeps its bundled shader.
                    Shader? replacement = Shader.Find(m.shader.name);
                    if (replacement != null && replacement != m.shader)
                    {
                        m.shader = replacement;
                    }
                }
            }
        }
    }
}
