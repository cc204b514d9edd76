// Stand-in for Unity's UnityEngine.GameObject (the game's engine): a named holder of components with
// a transform, a layer and an active flag; found by name or path, cloned whole by Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _activeSelf = true;
        /// <summary>Kept over scene changes (DontDestroyOnLoad on its root).</summary>
        internal bool Kept;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            AddComponentInternal(typeof(Transform));
        }

        public Transform transform => (Transform)Components[0];
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>A template inside an asset bundle: hidden from the world, never updated or found.</summary>
        internal bool IsAsset
        {
            get
            {
                Transform root = transform.root;
                return (root.gameObject.hideFlags & HideFlags.HideAndDontSave) == HideFlags.HideAndDontSave;
            }
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            if (wasActive != activeInHierarchy) Engine.ActiveChanged(this, !wasActive);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component c = AddComponentInternal(type);
            Engine.ComponentAdded(c);
            return c;
        }

        private Component AddComponentInternal(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            Components.Add(c);
            return c;
        }

        internal void RemoveComponent(Component c) => Components.Remove(c);

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => transform.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();

        /// <summary>Finds an active object by name, or by path from a root when the name holds '/'.</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject root in SceneManager.Roots())
            {
                if (!root.activeSelf) continue;
                if (parts.Length > 1)
                {
                    if (root.name != parts[0]) continue;
                    Transform t = root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    continue;
                }
                GameObject hit = FindActive(root.transform, name);
                if (hit != null) return hit;
            }
            return null;
        }

        private static GameObject FindActive(Transform t, string name)
        {
            if (!t.gameObject.activeSelf) return null;
            if (t.name == name) return t.gameObject;
            foreach (Transform c in t)
            {
                GameObject hit = FindActive(c, name);
                if (hit != null) return hit;
            }
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Default-Material" };
            // Capsule, Plane and Quad get no collider here, unlike Unity, which gives a Capsule a
            // CapsuleCollider and a Plane or Quad a MeshCollider.
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
            }
            return go;
        }

        internal override void DestroyNow()
        {
            foreach (Component c in Components.ToArray()) c.DestroyNow();
            base.DestroyNow();
        }

        /// <summary>
        /// Copies the whole hierarchy with its components. Fields that point into the copied
        /// hierarchy are pointed at the copies; arrays and lists are copied.
        /// </summary>
        internal static GameObject CloneHierarchy(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(original, null, map);
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Value is Component c && c is not Transform)
                    Remap(c, map);
            copy.name = original.name + "(Clone)";
            copy.hideFlags = HideFlags.None;
            foreach (Component c in map.Values.OfType<Component>().ToList())
                if (c is not Transform) Engine.ComponentAdded(c);
            return copy;
        }

        private static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag, _activeSelf = src._activeSelf, hideFlags = src.hideFlags };
            map[src] = go;
            Transform t = go.transform;
            t.CopyLocal(src.transform);
            if (parent != null) t.AttachTo(parent);
            map[src.transform] = t;
            foreach (Component c in src.Components)
            {
                if (c is Transform) continue;
                Component clone = (Component)c.CloneComponent();
                clone.Attach(go);
                go.Components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in src.transform)
                CloneTree(child.gameObject, t, map);
            return go;
        }

        /// <summary>
        /// Only direct field values, arrays and List&lt;T&gt; are retargeted; references held
        /// inside nested objects or other collection types keep pointing at the original hierarchy,
        /// whereas Unity's Instantiate also remaps references in nested serializable classes.
        /// </summary>
        private static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (Type type = c.GetType(); type != null && type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && f.FieldType.IsValueType) continue;
                    object v = f.GetValue(c);
                    if (v == null) continue;
                    if (v is Object o) { if (map.TryGetValue(o, out Object m)) f.SetValue(c, m); }
                    else if (v is Array a && !f.FieldType.GetElementType().IsValueType)
                    {
                        var na = (Array)a.Clone();
                        for (int i = 0; i < na.Length; i++)
                            if (na.GetValue(i) is Object e && map.TryGetValue(e, out Object m)) na.SetValue(m, i);
                        f.SetValue(c, na);
                    }
                    else if (v is Array va) f.SetValue(c, va.Clone());
                    else if (v is IList list && f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        var nl = (IList)Activator.CreateInstance(f.FieldType);
                        foreach (object e in list) nl.Add(e is Object eo && map.TryGetValue(eo, out Object m) ? m : e);
                        f.SetValue(c, nl);
                    }
                }
            }
        }
    }
}
