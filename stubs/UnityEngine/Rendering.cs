// Stand-in for UnityEngine (Unity engine): rendering components (Camera, Renderer, LineRenderer, MeshFilter, Light, Animator, TextMesh) as plain holders; an AudioSource plays its clip for the clip's length.
using System.Collections.Generic;
using UnityEngine.Rendering;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f, farClipPlane = 1000f;
        /// <summary>
        /// Returns the first enabled camera on a live, active object, whatever its tag, while
        /// Unity's main is the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (var go in Engine.liveObjects)
                {
                    if (go.destroyed || !go.live || !go.activeInHierarchy) continue;
                    foreach (var c in go.components) if (c is Camera cam && !cam.destroyed && cam.enabled) return cam;
                }
                return null;
            }
        }
    }

    public class Renderer : Component
    {
        internal bool enabledFlag = true;
        internal List<Material> materials = new List<Material>();
        internal Dictionary<int, MaterialPropertyBlock> blocks = new Dictionary<int, MaterialPropertyBlock>();
        public bool enabled { get => enabledFlag; set => enabledFlag = value; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public Material material
        {
            get => materials.Count > 0 ? materials[0] : null;
            set { if (materials.Count == 0) materials.Add(value); else materials[0] = value; }
        }
        /// <summary>
        /// Both names read and write the same material, while Unity's material getter gives the
        /// renderer its own copy on first use and only sharedMaterial returns the shared one.
        /// </summary>
        public Material sharedMaterial { get => material; set => material = value; }
        public void GetMaterials(List<Material> m) { m.Clear(); m.AddRange(materials); }
        public void SetMaterials(List<Material> m) => materials = new List<Material>(m);
        public void GetPropertyBlock(MaterialPropertyBlock properties) => GetPropertyBlock(properties, -1);
        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            properties.values.Clear();
            if (blocks.TryGetValue(materialIndex, out var b)) foreach (var kv in b.values) properties.values[kv.Key] = kv.Value;
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties) => SetPropertyBlock(properties, -1);
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            var b = new MaterialPropertyBlock();
            if (properties != null) foreach (var kv in properties.values) b.values[kv.Key] = kv.Value;
            blocks[materialIndex] = b;
        }
    }

    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        internal Vector3[] points = new Vector3[0];
        public float startWidth = 1f, endWidth = 1f;
        public bool useWorldSpace = true;
        public int positionCount
        {
            get => points.Length;
            set => System.Array.Resize(ref points, System.Math.Max(0, value));
        }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
        public int GetPositions(Vector3[] positions)
        {
            int n = System.Math.Min(positions.Length, points.Length);
            System.Array.Copy(points, positions, n);
            return n;
        }
    }

    public sealed class MeshFilter : Component
    {
        internal Mesh meshValue;
        /// <summary>
        /// mesh and sharedMesh are the same reference here, while Unity's mesh getter duplicates
        /// the shared mesh for this filter on first access.
        /// </summary>
        public Mesh mesh { get => meshValue; set => meshValue = value; }
        public Mesh sharedMesh { get => meshValue; set => meshValue = value; }
    }

    public sealed class TextMesh : Component
    {
        public string text = "";
        public int fontSize;
    }

    public sealed class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
    }

    public sealed class Gradient
    {
        // A default Gradient is white from 0 to 1; no code sets keys.
        public Color Evaluate(float time) => Color.white;
    }

    public sealed class Animator : Behaviour
    {
        internal readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        /// <summary>
        /// Any name is stored and read back without a check, while Unity warns when the controller
        /// has no such parameter.
        /// </summary>
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public int GetInteger(string name) => parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public float spatialBlend;
        internal bool playing;
        float position, playedFrom;
        /// <summary> The play position: it runs on with simulated time while playing. </summary>
        public float time
        {
            get => playing ? position + Time.time - playedFrom : position;
            set { position = value; playedFrom = Time.time; }
        }
        /// <summary> A clip that isn't looped plays for its length (blank clips are 0 long). </summary>
        public bool isPlaying => playing && clip != null && (loop || time < clip.length);
        public void Play() { time = 0; playing = true; }
        public void Stop() { time = 0; playing = false; }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum IndexFormat { UInt16, UInt32 }
    public enum VertexAttribute { Position, Normal, Tangent, Color, TexCoord0, TexCoord1, TexCoord2, TexCoord3, TexCoord4, TexCoord5, TexCoord6, TexCoord7, BlendWeight, BlendIndices }
    public enum VertexAttributeFormat { Float32, Float16, UNorm8, SNorm8, UNorm16, SNorm16, UInt8, SInt8, UInt16, SInt16, UInt32, SInt32 }
    [System.Flags] public enum MeshUpdateFlags { Default = 0, DontValidateIndices = 1, DontResetBoneBounds = 2, DontNotifyMeshUsers = 4, DontRecalculateBounds = 8 }

    public struct VertexAttributeDescriptor
    {
        public VertexAttribute attribute;
        public VertexAttributeFormat format;
        public int dimension;
        public int stream;
        public VertexAttributeDescriptor(VertexAttribute attribute = VertexAttribute.Position, VertexAttributeFormat format = VertexAttributeFormat.Float32, int dimension = 3, int stream = 0)
        { this.attribute = attribute; this.format = format; this.dimension = dimension; this.stream = stream; }
    }

    public struct SubMeshDescriptor
    {
        public int indexStart, indexCount, baseVertex;
        public MeshTopology topology;
        public SubMeshDescriptor(int indexStart, int indexCount, MeshTopology topology = MeshTopology.Triangles)
        { this.indexStart = indexStart; this.indexCount = indexCount; this.topology = topology; baseVertex = 0; }
    }

    /// <summary>Records the draws it is given; the stand-in renders nothing.</summary>
    public class RasterCommandBuffer
    {
        public int drawCount;
        public void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, int shaderPass, GraphicsBuffer bufferWithArgs, int argsOffset = 0) => drawCount++;
        public void DrawProceduralIndirect(Matrix4x4 matrix, Material material, int shaderPass, MeshTopology topology, GraphicsBuffer bufferWithArgs) => drawCount++;
    }
}

namespace UnityEngine.Rendering.RenderGraphModule
{
    public struct RasterGraphContext
    {
        public RasterCommandBuffer cmd;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalAdditionalCameraData
    {
        public class LightCullingState { public int lastShadowRequestCount; }
        public readonly LightCullingState lightCullingState = new LightCullingState();
    }

    public static class CameraExtensions
    {
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Camera, UniversalAdditionalCameraData> data = new System.Runtime.CompilerServices.ConditionalWeakTable<Camera, UniversalAdditionalCameraData>();
        /// <summary>
        /// The data is kept in a weak side table keyed by camera rather than as a component, while
        /// URP adds a UniversalAdditionalCameraData component to the camera's object when it is
        /// missing.
        /// </summary>
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera) => data.GetValue(camera, _ => new UniversalAdditionalCameraData());
    }
}
