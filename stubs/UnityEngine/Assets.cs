// Stand-in for UnityEngine (Unity engine): asset holders (Texture, Sprite, Font, Material, Shader, Mesh, AudioClip, TextAsset, GraphicsBuffer).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class ScriptableObject : Object { }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        internal int w, h;
        internal Texture() { }
        public virtual int width { get => w; set => w = value; }
        public virtual int height { get => h; set => h = value; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels = new Color[0];
        internal Texture2D() { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        /// <summary>
        /// The format and mipChain arguments are ignored and pixels are always held as Color
        /// values, where Unity allocates storage in the given format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width; h = height;
            pixels = new Color[width * height];
        }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        /// <summary>
        /// Four bytes per pixel in RGBA order are always read, whatever the format, and data that
        /// is too short fills only the first pixels, where Unity rejects data shorter than the
        /// texture needs.
        /// </summary>
        public void LoadRawTextureData(byte[] data)
        {
            int n = Math.Min(pixels.Length, data.Length / 4);
            for (int i = 0; i < n; i++)
                pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
        }
        /// <summary>
        /// This stub's Apply is empty, while Unity uploads the pixels to the GPU here.
        /// </summary>
        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        internal Texture2D tex;
        internal Rect spriteRect;
        internal Vector2 spritePivot;
        internal Sprite() { }
        public Texture2D texture => tex;
        public Rect rect => spriteRect;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { tex = texture, spriteRect = rect, spritePivot = pivot, name = texture != null ? texture.name : "" };
    }

    public sealed class Font : Object
    {
        internal int size;
        internal Font() { }
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) =>
            new Font { name = fontnames != null && fontnames.Length > 0 ? fontnames[0] : "", size = size };
    }

    public sealed class TextAsset : Object
    {
        string content = "";
        internal TextAsset() { }
        public TextAsset(string text) { content = text ?? ""; }
        public string text => content;
    }

    public sealed class AudioClip : Object
    {
        internal AudioClip() { }
        /// <summary>
        /// This is always 0, where Unity gives the clip's duration in seconds.
        /// </summary>
        public float length => 0f;
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        internal Shader() { }
        /// <summary>
        /// Any name gives a shader, made on first use and reused after, where Unity returns null
        /// for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out var s) || s == null) shaders[name] = s = new Shader { name = name };
            return s;
        }
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }
    }

    public class Material : Object
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source) { shader = source.shader; name = source.name; foreach (var kv in source.values) values[kv.Key] = kv.Value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetFloat(int nameID, float value) => values[nameID] = value;
        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
        public float GetFloat(string name) => values.TryGetValue(Shader.PropertyToID(name), out var v) && v is float f ? f : 0f;
        public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => values[nameID] = value;
        public Color GetColor(string name) => values.TryGetValue(Shader.PropertyToID(name), out var v) && v is Color c ? c : default;
        public void SetBuffer(int nameID, GraphicsBuffer value) => values[nameID] = value;
        public void SetBuffer(string name, GraphicsBuffer value) => values[Shader.PropertyToID(name)] = value;
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();
        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => values[nameID] = value;
        public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
        public void SetVector(string name, Vector4 value) => values[Shader.PropertyToID(name)] = value;
        public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;
        public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;
        public void Clear() => values.Clear();
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Vector3[] norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        readonly List<int[]> subIndices = new List<int[]> { new int[0] };
        readonly List<MeshTopology> subTopology = new List<MeshTopology> { MeshTopology.Triangles };
        int[] indexBuffer = new int[0];
        IList vertexBuffer;
        int vertexBufferCount;
        VertexAttributeDescriptor[] layout = new VertexAttributeDescriptor[0];
        IndexFormat indexFormat;
        Bounds meshBounds;

        public Mesh() { }

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public int vertexCount => verts.Length;
        /// <summary>
        /// The bounds change only in RecalculateBounds, since setting triangles or indices leaves
        /// them as they were, where Unity recalculates bounds on those calls by default.
        /// </summary>
        public Bounds bounds => meshBounds;
        public int[] triangles
        {
            get { var l = new List<int>(); for (int i = 0; i < subIndices.Count; i++) if (subTopology[i] == MeshTopology.Triangles) l.AddRange(subIndices[i]); return l.ToArray(); }
            set { subMeshCount = 1; SetTriangles(value, 0); }
        }
        public int subMeshCount
        {
            get => subIndices.Count;
            set
            {
                while (subIndices.Count < value) { subIndices.Add(new int[0]); subTopology.Add(MeshTopology.Triangles); }
                while (subIndices.Count > value && subIndices.Count > 0) { subIndices.RemoveAt(subIndices.Count - 1); subTopology.RemoveAt(subTopology.Count - 1); }
            }
        }

        public void SetVertices(List<Vector3> inVertices) => verts = inVertices.ToArray();
        /// <summary>
        /// An index past subMeshCount grows the list here, and indices are not checked against the
        /// vertex count, where Unity reports an error and sets nothing.
        /// </summary>
        public void SetTriangles(int[] tris, int submesh)
        {
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            subIndices[submesh] = (int[])tris.Clone();
            subTopology[submesh] = MeshTopology.Triangles;
        }
        public void SetTriangles(List<int> tris, int submesh) => SetTriangles(tris.ToArray(), submesh);
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh)
        {
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            subIndices[submesh] = indices.ToArray();
            subTopology[submesh] = topology;
        }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => SetIndices(new List<int>(indices), topology, submesh);
        public int[] GetTriangles(int submesh) => subTopology[submesh] == MeshTopology.Triangles ? (int[])subIndices[submesh].Clone() : new int[0];
        public int[] GetIndices(int submesh) => (int[])subIndices[submesh].Clone();
        public MeshTopology GetTopology(int submesh) => subTopology[submesh];

        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            foreach (var tri in subIndices)
                for (int i = 0; i + 2 < tri.Length; i += 3)
                {
                    Vector3 a = verts[tri[i]], b = verts[tri[i + 1]], c = verts[tri[i + 2]];
                    Vector3 f = Vector3.Cross(b - a, c - a);
                    n[tri[i]] += f; n[tri[i + 1]] += f; n[tri[i + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { meshBounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            meshBounds = b;
        }

        // Raw GPU-style buffers: kept as given (the stand-in draws nothing).
        public void SetVertexBufferParams(int vertexCount, params VertexAttributeDescriptor[] attributes)
        {
            // Neither vertexCount nor vertices follow these buffers, and the stream and flags
            // arguments are ignored, where in Unity the buffers define the mesh's vertices.
            vertexBufferCount = vertexCount;
            layout = (VertexAttributeDescriptor[])attributes.Clone();
        }
        public void SetVertexBufferData<T>(List<T> data, int dataStart, int meshBufferStart, int count, int stream = 0, MeshUpdateFlags flags = MeshUpdateFlags.Default) where T : struct
        {
            var l = vertexBuffer as List<T>;
            if (l == null) { l = new List<T>(); vertexBuffer = l; }
            while (l.Count < meshBufferStart + count) l.Add(default);
            for (int i = 0; i < count; i++) l[meshBufferStart + i] = data[dataStart + i];
        }
        public void SetIndexBufferParams(int indexCount, IndexFormat format)
        {
            indexFormat = format;
            Array.Resize(ref indexBuffer, indexCount);
        }
        public void SetIndexBufferData<T>(List<T> data, int dataStart, int meshBufferStart, int count, MeshUpdateFlags flags = MeshUpdateFlags.Default) where T : struct
        {
            if (indexBuffer.Length < meshBufferStart + count) Array.Resize(ref indexBuffer, meshBufferStart + count);
            for (int i = 0; i < count; i++) indexBuffer[meshBufferStart + i] = Convert.ToInt32(data[dataStart + i]);
        }
        /// <summary>
        /// Indices are copied out of the index buffer at this call with baseVertex added, so later
        /// SetIndexBufferData writes never reach the submesh, and an out-of-range start or count is
        /// clamped where Unity rejects it.
        /// </summary>
        public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            if (index >= subMeshCount) subMeshCount = index + 1;
            int start = Math.Clamp(desc.indexStart, 0, indexBuffer.Length);
            int n = Math.Clamp(desc.indexCount, 0, indexBuffer.Length - start);
            var idx = new int[n];
            for (int i = 0; i < n; i++) idx[i] = indexBuffer[start + i] + desc.baseVertex;
            subIndices[index] = idx;
            subTopology[index] = desc.topology;
        }

        // A UV sphere of radius 0.5, as Unity's built-in "Sphere.fbx".
        internal static Mesh sphere()
        {
            const int lat = 12, lon = 24;
            var v = new List<Vector3>();
            for (int i = 0; i <= lat; i++)
            {
                float th = MathF.PI * i / lat;
                for (int j = 0; j <= lon; j++)
                {
                    float ph = 2f * MathF.PI * j / lon;
                    v.Add(new Vector3(MathF.Sin(th) * MathF.Cos(ph), MathF.Cos(th), MathF.Sin(th) * MathF.Sin(ph)) * 0.5f);
                }
            }
            var t = new List<int>();
            for (int i = 0; i < lat; i++)
                for (int j = 0; j < lon; j++)
                {
                    int a = i * (lon + 1) + j, b = a + lon + 1;
                    t.Add(a); t.Add(a + 1); t.Add(b);
                    t.Add(a + 1); t.Add(b + 1); t.Add(b);
                }
            var m = new Mesh { name = "Sphere" };
            m.SetVertices(v);
            m.SetTriangles(t.ToArray(), 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }
    }

    public sealed class GraphicsBuffer : IDisposable
    {
        public enum Target { Vertex = 1, Index = 2, CopySource = 4, CopyDestination = 8, Structured = 16, Raw = 32, Append = 64, Counter = 128, IndirectArguments = 256, Constant = 512 }

        public struct IndirectDrawIndexedArgs
        {
            public const int size = 20;
            public uint indexCountPerInstance, instanceCount, startIndex, baseVertexIndex, startInstance;
        }

        public Target target { get; }
        public int count { get; }
        public int stride { get; }
        internal Array data;
        internal bool disposed;

        public GraphicsBuffer(Target target, int count, int stride) { this.target = target; this.count = count; this.stride = stride; }
        public void SetData(Array data) => this.data = (Array)data.Clone();
        /// <summary>
        /// Writes past count are silently dropped, where Unity throws for a range outside the
        /// buffer.
        /// </summary>
        public void SetData<T>(List<T> data, int managedBufferStartIndex, int graphicsBufferStartIndex, int count) where T : struct
        {
            var arr = this.data as T[] ?? new T[this.count];
            for (int i = 0; i < count && graphicsBufferStartIndex + i < arr.Length; i++) arr[graphicsBufferStartIndex + i] = data[managedBufferStartIndex + i];
            this.data = arr;
        }
        public void Dispose() { disposed = true; data = null; }
        public void Release() => Dispose();
    }
}
