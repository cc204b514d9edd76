// Stand-in for Unity's UnityEngine.Object (the game's engine): the object model's base. A destroyed
// object compares equal to null, Destroy takes effect at the end of the frame, Instantiate clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        private static int _nextId;
        /// <summary>Every object not destroyed yet: scene objects, kept objects and assets.</summary>
        internal static readonly HashSet<Object> Live = new HashSet<Object>();

        private int _id = ++_nextId;
        private string _name = "";
        internal bool Destroyed;

        public Object() { Live.Add(this); }

        public virtual string name { get => _name; set => _name = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => _id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.Destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && IsNull(this);
        public override int GetHashCode() => _id;

        /// <summary>Copy for Instantiate of an asset; types with arrays or tables deep-copy them.</summary>
        protected internal virtual Object CloneObject() => (Object)MemberwiseClone();

        /// <summary>Marks the object gone at once (assets and components).</summary>
        internal virtual void DestroyNow()
        {
            Destroyed = true;
            Live.Remove(this);
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.ScheduleDestroy(obj, Time.time + t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) Engine.DestroyObject(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.Kept = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            T copy = (T)Instantiate((Object)original);
            Transform t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
            t?.SetParent(parent, worldPositionStays);
            return copy;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Instantiate(original, position, rotation, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T copy = (T)Instantiate((Object)original);
            Transform t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
            if (t != null)
            {
                if (parent != null) t.SetParent(parent, false);
                t.SetPositionAndRotation(position, rotation);
            }
            return copy;
        }

        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return GameObject.CloneHierarchy(go);
            if (original is Component c)
            {
                GameObject copy = GameObject.CloneHierarchy(c.gameObject);
                return copy.GetComponents<Component>()[Array.IndexOf(c.gameObject.GetComponents<Component>(), c)];
            }
            Object clone = original.CloneObject();
            clone.ResetIdentity();
            clone.name = original.name + "(Clone)";
            return clone;
        }

        /// <summary>A memberwise copy shares the id; give it its own and make it live.</summary>
        internal void ResetIdentity()
        {
            _id = ++_nextId;
            Destroyed = false;
            Live.Add(this);
        }

        /// <summary>
        /// Unity does not promise which match FindFirstObjectByType returns. Here it is always the
        /// live, active one with the lowest id, that is, the one created first.
        /// </summary>
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.InstanceID).FirstOrDefault();

        /// <summary>Live objects in the world whose GameObject is active (assets and inactive left out).</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object
            => Live.OfType<T>().Where(InWorld).OrderBy(o => o.GetInstanceID()).ToArray();

        private static bool InWorld(Object o)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            return go != null && !go.IsAsset && go.activeInHierarchy;
        }
    }

    public static class Resources
    {
        /// <summary>Every live object of the type: assets, inactive and kept objects included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
            => Object.Live.OfType<T>().OrderBy(o => o.GetInstanceID()).ToArray();
    }
}
