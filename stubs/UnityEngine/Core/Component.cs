// Stand-in for Unity's UnityEngine.Component, Behaviour and MonoBehaviour (the game's engine), with
// coroutines (null, WaitForSeconds, nested IEnumerators, StopCoroutine) and the serialisation
// attributes that the plug-in's fields carry.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        private GameObject _gameObject;

        internal void Attach(GameObject go) => _gameObject = go;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;
        public override string name { get => _gameObject != null ? _gameObject.name : base.name; set { if (_gameObject != null) _gameObject.name = value; else base.name = value; } }
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>(false);
        public T[] GetComponentsInChildren<T>() => transform.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => transform.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            result.AddRange(transform.GetComponentsInChildren<T>(includeInactive));
        }
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();

        /// <summary>A copy of this component for Instantiate; the core copies arrays and lists after.</summary>
        internal virtual Component CloneComponent()
        {
            var c = (Component)MemberwiseClone();
            c.ResetIdentity();
            return c;
        }

        internal override void DestroyNow()
        {
            base.DestroyNow();
            _gameObject?.RemoveComponent(this);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Unlike Unity, changing enabled here calls neither OnEnable nor OnDisable.
        /// </summary>
        public bool enabled { get; set; } = true;

        public bool isActiveAndEnabled => enabled && gameObject != null && gameObject.activeInHierarchy && !Destroyed;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            Engine.StartCoroutine(co);
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.Done = true;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal readonly IEnumerator Root;
        internal double WaitUntil;
        internal Coroutine WaitFor;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Root = routine;
            Stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    /// <summary>
    /// Unity's HeaderAttribute derives from PropertyAttribute. This stub derives from Attribute
    /// directly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }
}
