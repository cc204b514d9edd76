// Stand-in for Unity's UnityEngine.Material, Shader and MaterialPropertyBlock, and the
// UnityEngine.Rendering enums they take (the game's engine); plain, a material's properties, keywords,
// tags and render queue are kept in tables. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1 }

    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }

    public enum CullMode { Off = 0 }
}

namespace UnityEngine
{
    [Flags]
    public enum MaterialGlobalIlluminationFlags { RealtimeEmissive = 1, EmissiveIsBlack = 4 }

    /// <summary>A shader known to the game by name; Find gives the same object for a name each time.</summary>
    public sealed class Shader : Object
    {
        /// <summary>The shaders the game has loaded, with the render queue each draws in.</summary>
        private static readonly Dictionary<string, int> Known = new Dictionary<string, int>
        {
            ["W/Peak_Standard"] = 2000,
            ["Universal Render Pipeline/Lit"] = 2000,
            ["Universal Render Pipeline/Simple Lit"] = 2000,
            ["Universal Render Pipeline/Unlit"] = 2000,
            ["Sprites/Default"] = 3000,
            ["TextMeshPro/Distance Field"] = 3000,
        };
        private static readonly Dictionary<string, Shader> Loaded = new Dictionary<string, Shader>();

        internal int Queue { get; private set; }

        private Shader() { }

        /// <summary>The game's shader of that name, or null when the game has none.</summary>
        public static Shader Find(string name)
        {
            if (Loaded.TryGetValue(name, out Shader s) && s != null) return s;
            if (!Known.TryGetValue(name, out int queue)) return null;
            return Loaded[name] = new Shader { name = name, Queue = queue };
        }
    }

    public class Material : Object
    {
        private Shader _shader;
        private Dictionary<string, float> _floats = new Dictionary<string, float>();
        private Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        private Dictionary<string, string> _tags = new Dictionary<string, string>();
        private HashSet<string> _keywords = new HashSet<string>();
        private int _renderQueue = -1;

        public Material(Shader shader)
        {
            _shader = shader ?? throw new ArgumentNullException(nameof(shader));
        }

        /// <summary>A copy of the source: shader, name, properties, keywords, tags and queue.</summary>
        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            name = source.name;
            _shader = source._shader;
            CopyTables(source, this);
            _renderQueue = source._renderQueue;
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
            globalIlluminationFlags = source.globalIlluminationFlags;
        }

        private static void CopyTables(Material from, Material to)
        {
            to._floats = new Dictionary<string, float>(from._floats);
            to._colors = new Dictionary<string, Color>(from._colors);
            to._textures = new Dictionary<string, Texture>(from._textures);
            to._tags = new Dictionary<string, string>(from._tags);
            to._keywords = new HashSet<string>(from._keywords);
        }

        public Shader shader { get => _shader; set => _shader = value; }

        /// <summary>The queue set on the material, else the shader's (-1 goes back to the shader's).</summary>
        public int renderQueue
        {
            get => _renderQueue >= 0 ? _renderQueue : _shader != null ? _shader.Queue : 2000;
            set => _renderQueue = value;
        }

        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public Vector2 mainTextureOffset { get; set; }

        /// <summary>
        /// The stand-in knows no shader's property list: a property exists once it is set on the
        /// material (or on the one it was copied from).
        /// </summary>
        public bool HasProperty(string name)
            => _floats.ContainsKey(name) || _colors.ContainsKey(name) || _textures.ContainsKey(name);

        public void SetFloat(string name, float value) => _floats[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out float v) ? v : 0f;
        /// <summary>Integers are kept as floats, as the engine does.</summary>
        public void SetInt(string name, int value) => _floats[name] = value;
        public void SetColor(string name, Color value) => _colors[name] = value;
        public void SetTexture(string name, Texture value) => _textures[name] = value;
        public Texture GetTexture(string name) => _textures.TryGetValue(name, out Texture t) ? t : null;

        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);

        public void SetOverrideTag(string tag, string val) => _tags[tag] = val;

        protected internal override Object CloneObject()
        {
            var copy = (Material)base.CloneObject();
            CopyTables(this, copy);
            return copy;
        }
    }

    /// <summary>Per-renderer overrides; nothing reads them back, so a block keeps nothing.</summary>
    public sealed class MaterialPropertyBlock
    {
        public void SetFloat(string name, float value) { }
        public void SetColor(string name, Color value) { }
    }
}
