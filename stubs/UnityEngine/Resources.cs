// Stand-in for UnityEngine (Unity engine): Resources.Load over placeholder prefabs (*.prefab.json), text assets and the art list.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<(string, Type), Object> assets = new Dictionary<(string, Type), Object>();
        static readonly Dictionary<string, Mesh> builtin = new Dictionary<string, Mesh>();
        static HashSet<string> art;
        static string artDir;

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            path = path.Replace('\\', '/').Trim();
            Type type = systemTypeInstance ?? typeof(Object);
            string dir = Engine.resourcesPath;

            GameObject prefab = loadPrefab(dir, path);
            if (prefab != null)
            {
                if (type.IsAssignableFrom(typeof(GameObject))) return prefab;
                if (typeof(Component).IsAssignableFrom(type) || type.IsInterface) return prefab.findComponent(type);
                return null;
            }

            if (assets.TryGetValue((path, type), out var cached)) return cached;
            Object asset = null;
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                foreach (var ext in new[] { ".txt", ".json", ".bytes", ".csv", ".xml" })
                {
                    string f = Path.Combine(dir, path + ext);
                    if (File.Exists(f)) { asset = new TextAsset(File.ReadAllText(f)) { name = Path.GetFileName(path) }; break; }
                }
            }
            // A path listed in art.txt gives a new blank instance of the requested asset type with
            // only its name set, while Unity loads the asset's stored content.
            if (asset == null && artPaths(dir).Contains(path) && !type.IsAbstract && typeof(Object).IsAssignableFrom(type)
                && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && type != typeof(Object))
            {
                asset = (Object)Activator.CreateInstance(type, true);
                asset.name = path.Substring(path.LastIndexOf('/') + 1);
            }
            if (asset != null) assets[(path, type)] = asset;
            return asset;
        }

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            // Only Sphere.fbx requested as a Mesh is known; other built-in resources that Unity
            // provides, such as Cube.fbx, end in the error below and null.
            if (typeof(T) == typeof(Mesh) && path == "Sphere.fbx")
            {
                if (!builtin.TryGetValue(path, out var m)) builtin[path] = m = Mesh.sphere();
                return m as T;
            }
            Debug.LogError("The resource " + path + " could not be loaded from the resource file!");
            return null;
        }

        static HashSet<string> artPaths(string dir)
        {
            if (art != null && artDir == dir) return art;
            art = new HashSet<string>();
            artDir = dir;
            string f = Path.Combine(dir, "art.txt");
            if (File.Exists(f))
                foreach (var line in File.ReadAllLines(f))
                {
                    var l = line.Trim().Replace('\\', '/');
                    if (l.Length > 0 && !l.StartsWith("#")) art.Add(l);
                }
            return art;
        }

        // ---- placeholder prefabs ---------------------------------------------------------------------------------
        static GameObject loadPrefab(string dir, string path)
        {
            if (prefabs.TryGetValue(path, out var found) && found != null) return found;
            string file = Path.Combine(dir, path + ".prefab.json");
            if (!File.Exists(file)) return null;
            GameObject root;
            try
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
                var pending = new List<(object, JsonElement)>();
                root = build(doc.RootElement, null, pending, path);
                foreach (var (comp, fields) in pending) setFields(comp, fields, root, path);
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is FormatException)
            {
                Debug.LogError("Resources: bad prefab " + path + ": " + e.Message);
                return null;
            }
            prefabs[path] = root;
            return root;
        }

        static GameObject build(JsonElement e, Transform parent, List<(object, JsonElement)> pending, string path)
        {
            string name = e.TryGetProperty("name", out var n) ? n.GetString() : "GameObject";
            var go = new GameObject(name, false);
            Transform t = go.transform;
            if (e.TryGetProperty("active", out var a)) go.activeFlag = a.GetBoolean();
            if (e.TryGetProperty("layer", out var l)) go.layer = l.ValueKind == JsonValueKind.String ? LayerMask.NameToLayer(l.GetString()) : l.GetInt32();
            if (e.TryGetProperty("position", out var p)) t.lp = (Vector3)convert(p, typeof(Vector3), null, path);
            if (e.TryGetProperty("rotation", out var r)) t.lr = (Quaternion)convert(r, typeof(Quaternion), null, path);
            if (e.TryGetProperty("scale", out var s)) t.ls = (Vector3)convert(s, typeof(Vector3), null, path);
            if (parent != null) { t.parentT = parent; parent.children.Add(t); }
            if (e.TryGetProperty("components", out var comps))
                foreach (var c in comps.EnumerateArray())
                {
                    string typeName = c.GetProperty("type").GetString();
                    Type ct = findType(typeName);
                    if (ct == null || !typeof(Component).IsAssignableFrom(ct))
                    {
                        Debug.LogError("Resources: prefab " + path + ": unknown component type " + typeName);
                        continue;
                    }
                    Component comp = ct == typeof(Transform) ? t : (Component)Activator.CreateInstance(ct, true);
                    if (comp != t) { comp.go = go; go.components.Add(comp); }
                    if (comp is Behaviour b && c.TryGetProperty("enabled", out var en)) b.enabledFlag = en.GetBoolean();
                    if (c.TryGetProperty("fields", out var fields)) pending.Add((comp, fields));
                }
            if (e.TryGetProperty("children", out var children))
                foreach (var ch in children.EnumerateArray()) build(ch, t, pending, path);
            return go;
        }

        static void setFields(object target, JsonElement fields, GameObject root, string path)
        {
            Type type = target.GetType();
            foreach (var prop in fields.EnumerateObject())
            {
                FieldInfo f = findField(type, prop.Name);
                if (f != null) { f.SetValue(target, convert(prop.Value, f.FieldType, root, path)); continue; }
                PropertyInfo pi = type.GetProperty(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (pi != null && pi.CanWrite) { pi.SetValue(target, convert(prop.Value, pi.PropertyType, root, path)); continue; }
                Debug.LogWarning("Resources: prefab " + path + ": " + type.Name + " has no field " + prop.Name);
            }
        }

        static FieldInfo findField(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) return f;
            }
            return null;
        }

        static float[] floats(JsonElement v)
        {
            var l = new List<float>();
            foreach (var x in v.EnumerateArray()) l.Add((float)x.GetDouble());
            return l.ToArray();
        }

        static object convert(JsonElement v, Type t, GameObject root, string path)
        {
            if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            Type nt = Nullable.GetUnderlyingType(t);
            if (nt != null) return convert(v, nt, root, path);
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (t.IsEnum)
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
            if (t == typeof(bool)) return v.GetBoolean();
            if (t == typeof(float)) return (float)v.GetDouble();
            if (t == typeof(double)) return v.GetDouble();
            if (t.IsPrimitive) return Convert.ChangeType(v.TryGetInt64(out long lv) ? (object)lv : v.GetDouble(), t);
            if (t == typeof(Vector3)) { var f = floats(v); return new Vector3(f[0], f[1], f.Length > 2 ? f[2] : 0); }
            if (t == typeof(Vector2)) { var f = floats(v); return new Vector2(f[0], f[1]); }
            if (t == typeof(Vector4)) { var f = floats(v); return new Vector4(f[0], f[1], f[2], f.Length > 3 ? f[3] : 0); }
            if (t == typeof(Quaternion)) { var f = floats(v); return f.Length == 4 ? new Quaternion(f[0], f[1], f[2], f[3]) : Quaternion.Euler(f[0], f[1], f[2]); }
            if (t == typeof(Color)) { var f = floats(v); return new Color(f[0], f[1], f[2], f.Length > 3 ? f[3] : 1f); }
            if (t == typeof(Color32)) { var f = floats(v); return new Color32((byte)f[0], (byte)f[1], (byte)f[2], f.Length > 3 ? (byte)f[3] : (byte)255); }
            if (t == typeof(Rect)) { var f = floats(v); return new Rect(f[0], f[1], f[2], f[3]); }

            if (v.ValueKind == JsonValueKind.String)
            {
                string s = v.GetString();
                if (s.StartsWith("res:")) return Load(s.Substring(4), t);
                if (s.StartsWith("@")) return resolveRef(s, t, root, path);
            }
            if (v.ValueKind == JsonValueKind.Array)
            {
                if (t.IsArray)
                {
                    var et = t.GetElementType();
                    var arr = Array.CreateInstance(et, v.GetArrayLength());
                    int i = 0;
                    foreach (var x in v.EnumerateArray()) arr.SetValue(convert(x, et, root, path), i++);
                    return arr;
                }
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var et = t.GetGenericArguments()[0];
                    var list = (IList)Activator.CreateInstance(t);
                    foreach (var x in v.EnumerateArray()) list.Add(convert(x, et, root, path));
                    return list;
                }
            }
            if (v.ValueKind == JsonValueKind.Object && !typeof(Object).IsAssignableFrom(t))
            {
                object o = t.IsValueType ? Activator.CreateInstance(t) : Activator.CreateInstance(t, true);
                setFields(o, v, root, path);
                return o;
            }
            throw new FormatException("cannot read " + v.GetRawText() + " as " + t.Name);
        }

        static object resolveRef(string s, Type t, GameObject root, string path)
        {
            string typeName = null;
            int colon = s.IndexOf(':');
            if (colon >= 0) { typeName = s.Substring(colon + 1); s = s.Substring(0, colon); }
            string rel = s.Substring(1).Trim('/');
            Transform tr = rel.Length == 0 ? root.transform : root.transform.Find(rel);
            if (tr == null) { Debug.LogError("Resources: prefab " + path + ": no object at " + s); return null; }
            if (typeName != null)
            {
                Type ct = findType(typeName);
                var comp = ct != null ? tr.go.findComponent(ct) : null;
                if (comp == null) Debug.LogError("Resources: prefab " + path + ": no " + typeName + " at " + s);
                return comp;
            }
            if (t.IsAssignableFrom(typeof(GameObject))) return tr.go;
            if (t == typeof(Transform)) return tr;
            return tr.go.findComponent(t);
        }

        // ---- type lookup by class name -------------------------------------------------------------------------------
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        internal static Type findType(string name)
        {
            if (typeCache.TryGetValue(name, out var t)) return t;
            var asms = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            asms.Sort((a, b) => rank(a).CompareTo(rank(b)));
            foreach (var asm in asms)
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, x => x != null); }
                foreach (var c in types)
                    if ((c.Name == name || c.FullName == name) && typeof(Component).IsAssignableFrom(c)) { t = c; break; }
                if (t != null) break;
            }
            typeCache[name] = t;
            return t;
        }

        static int rank(Assembly a)
        {
            string n = a.GetName().Name;
            if (n == "Assembly-CSharp") return 0;
            if (a == typeof(Object).Assembly) return 1;
            if (n.StartsWith("System") || n.StartsWith("Microsoft") || n == "mscorlib" || n == "netstandard") return 3;
            return 2;
        }
    }
}
