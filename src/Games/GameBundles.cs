using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace PeakCasino.Games
{
    /// <summary>
    /// Lädt die Modelle der Spielanlagen aus eingebetteten AssetBundles - oder leiht ein bereits
    /// geladenes Paket gleichen Namens.
    /// </summary>
    public static class GameBundles
    {
        /// <summary>
        /// The outer dictionary keys bundle names case-sensitively; prefab names inside are
        /// case-insensitive.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, GameObject>> Cache =
            new Dictionary<string, Dictionary<string, GameObject>>();

        /// <summary>Prefab aus dem Satz 'bundleName' - oder null, wenn es ihn nicht gibt.</summary>
        public static GameObject Prefab(string bundleName, string prefabName)
        {
            var bundle = Load(bundleName);
            return bundle != null && bundle.TryGetValue(prefabName, out GameObject go) ? go : null;
        }

        private static Dictionary<string, GameObject> Load(string bundleName)
        {
            if (Cache.TryGetValue(bundleName, out var cached))
                return cached;

            var loaded = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
            // Because the entry is stored before loading, a failed bundle stays an empty set for
            // the rest of the session and is never retried.
            Cache[bundleName] = loaded;   // auch ein Fehlschlag wird nur einmal versucht

            try
            {
                // Ein bereits geladenes Paket gleichen Namens hat Vorrang vor der eingebetteten Kopie.
                AssetBundle bundle = FindLoaded(bundleName);
                bool owned = false;
                if (bundle == null)
                {
                    string resource = $"PeakCasino.Assets.Games.{bundleName}.bundle";
                    using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
                    {
                        if (s == null)
                        {
                            CasinoLog.Error($"[GameBundles] Ressource '{resource}' fehlt.");
                            return loaded;
                        }
                        using (var ms = new MemoryStream())
                        {
                            s.CopyTo(ms);
                            // LoadFromMemory needs the whole bundle as one byte array, so the
                            // resource is copied into memory first.
                            bundle = AssetBundle.LoadFromMemory(ms.ToArray());
                            owned = true;
                        }
                    }
                }

                if (bundle == null)
                {
                    CasinoLog.Error($"[GameBundles] '{bundleName}' nicht ladbar.");
                    return loaded;
                }
                foreach (GameObject go in bundle.LoadAllAssets<GameObject>())
                {
                    RebindShaders(go);
                    // Prefabs whose names differ only in case overwrite each other; the last one
                    // loaded wins.
                    loaded[go.name] = go;
                }
                // Unload(false) frees only the bundle data; the prefabs loaded from it stay
                // usable.
                if (owned) bundle.Unload(false);
                CasinoLog.Info($"[GameBundles] {bundleName}: {loaded.Count} Prefabs ({(owned ? "eigene Kopie" : "vom Einzel-Mod geliehen")}).");
            }
            catch (Exception ex)
            {
                CasinoLog.Error($"[GameBundles] {bundleName}: {ex}");
            }
            return loaded;
        }

        /// <summary>Ein bereits geladenes Paket gleichen Namens - oder null.</summary>
        private static AssetBundle FindLoaded(string bundleName)
        {
            foreach (AssetBundle a in AssetBundle.GetAllLoadedAssetBundles())
                if (a != null && string.Equals(a.name, bundleName, StringComparison.OrdinalIgnoreCase))
                    return a;
            return null;
        }

        // Shader nach Namen neu binden, damit die Materialien aus dem Paket die Shader des
        // laufenden Spiels nutzen.
        private static void RebindShaders(GameObject prefab)
        {
            foreach (Renderer r in prefab.GetComponentsInChildren<Renderer>(true))
                foreach (Material m in r.sharedMaterials)
                {
                    if (m == null || m.shader == null) continue;
                    // If the running game has no shader with that name, the bundled shader stays
                    // in place.
                    Shader inImage = Shader.Find(m.shader.name);
                    if (inImage != null && inImage != m.shader) m.shader = inImage;
                }
        }
    }
}
