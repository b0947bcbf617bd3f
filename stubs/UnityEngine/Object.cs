// Stand-in for UnityEngine (Unity engine): Object base class, EntityId, fake-null, Destroy/Instantiate/Find entry points.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public struct EntityId : IEquatable<EntityId>
    {
        internal ulong value;
        internal EntityId(ulong v) { value = v; }
        public static ulong ToULong(EntityId id) => id.value;
        public ulong ToULong() => value;   // the instance form, as Scripts/PlatformBehaviour.cs calls it
        public bool Equals(EntityId o) => value == o.value;
        public override bool Equals(object o) => o is EntityId e && e.value == value;
        public override int GetHashCode() => value.GetHashCode();
        public static bool operator ==(EntityId a, EntityId b) => a.value == b.value;
        public static bool operator !=(EntityId a, EntityId b) => a.value != b.value;
        public override string ToString() => value.ToString();
    }

    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        static ulong nextId;
        internal ulong entityId = ++nextId;
        internal bool destroyed, dying;
        string objName = "";

        public string name { get => getName(); set => setName(value); }
        internal virtual string getName() => objName;
        internal virtual void setName(string v) { objName = v; }

        internal virtual Object cloneAsset()
        {
            var o = (Object)MemberwiseClone();
            o.entityId = ++nextId;
            return o;
        }

        public EntityId GetEntityId() => new EntityId(entityId);
        public override string ToString() => (destroyed ? "null" : name) + " (" + GetType().Name + ")";
        public override int GetHashCode() => entityId.GetHashCode();
        public override bool Equals(object other) => other is Object o ? this == o : (other == null && destroyed);

        static bool isNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = isNull(a), bn = isNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !isNull(o);

        public static void Destroy(Object obj) => Engine.destroyLater(obj);
        /// <summary>
        /// t is ignored here, so the object is destroyed the same way as with Destroy(obj). Unity
        /// waits t seconds first.
        /// </summary>
        public static void Destroy(Object obj, float t) => Engine.destroyLater(obj);
        public static void DestroyImmediate(Object obj) => Engine.destroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // This marks the root of the object's hierarchy. Unity keeps only root objects across
            // loads and only warns when given a child.
            if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => (T)Engine.instantiate(original, parent, instantiateInWorldSpace, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.instantiate(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Engine.instantiate(original, parent, true, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => Engine.findFirst<T>();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => Engine.findFirst<T>(includeInactive);
        public static T FindFirstObjectByType<T>() where T : Object => Engine.findFirst<T>();
        public static T FindAnyObjectByType<T>() where T : Object => Engine.findFirst<T>();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.findAll<T>(false).ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Engine.findAll<T>(includeInactive).ToArray();
        /// <summary>
        /// sortMode is ignored here. Unity sorts the result by instance ID when asked for
        /// InstanceID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Engine.findAll<T>(false).ToArray();
    }
}
