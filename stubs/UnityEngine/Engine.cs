// Stand-in for UnityEngine (Unity engine): the player loop, lifecycle messages, destruction, Instantiate, input state.
// UnityEngine.StandIn.Engine is plumbing for the stand-in player and the other stand-ins, not part of Unity's API.
#pragma warning disable SYSLIB0050 // FieldAttributes.NotSerialized: the [NonSerialized] flag Unity honours
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        public static Func<string, bool> sceneBuilder;
        public static event Action tweenUpdate;
        public static event Action uiUpdate;
        public static int frameCount;
        public static bool quitRequested;
        public static int exitCode;
        /// <summary>Where Resources.Load looks (default: the Resources folder beside the program).</summary>
        public static string resourcesPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static double time;
        internal static string activeScene = "";
        internal static readonly List<GameObject> liveObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly HashSet<Object> pendingSet = new HashSet<Object>(ReferenceEqualityComparer.Instance);

        // ---- input -------------------------------------------------------------------------------------------
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), pendingDown = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static Vector2 pendingScroll;
        internal static Vector2 scroll;

        /// <summary>The key is down (GetKeyDown and GetKey) during the next frame only.</summary>
        public static void PressKey(KeyCode k) => pendingDown.Add(k);
        public static void SetKeyHeld(KeyCode k, bool isHeld) { if (isHeld) held.Add(k); else held.Remove(k); }
        /// <summary>Input.mouseScrollDelta.y is this amount during the next frame only.</summary>
        public static void Scroll(float y) => pendingScroll = new Vector2(0, y);
        internal static bool keyDown(KeyCode k) => down.Contains(k);
        internal static bool keyHeld(KeyCode k) => held.Contains(k) || down.Contains(k);

        // ---- the frame -----------------------------------------------------------------------------------------
        const int Awake = 0, Start = 1, Update = 2, FixedUpdate = 3, LateUpdate = 4, OnEnable = 5, OnDisable = 6, OnDestroy = 7;
        static readonly string[] messageNames = { "Awake", "Start", "Update", "FixedUpdate", "LateUpdate", "OnEnable", "OnDisable", "OnDestroy" };

        public static void RunFrame()
        {
            inFrame = true;
            var t = down; down = pendingDown; pendingDown = t; pendingDown.Clear();
            scroll = pendingScroll; pendingScroll = default;

            var snapshot = behaviours.ToArray();
            foreach (var mb in snapshot)
                if (runs(mb) && !mb.started) { mb.started = true; call(mb, Start); }
            foreach (var mb in snapshot)
            {
                if (!runs(mb)) continue;
                if (!mb.started) { mb.started = true; call(mb, Start); if (!runs(mb)) continue; }
                call(mb, Update);
            }
            // FixedUpdate runs exactly once per frame and after Update here, whereas Unity runs it
            // zero or more times per frame on its fixed timestep, ahead of Update.
            foreach (var mb in snapshot) if (runs(mb) && mb.started) call(mb, FixedUpdate);
            foreach (var mb in snapshot) if (runs(mb) && mb.started) call(mb, LateUpdate);
            invokeAll(tweenUpdate);
            invokeAll(uiUpdate);
            endOfFrameDestroy();
            inFrame = false;
            // A scene asked for during the frame is loaded once the frame is over, as in Unity.
            if (sceneToLoad != null) { string s = sceneToLoad; sceneToLoad = null; loadScene(s); }

            down.Clear();
            scroll = default;
            frameCount++;
            // The clock advances by a fixed sixtieth of a second per frame whatever the real
            // elapsed time, whereas Unity's time follows the real frame time.
            time += 1.0 / 60.0;
        }

        /// <summary>The player is closing: every live object is destroyed (OnDisable, OnDestroy), as when Unity quits.</summary>
        public static void Shutdown()
        {
            // Shutdown sends OnDisable and OnDestroy but never OnApplicationQuit, which Unity also
            // sends to scripts when the player quits.
            endOfFrameDestroy();
            foreach (var go in liveObjects.ToArray())
                if (!go.destroyed && go.transform.parentT == null) destroyNow(go);
            liveObjects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        static bool runs(MonoBehaviour mb) => !mb.destroyed && mb.go != null && mb.go.live && mb.enabledFlag && mb.go.activeInHierarchy;

        static void invokeAll(Action a)
        {
            if (a == null) return;
            foreach (Action d in a.GetInvocationList())
            {
                try { d(); }
                catch (Exception e) { Debug.logException(e); }
            }
        }

        static void endOfFrameDestroy()
        {
            while (pendingDestroy.Count > 0)
            {
                var list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                pendingSet.Clear();
                foreach (var o in list) destroyNow(o);
            }
            liveObjects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        // ---- messages ------------------------------------------------------------------------------------------
        static readonly Dictionary<Type, MethodInfo[]> messageCache = new Dictionary<Type, MethodInfo[]>();

        static MethodInfo[] messagesOf(Type type)
        {
            if (messageCache.TryGetValue(type, out var found)) return found;
            var ms = new MethodInfo[messageNames.Length];
            for (int i = 0; i < ms.Length; i++)
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    var mi = t.GetMethod(messageNames[i], BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    if (mi != null && !mi.IsAbstract && !mi.ContainsGenericParameters) { ms[i] = mi; break; }
                }
            messageCache[type] = ms;
            return ms;
        }

        static void call(MonoBehaviour mb, int message)
        {
            if (mb.messageCalls == null)
            {
                var ms = messagesOf(mb.GetType());
                var calls = new Action[ms.Length];
                for (int i = 0; i < ms.Length; i++)
                {
                    var mi = ms[i];
                    if (mi == null) continue;
                    // A message that returns a value, such as an IEnumerator Start, is only
                    // invoked and its result dropped, so an iterator's body never runs here,
                    // whereas Unity starts such a Start as a coroutine.
                    if (mi.ReturnType == typeof(void)) calls[i] = (Action)mi.CreateDelegate(typeof(Action), mb);
                    else calls[i] = () =>
                    {
                        try { mi.Invoke(mb, null); }
                        catch (TargetInvocationException e) when (e.InnerException != null) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                    };
                }
                mb.messageCalls = calls;
            }
            var a = mb.messageCalls[message];
            if (a == null) return;
            try { a(); }
            catch (Exception e) { Debug.logException(e); }
        }

        // ---- registration and activation --------------------------------------------------------------------------
        internal static void register(GameObject go)
        {
            go.live = true;
            liveObjects.Add(go);
        }

        static void registerTree(GameObject go)
        {
            register(go);
            foreach (var c in go.components) if (c is MonoBehaviour mb) behaviours.Add(mb);
            foreach (var ch in go.transform.children) registerTree(ch.go);
        }

        internal static void attach(GameObject go, Component c)
        {
            c.go = go;
            go.components.Add(c);
            if (go.live && c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                if (go.activeInHierarchy) wake(mb);
            }
        }

        static void wake(MonoBehaviour mb)
        {
            if (!mb.awoken) { mb.awoken = true; call(mb, Awake); }
            if (!mb.destroyed && !mb.dying && mb.enabledFlag && !mb.enableCalled && mb.go.activeInHierarchy)
            {
                mb.enableCalled = true;
                call(mb, OnEnable);
            }
        }

        internal static void activationChanged(GameObject go, bool wasActive)
        {
            if (!go.live || go.destroyed) return;
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            if (now) activateTree(go); else deactivateTree(go);
        }

        static void activateTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) return;
                if (c is MonoBehaviour mb && !mb.destroyed) wake(mb);
            }
            foreach (var ch in go.transform.children.ToArray())
                if (ch.go.activeFlag && !ch.go.destroyed) activateTree(ch.go);
        }

        static void deactivateTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.enableCalled) { mb.enableCalled = false; call(mb, OnDisable); }
            foreach (var ch in go.transform.children.ToArray()) deactivateTree(ch.go);
        }

        internal static void enabledChanged(MonoBehaviour mb)
        {
            if (mb.go == null || !mb.go.live || mb.destroyed) return;
            if (mb.enabledFlag) { if (mb.go.activeInHierarchy) wake(mb); }
            else if (mb.enableCalled) { mb.enableCalled = false; call(mb, OnDisable); }
        }

        // ---- destruction -----------------------------------------------------------------------------------------
        internal static void destroyLater(Object o)
        {
            if (ReferenceEquals(o, null) || o.destroyed) return;
            if (pendingSet.Add(o)) pendingDestroy.Add(o);
        }

        internal static void destroyNow(Object o)
        {
            if (ReferenceEquals(o, null) || o.destroyed || o.dying) return;
            switch (o)
            {
                case GameObject go: destroyGameObject(go); break;
                case Transform t: Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); break;
                case Component c: destroyComponent(c); break;
                default: o.destroyed = true; break;
            }
        }

        static void destroyGameObject(GameObject go)
        {
            markDying(go);
            if (go.live)
            {
                deactivateTree(go);
                callOnDestroy(go);
            }
            var t = go.transform;
            t.parentT?.children.Remove(t);
            t.parentT = null;
            markDestroyed(go);
        }

        static void markDying(GameObject go)
        {
            go.dying = true;
            foreach (var c in go.components) c.dying = true;
            foreach (var ch in go.transform.children) markDying(ch.go);
        }

        static void callOnDestroy(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) call(mb, OnDestroy);
            foreach (var ch in go.transform.children.ToArray()) callOnDestroy(ch.go);
        }

        static void markDestroyed(GameObject go)
        {
            go.destroyed = true;
            go.live = false;
            foreach (var c in go.components) c.destroyed = true;
            foreach (var ch in go.transform.children) markDestroyed(ch.go);
        }

        static void destroyComponent(Component c)
        {
            c.dying = true;
            if (c is MonoBehaviour mb && c.go != null && c.go.live)
            {
                if (mb.enableCalled) { mb.enableCalled = false; call(mb, OnDisable); }
                if (mb.awoken) call(mb, OnDestroy);
            }
            c.go?.components.Remove(c);
            c.destroyed = true;
        }

        static bool inFrame;
        static string sceneToLoad;

        internal static void loadScene(string sceneName)
        {
            if (inFrame) { sceneToLoad = sceneName; return; }
            foreach (var go in liveObjects.ToArray())
                if (!go.destroyed && go.transform.parentT == null && !go.dontDestroyOnLoad) destroyNow(go);
            liveObjects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            activeScene = sceneName;
            if (sceneBuilder == null || !sceneBuilder(sceneName))
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
        }

        // ---- finding ---------------------------------------------------------------------------------------------
        internal static T findFirst<T>(bool includeInactive = false) where T : Object
        {
            foreach (var go in liveObjects)
            {
                if (go.destroyed || !go.live || (!includeInactive && !go.activeInHierarchy)) continue;
                if (go is T g) return g;
                foreach (var c in go.components) if (!c.destroyed && c is T t) return t;
            }
            return null;
        }

        internal static List<T> findAll<T>(bool includeInactive) where T : Object
        {
            var l = new List<T>();
            foreach (var go in liveObjects)
            {
                if (go.destroyed || !go.live || (!includeInactive && !go.activeInHierarchy)) continue;
                if (go is T g) l.Add(g);
                foreach (var c in go.components) if (!c.destroyed && c is T t) l.Add(t);
            }
            return l;
        }

        internal static T findInChildren<T>(GameObject go, bool includeInactive)
        {
            var c = go.findComponent(typeof(T));
            if (c != null) return (T)(object)c;
            foreach (var ch in go.transform.children)
            {
                if (!includeInactive && !ch.go.activeFlag) continue;
                var r = findInChildren<T>(ch.go, includeInactive);
                if (r != null) return r;
            }
            return default;
        }

        internal static void collectInChildren<T>(GameObject go, bool includeInactive, List<T> into)
        {
            // An object is left out when it is itself deactivated: HologramProp strips a copy it holds under an inactive holder.
            if (!includeInactive && !go.activeFlag) return;
            foreach (var c in go.components) if (!c.destroyed && c is T t) into.Add(t);
            foreach (var ch in go.transform.children) collectInChildren(ch.go, includeInactive, into);
        }

        // ---- Instantiate -------------------------------------------------------------------------------------------
        internal static Object instantiate(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.go;
            if (src == null) return original.cloneAsset();

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            GameObject clone = cloneTree(src, map, pairs);
            foreach (var (s, d) in pairs) copyFields(s, d, map);
            clone.name = src.name + "(Clone)";

            Transform ct = clone.transform, st = src.transform;
            if (pos.HasValue)
            {
                ct.lp = pos.Value; ct.lr = rot.Value;
                if (parent != null) ct.SetParent(parent, true);
            }
            else if (parent != null)
            {
                if (worldSpace) { ct.lp = st.position; ct.lr = st.rotation; ct.ls = st.lossyScale; }
                ct.SetParent(parent, worldSpace);
            }
            else { ct.lp = st.position; ct.lr = st.rotation; }

            if (parent == null || parent.go.live)
            {
                registerTree(clone);
                if (clone.activeInHierarchy) activateTree(clone);
            }
            return map[original];
        }

        static GameObject cloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var dst = new GameObject(src.name, false);
            dst.activeFlag = src.activeFlag;
            dst.layer = src.layer;
            map[src] = dst;
            Transform st = src.transform, dt = dst.transform;
            map[st] = dt;
            dt.lp = st.lp; dt.lr = st.lr; dt.ls = st.ls;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.go = dst;
                if (c is Behaviour b) ((Behaviour)nc).enabledFlag = b.enabledFlag;
                dst.components.Add(nc);
                map[c] = nc;
                pairs.Add((c, nc));
            }
            foreach (var ch in st.children)
            {
                if (ch.go.destroyed) continue;
                var cc = cloneTree(ch.go, map, pairs);
                cc.transform.parentT = dt;
                dt.children.Add(cc.transform);
            }
            return dst;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The fields Unity serializes: public or [SerializeField], not static/readonly/[NonSerialized];
        /// on the stand-in's own component types every instance field (they hold the engine-side values).</summary>
        internal static FieldInfo[] serializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var found)) return found;
            var l = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool standIn = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsLiteral) continue;
                    if (!(standIn || f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    if (!serializable(f.FieldType, 0)) continue;
                    l.Add(f);
                }
            }
            found = l.ToArray();
            fieldCache[type] = found;
            return found;
        }

        static bool serializable(Type t, int depth)
        {
            if (depth > 8) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer) return false;
            // Every struct counts as serializable here, while Unity serializes a custom struct
            // only when its type is marked [Serializable].
            if (t.IsValueType) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && serializable(t.GetElementType(), depth + 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return serializable(t.GetGenericArguments()[0], depth + 1);
            return plainSerializableClass(t);
        }

        static bool plainSerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType
            && t.Assembly != typeof(object).Assembly && !t.Assembly.GetName().Name.StartsWith("System");

        static void copyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in serializedFields(src.GetType()))
                f.SetValue(dst, copyValue(f.GetValue(src), f.FieldType, map, 0));
        }

        static object copyValue(object v, Type type, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
            Type t = v.GetType();
            if (t.IsValueType || v is string) return v;
            if (v is Array a)
            {
                var et = t.GetElementType();
                var na = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(copyValue(a.GetValue(i), et, map, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = t.GetGenericArguments()[0];
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(copyValue(e, et, map, depth + 1));
                return nl;
            }
            if (depth < 10 && plainSerializableClass(t))
            {
                object n;
                try { n = Activator.CreateInstance(t, true); }
                catch (MissingMethodException) { n = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    if (!serializable(f.FieldType, 0)) continue;
                    f.SetValue(n, copyValue(f.GetValue(v), f.FieldType, map, depth + 1));
                }
                return n;
            }
            return v;
        }
    }
}
