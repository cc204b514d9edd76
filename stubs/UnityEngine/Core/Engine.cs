// Stand-in for the game engine's player loop (the game's engine, Unity): a fixed step of 1/30 s of
// simulated time. Awake on adding, Start before the first Update, FixedUpdate, Update,
// coroutines, LateUpdate, OnGUI, then pending destroys with OnDestroy. Also Time, scenes and layers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Every frame advances time by this fixed 1/30 s, so Time.deltaTime is constant; Unity
        /// measures each frame's real duration instead.
        /// </summary>
        public const float Step = 1f / 30f;

        private static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        private static readonly HashSet<MonoBehaviour> Awoken = new HashSet<MonoBehaviour>();
        private static readonly HashSet<MonoBehaviour> Started = new HashSet<MonoBehaviour>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<(Object obj, double due)> PendingDestroys = new List<(Object, double)>();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Frame()
        {
            Time.Advance(Step);
            Photon.Pun.PhotonNetwork.Dispatch();
            foreach (MonoBehaviour b in Behaviours.ToArray())
                if (b.isActiveAndEnabled && Awoken.Contains(b) && Started.Add(b)) Send(b, "Start");
            // FixedUpdate is sent exactly once per frame here; Unity runs it zero or more times
            // per frame on its own fixed timestep (0.02 s by default), so code tied to the physics
            // rate sees a different cadence.
            SendAll("FixedUpdate");
            SendAll("Update");
            foreach (Coroutine co in Coroutines.ToArray()) Resume(co);
            Coroutines.RemoveAll(c => c.Done);
            SendAll("LateUpdate");
            foreach (Event e in Event.TakeFrameEvents())
            {
                Event.current = e;
                if (e.type == EventType.Repaint) GUI.BeginRepaint();
                SendAll("OnGUI");
            }
            foreach ((Object obj, double due) in PendingDestroys.ToArray())
            {
                if (due > Time.timeAsDouble) continue;
                PendingDestroys.Remove((obj, due));
                if (obj) DestroyObject(obj);
            }
            Input.EndFrame();
        }

        private static void SendAll(string message)
        {
            foreach (MonoBehaviour b in Behaviours.ToArray())
                if (b.isActiveAndEnabled && Started.Contains(b)) Send(b, message);
        }

        private static void Send(MonoBehaviour b, string message)
        {
            MethodInfo m = Find(b.GetType(), message);
            if (m == null) return;
            try
            {
                object result = m.Invoke(b, null);
                if (result is IEnumerator routine) b.StartCoroutine(routine);
            }
            catch (TargetInvocationException ex)
            {
                Console.WriteLine("[Error  : Unity Log] " + ex.InnerException);
            }
        }

        private static MethodInfo Find(Type type, string message)
        {
            if (Messages.TryGetValue((type, message), out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return Messages[(type, message)] = m;
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is not MonoBehaviour b) return;
            Behaviours.Add(b);
            if (!b.gameObject.IsAsset && b.gameObject.activeInHierarchy) Wake(b);
        }

        private static void Wake(MonoBehaviour b)
        {
            if (!Awoken.Add(b)) return;
            Send(b, "Awake");
        }

        /// <summary>
        /// Activation changes only wake scripts or stop their coroutines; OnEnable and OnDisable
        /// are never sent, unlike Unity, which calls them whenever a script becomes active or
        /// inactive.
        /// </summary>
        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (go.IsAsset) return;
            foreach (MonoBehaviour b in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (active != b.gameObject.activeInHierarchy) continue;
                if (active) Wake(b);
                else if (Awoken.Contains(b)) StopCoroutines(b, null);
            }
        }

        internal static void StartCoroutine(Coroutine co)
        {
            Coroutines.Add(co);
            Resume(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in Coroutines)
                if (co.Owner == owner && (routine == null || co.Root == routine)) co.Done = true;
        }

        private static void Resume(Coroutine co)
        {
            if (co.Done) return;
            if (!co.Owner || !co.Owner.gameObject.activeInHierarchy) { co.Done = true; return; }
            if (co.WaitUntil > Time.timeAsDouble || (co.WaitFor != null && !co.WaitFor.Done)) return;
            co.WaitFor = null;
            while (!co.Done)
            {
                IEnumerator top = co.Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex)
                {
                    Console.WriteLine("[Error  : Unity Log] " + ex);
                    co.Done = true;
                    return;
                }
                if (!more)
                {
                    co.Stack.Pop();
                    if (co.Stack.Count == 0) co.Done = true;
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds w: co.WaitUntil = Time.timeAsDouble + w.Seconds - 1e-6; return;
                    case IEnumerator nested: co.Stack.Push(nested); continue;
                    case Coroutine other: co.WaitFor = other; return;
                    default: return;
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, double due)
        {
            if (obj is Component or GameObject) PendingDestroys.Add((obj, due));
            else if (due <= Time.timeAsDouble) obj.DestroyNow();
            else PendingDestroys.Add((obj, due));
        }

        /// <summary>Destroys at once: OnDestroy for what was awake, children included.</summary>
        internal static void DestroyObject(Object obj)
        {
            if (obj is GameObject go)
            {
                MonoBehaviour[] all = go.GetComponentsInChildren<MonoBehaviour>(true);
                foreach (MonoBehaviour b in all) Retire(b);
                go.transform.Detach();
                foreach (Transform t in go.GetComponentsInChildren<Transform>(true).Reverse())
                    t.gameObject.DestroyNow();
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b) Retire(b);
                c.DestroyNow();
            }
            else obj.DestroyNow();
        }

        private static void Retire(MonoBehaviour b)
        {
            StopCoroutines(b, null);
            if (Awoken.Contains(b)) Send(b, "OnDestroy");
            Behaviours.Remove(b);
            Awoken.Remove(b);
            Started.Remove(b);
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static double timeAsDouble { get; private set; }
        public static float deltaTime { get; private set; } = Engine.Step;
        public static float unscaledTime => time;
        /// <summary>
        /// Both follow simulated time, unlike Unity, where unscaledTime ignores Time.timeScale and
        /// realtimeSinceStartup reads the real clock.
        /// </summary>
        public static float realtimeSinceStartup => time;
        public static int frameCount { get; private set; }

        internal static void Advance(float step)
        {
            frameCount++;
            timeAsDouble += step;
            time = (float)timeAsDouble;
            deltaTime = step;
        }
    }

    public static class LayerMask
    {
        /// <summary>
        /// Only Unity's built-in layer names are listed, so a layer name defined in the project's
        /// settings gives -1 here, where Unity returns its configured index.
        /// </summary>
        private static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static string _active = "";

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>The game's part that makes a scene's own objects (set by the game's stand-in).</summary>
        public static Action<string> Populate;

        public static Scene GetActiveScene() => new Scene { name = _active };

        /// <summary>
        /// A full scene switch: every root object not kept is destroyed (OnDestroy runs), the game's
        /// objects of the new scene are made, then sceneLoaded fires.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            // The old scene is destroyed, the new one populated and sceneLoaded raised all within
            // this call, unlike Unity, which performs the load in the next frame.
            foreach (GameObject root in Roots().Where(r => !r.Kept).ToList())
                Engine.DestroyObject(root);
            _active = sceneName;
            Populate?.Invoke(sceneName);
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        }

        internal static IEnumerable<GameObject> Roots()
            => Object.Live.OfType<GameObject>().Where(g => g.transform.parent == null && !g.IsAsset).OrderBy(g => g.GetInstanceID()).ToList();

    }
}

namespace UnityEngine
{
    public static class Debug
    {
        public static void LogError(object message) => System.Console.WriteLine("[Error  : Unity Log] " + message);
    }
}
