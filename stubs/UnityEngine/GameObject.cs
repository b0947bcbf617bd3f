// Stand-in for UnityEngine (Unity engine): GameObject (components, activation, live-scene membership).
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal bool live;               // in the scene (false for prefab templates and clones under construction)
        internal bool dontDestroyOnLoad;
        int layerValue;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool live)
        {
            this.name = name;
            var t = new Transform();
            t.go = this;
            components.Add(t);
            if (live) Engine.register(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any value is stored as the layer here, while Unity accepts only layers 0 to 31 and
        /// reports an error for any other value.
        /// </summary>
        public int layer { get => layerValue; set => layerValue = value; }
        public bool activeSelf => activeFlag;
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parentT)
                    if (!t.go.activeFlag) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            bool was = activeInHierarchy;
            activeFlag = value;
            Engine.activationChanged(this, was);
        }

        /// <summary>
        /// Only each object's own name is compared, so a name containing slashes matches only an
        /// object literally named that way; Unity's Find also reads such a name as a path down the
        /// hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (var go in Engine.liveObjects)
                if (go.live && !go.destroyed && go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Engine.attach(this, c);
            return c;
        }

        internal Component findComponent(Type t)
        {
            foreach (var c in components)
                if (!c.destroyed && t.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() => (T)(object)findComponent(typeof(T));
        public Component GetComponent(Type type) => findComponent(type);
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
        public T[] GetComponents<T>()
        {
            var l = new List<T>();
            foreach (var c in components) if (!c.destroyed && c is T t) l.Add(t);
            return l.ToArray();
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        // The object itself and its active children are searched even when it is inactive: the tools find the hologram
        // under a hologram holder they have hidden (ObjectPlacerBase/RemovePropInteraction.DeactivateMode).
        public T GetComponentInChildren<T>(bool includeInactive) => Engine.findInChildren<T>(this, includeInactive);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            Engine.collectInChildren(this, includeInactive, l);
            return l.ToArray();
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parentT)
            {
                if (!includeInactive && !t.go.activeInHierarchy) continue;
                var c = t.go.findComponent(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return default;
        }
    }
}
