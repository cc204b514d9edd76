// Stand-in for Unity's UnityEngine.AssetBundle (the game's engine); reads the casino plug-in's
// placeholder bundles (UTF-8 text, see "Placeholder art") into blank prefab templates:
//   # comment
//   prefab NAME
//   PATH X Y Z [yaw=DEG] [renderer=MAT[,MAT]] [particles] [light]
// PATH is relative to the prefab root, parents before children; the position is local to the parent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private static readonly List<AssetBundle> Loaded = new List<AssetBundle>();
        private readonly List<Object> _assets = new List<Object>();

        private AssetBundle() { }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => Loaded.ToArray();

        /// <summary>
        /// Each prefab becomes a template kept out of the world (HideAndDontSave on its root: never found,
        /// updated or unloaded by a scene change); Instantiate gives live copies. Materials of one name
        /// are one asset per bundle, on the URP Lit shader; renderers draw a shared
        /// unit cube.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            var bundle = new AssetBundle();
            var materials = new Dictionary<string, Material>();
            Mesh cube = null;
            GameObject prefab = null;
            string[] lines = Encoding.UTF8.GetString(binary).Split('\n');
            for (int n = 0; n < lines.Length; n++)
            {
                string line = lines[n].Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words[0] == "prefab")
                {
                    prefab = new GameObject(words[1]) { hideFlags = HideFlags.HideAndDontSave };
                    bundle._assets.Add(prefab);
                    continue;
                }
                if (prefab == null || words.Length < 4) throw new FormatException($"bundle line {n + 1}: '{line}'");

                int slash = words[0].LastIndexOf('/');
                Transform parent = slash < 0 ? prefab.transform : prefab.transform.Find(words[0].Substring(0, slash));
                if (parent == null) throw new FormatException($"bundle line {n + 1}: parent of '{words[0]}' not declared");
                var go = new GameObject(words[0].Substring(slash + 1));
                go.transform.SetParent(parent, false);
                go.transform.localPosition = new Vector3(Number(words[1]), Number(words[2]), Number(words[3]));

                foreach (string option in words.Skip(4))
                {
                    if (option.StartsWith("yaw="))
                        go.transform.localRotation = Quaternion.Euler(0f, Number(option.Substring(4)), 0f);
                    else if (option.StartsWith("renderer="))
                    {
                        if (cube == null)
                        {
                            cube = Object.Instantiate(Mesh.Primitive(PrimitiveType.Cube));
                            cube.name = "Cube";
                            bundle._assets.Add(cube);
                        }
                        go.AddComponent<MeshFilter>().sharedMesh = cube;
                        go.AddComponent<MeshRenderer>().sharedMaterials = option.Substring(9).Split(',').Select(name =>
                        {
                            if (!materials.TryGetValue(name, out Material m))
                                bundle._assets.Add(materials[name] = m = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = name });
                            return m;
                        }).ToArray();
                    }
                    else if (option == "particles")
                    {
                        go.AddComponent<ParticleSystem>();
                        go.AddComponent<ParticleSystemRenderer>();
                    }
                    else if (option == "light")
                        go.AddComponent<Light>();
                    else
                        throw new FormatException($"bundle line {n + 1}: unknown '{option}'");
                }
            }
            Loaded.Add(bundle);
            return bundle;
        }

        private static float Number(string text) => float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

        public T[] LoadAllAssets<T>() where T : Object => _assets.OfType<T>().Where(a => a != null).ToArray();

        /// <summary>Frees the bundle; with true also destroys what was loaded from it.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            Loaded.Remove(this);
            if (unloadAllLoadedObjects)
                foreach (Object asset in _assets)
                    if (asset != null) DestroyImmediate(asset);
            DestroyImmediate(this);
        }
    }
}
