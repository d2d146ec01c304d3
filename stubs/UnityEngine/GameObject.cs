// Stand-in for the Unity engine: GameObject, Component, Behaviour and MonoBehaviour (messages
// found by reflection, Invoke, coroutines).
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
        internal List<Component> components = new List<Component>();
        internal bool active = true, isPrefab;
        /// <summary>
        /// Any string is accepted as a tag, whereas Unity rejects a tag that is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
            Attach(new Transform());
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        // Not under a Player.Prefab root.
        internal bool inScene
        {
            get
            {
                var t = transform;
                while (t.parent != null) t = t.parent;
                return !t.gameObject.isPrefab;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Wake();
        }

        // Brings the messages of this object's and its children's behaviours up to date with their state.
        internal void Wake()
        {
            foreach (var c in components.ToArray()) (c as MonoBehaviour)?.Refresh();
            foreach (Transform t in transform) t.gameObject.Wake();
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            all.Add(c);
        }

        public T AddComponent<T>() where T : Component
        {
            if (typeof(T) == typeof(RectTransform)) return (T)(Component)transform.ToRect();
            var c = (T)Activator.CreateInstance(typeof(T));
            Attach(c);
            Serializer.Fill(c, 0);
            (c as MonoBehaviour)?.Refresh();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T t) return t;
            return default;
        }

        IEnumerable<T> Below<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (var c in components.ToArray())
                if (c is T t) yield return t;
            foreach (Transform child in transform)
                foreach (var t in child.gameObject.Below<T>(includeInactive)) yield return t;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => Below<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Below<T>(includeInactive).ToArray();

        public T GetComponentInParent<T>()
        {
            // Inactive parents are searched too, unlike Unity's GetComponentInParent, which by
            // default finds components only on active objects.
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T c) return c;
            return default;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                (this as MonoBehaviour)?.Refresh();
            }
        }

        public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, on; // on: OnEnable was the last of OnEnable/OnDisable sent
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // The script's own method of that name, private ones and those of base scripts too.
        static MethodInfo Find(Type type, string name, Type[] parameters)
        {
            if (!methods.TryGetValue((type, name), out var m))
            {
                const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
                for (var t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(name, all, null, parameters, null);
                methods[(type, name)] = m;
            }
            return m;
        }

        internal void Send(string message, params object[] args)
        {
            try { Find(GetType(), message, Type.GetTypeArray(args))?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // Awake and OnApplicationPause(false) on first activation, then OnEnable/OnDisable as the behaviour becomes
        // active and enabled or not. Deferred while a scene is built; none for prefabs.
        internal void Refresh()
        {
            if (SceneManager.building || destroyed || !gameObject.inScene) return;
            if (!gameObject.activeInHierarchy) Player.coroutines.RemoveAll(c => c.owner == this);
            else if (!awoken)
            {
                awoken = true;
                Send("Awake");
                Send("OnApplicationPause", false);
            }
            bool should = awoken && !destroyed && isActiveAndEnabled;
            if (should == on) return;
            on = should;
            Send(should ? "OnEnable" : "OnDisable");
        }

        public void Invoke(string methodName, float time) => Player.invokes.Add((this, methodName, Time.time + time));
        public void CancelInvoke() => Player.invokes.RemoveAll(i => i.owner == this);

        // Runs at once until the first yield; not on an inactive object.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Unity refuses here as well but logs an error, while this stub returns null silently.
            if (!gameObject.activeInHierarchy) return null;
            var c = new Coroutine { owner = this, routine = routine };
            if (c.Step()) Player.coroutines.Add(c);
            return c;
        }
    }
}
