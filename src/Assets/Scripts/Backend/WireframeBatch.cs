// Draws all instances of a given PropPrototype as wireframes, ie, the wireframes are drawn via GPU instancing

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using static UnityEngine.GraphicsBuffer;

/// <summary>
/// Call order: setMesh or setMeshFromPropBounds first to build the shared geometry and index count,
/// then each frame start(), one add() per instance and end(context), which uploads the instances
/// and records one indirect instanced draw; Dispose frees the mesh, material and both GPU buffers.
/// </summary>
public class WireframeBatch : System.IDisposable
{
    // lineWidthInPx shader property is applied to all instances in a batch
    public float lineWidthInPx = 5;

    /// <summary>
    /// Last width pushed to the material, so SetFloat runs only when lineWidthInPx changes;
    /// starting at -1 makes the first end() send the default 5.
    /// </summary>
    private float currentLineWidthInPx = -1;
    private Mesh mesh;
    private Material material;
    private GraphicsBuffer bufferWithArgs;
    /// <summary>
    /// One-element CPU copy of the indirect arguments: setMesh fills indexCountPerInstance, end
    /// fills instanceCount, and the other fields stay zero from array creation.
    /// </summary>
    private IndirectDrawIndexedArgs[] bufferWithArgsData;
    
    /// <summary>
    /// Element count of perInstanceBuffer; the buffer is only ever replaced by a larger one, never
    /// shrunk.
    /// </summary>
    private int perInstanceBufferCapacity = 0;
    private GraphicsBuffer perInstanceBuffer;
    /// <summary>
    /// Sequential layout keeps the field order, matrix then extra, so Marshal.SizeOf gives the
    /// stride the structured buffer is created with.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct PerInstanceData
    {
        public Matrix4x4 objectMatrix;
        public Vec4u extra;
    };
    List<PerInstanceData> perInstanceDataList = new List<PerInstanceData>();

    private readonly int lineWidthInPxShaderId = UnityEngine.Shader.PropertyToID("_lineWidthInPx");
    private readonly int perInstanceDataShaderId = UnityEngine.Shader.PropertyToID("_PerInstanceData");

    /// <summary>
    /// Three float4 slots and one uint in the same order as WireframeVertex's fields f0, f1, f2,
    /// u0, so the vertex list can be copied as raw structs.
    /// </summary>
    private static VertexAttributeDescriptor[] wireframeVertexAttributes =
    {
        new VertexAttributeDescriptor(VertexAttribute.TexCoord0, VertexAttributeFormat.Float32, 4),
        new VertexAttributeDescriptor(VertexAttribute.TexCoord1, VertexAttributeFormat.Float32, 4),
        new VertexAttributeDescriptor(VertexAttribute.TexCoord2, VertexAttributeFormat.Float32, 4),
        new VertexAttributeDescriptor(VertexAttribute.TexCoord3, VertexAttributeFormat.UInt32, 1),
    }; // Must match WireframeVertex

    private struct WireframeVertex
    {
        /// <summary>
        /// One corner of an edge quad: f0 holds A, f1 holds B with the width in w, f2 holds C; u0
        /// keeps the color in the top three bytes and flags in the low byte (bit 0 side, always 1;
        /// bit 1 sign; bit 2 selectAB). Example: pure red, sign true, selectAB false gives
        /// 0xFF000000 | 3 = 0xFF000003.
        /// </summary>
        public WireframeVertex(Vector3 posA, Vector3 posB, Vector3 posC, bool selectAB, bool sign, float widthInPx, Color color)
        {
            f0 = new Vector4(posA.x, posA.y, posA.z, 0);
            f1 = new Vector4(posB.x, posB.y, posB.z, widthInPx);
            f2 = new Vector4(posC.x, posC.y, posC.z, 0);
            uint signBit = sign ? (uint)1 : (uint)0, side = 1;

            uint selectABFlag = (selectAB ? (uint)1 : (uint)0) << 2, signFlag = signBit << 1;
            uint colorAndFlag = side | signFlag | selectABFlag | 0;

            u0 = ((uint)(color.r * 255) << 24) | ((uint)(color.g * 255) << 16) | ((uint)(color.b * 255) << 8) | colorAndFlag;
        }
        /// <summary>
        /// Vertex for the triangle-mesh part: only the position is set, f1 and f2 are zero so the
        /// width is 0, and the low byte is 0, leaving bit 0 clear unlike edge vertices.
        /// </summary>
        public WireframeVertex(Vector3 pos, Color color)
        {
            f0 = new Vector4(pos.x, pos.y, pos.z, 0);
            f1 = Vector4.zero;
            f2 = Vector4.zero;
            uint caps = 0;
            u0 = ((uint)(color.r * 255) << 24) | ((uint)(color.g * 255) << 16) | ((uint)(color.b * 255) << 8) | caps;
        }
        public Vector4 f0;
        public Vector4 f1;
        public Vector4 f2;
        public uint u0;
    }; // Must match corresponding per-vertex shader structure

    public WireframeBatch()
    {
        mesh = new Mesh();
        UnityEngine.Shader shader = UnityEngine.Shader.Find("Custom/InstancedWireframe");
        material = new Material(shader);
        bufferWithArgs = new GraphicsBuffer(Target.IndirectArguments, 1, IndirectDrawIndexedArgs.size);
        bufferWithArgsData = new GraphicsBuffer.IndirectDrawIndexedArgs[1];
    }

    public void start()
    {
        // Clear keeps the list's capacity, so the GPU buffer sized from it in end() usually stays
        // big enough from frame to frame.
        perInstanceDataList.Clear();
    }

    /// <summary>
    /// The handle's two fields go into extra.x and extra.y, and each color is packed as R, G, B in
    /// the top three bytes with the low byte zero, the same layout the vertices use.
    /// </summary>
    public void add(PropHandle propHandle, UnityEngine.Matrix4x4 objectMatrix, Color32 fillColor, Color32 lineColor)
    {
        uint fillRGB24 = ((uint)fillColor.r << 24) | ((uint)fillColor.g << 16) | ((uint)fillColor.b << 8);
        uint lineRGB24 = ((uint)lineColor.r << 24) | ((uint)lineColor.g << 16) | ((uint)lineColor.b << 8);

        Vec4u extra = new Vec4u
        {
            x = (uint)propHandle.real.v,
            y = propHandle.real._playerIndexAndGeneration,
            z = fillRGB24,
            w = lineRGB24,
        };

        PerInstanceData data = new PerInstanceData
        {
            objectMatrix = objectMatrix,
            extra = extra,
        };
        perInstanceDataList.Add(data);
    }

    public void end(RasterGraphContext context)
    {
        if (0 == perInstanceDataList.Count)
            return;

        if (currentLineWidthInPx != lineWidthInPx)
        {
            material.SetFloat(lineWidthInPxShaderId, lineWidthInPx);
            currentLineWidthInPx = lineWidthInPx;
        }

        // Sizing by Capacity grows the buffer in the list's own steps rather than on every new
        // instance: 5 adds raise the capacity from 4 to 8, so an 8-element buffer is made and
        // reused until a ninth add. A new buffer must be bound to the material again.
        if (perInstanceBufferCapacity < perInstanceDataList.Capacity)
        {
            perInstanceBuffer?.Dispose();
            perInstanceBuffer = new GraphicsBuffer(GraphicsBuffer.Target.Structured, perInstanceDataList.Capacity, Marshal.SizeOf(typeof(PerInstanceData)));
            perInstanceBufferCapacity = perInstanceDataList.Capacity;
            material.SetBuffer(perInstanceDataShaderId, perInstanceBuffer);
        }

        // Only Count elements are uploaded; slots beyond that keep old data but lie past
        // instanceCount and are not drawn.
        perInstanceBuffer.SetData(perInstanceDataList, 0, 0, perInstanceDataList.Count);

        // The whole args entry is uploaded, including the index count from setMesh; if setMesh has
        // not run, that count is zero and nothing is drawn.
        bufferWithArgsData[0].instanceCount = (uint)perInstanceDataList.Count;
        bufferWithArgs.SetData(bufferWithArgsData);
        context.cmd.DrawMeshInstancedIndirect(mesh, 0, material, 0, bufferWithArgs, 0);
    }

    /// <summary>
    /// Rebuilds the shared mesh: each polygon edge becomes a four-vertex, two-triangle quad, the
    /// optional triangle mesh is appended after them, and the total index count is kept for the
    /// indirect draw.
    /// </summary>
    public void setMesh(ComplexPolygonMesh complex, Mesh triangleMesh)
    {
        List<WireframeVertex> verticesList = new List<WireframeVertex>();
        List<uint> indicesList = new List<uint>();

        // Assumes it's already transformed into local space
        void strokeLine(UnityEngine.Vector3 a, UnityEngine.Vector3 b, UnityEngine.Vector3 c, float widthInPx, Color color)
        {
            // Matches the shader exactly
            uint baseVertexIndex = (uint)verticesList.Count;
            // The four corners cover every selectAB and sign pair; for the first edge (base 0) the
            // triangles are 0,1,2 and 1,3,2, and the next edge starts at base 4.
            verticesList.Add(new WireframeVertex(a, b, c, false, true, widthInPx, color));
            verticesList.Add(new WireframeVertex(a, b, c, false, false, widthInPx, color));
            verticesList.Add(new WireframeVertex(a, b, c, true, true, widthInPx, color));
            verticesList.Add(new WireframeVertex(a, b, c, true, false, widthInPx, color));

            // first triang
            indicesList.Add(baseVertexIndex + 0);
            indicesList.Add(baseVertexIndex + 1);
            indicesList.Add(baseVertexIndex + 2);

            // second triang
            indicesList.Add(baseVertexIndex + 1);
            indicesList.Add(baseVertexIndex + 3);
            indicesList.Add(baseVertexIndex + 2);
        }

        // Edges run from f[i] to f[i+1], wrapping so a four-index face also strokes f[3] to f[0].
        foreach (List<short> f in complex.faces)
        {
            for (int i = 0; i < f.Count; i++)
            {
                UnityEngine.Vector3 posA = complex.vertices[f[i]], posB = complex.vertices[f[(i + 1) % f.Count]], posC = default;
                // C is the first face vertex after B not colinear with A and B; for a four-index
                // face with i = 0 the candidates are f[2], f[3], f[0], f[1], and if all are
                // colinear the last one, B itself, is kept.
                for (int j = 0; j < f.Count; j++)
                {
                    posC = complex.vertices[f[(i + 2 + j) % f.Count]];
                    if (Utils.areColinear(posA, posB, posC))
                        continue;

                    break;
                }
                // Each edge is written with width 5 and cyan here; lineWidthInPx reaches the
                // shader separately as a material property.
                strokeLine(posA, posB, posC, 5, Color.cyan);
            }
        }
        // Triangle vertices follow all edge vertices, so their indices are offset by that count;
        // for the box from setMeshFromPropBounds, 24 quads give 96 vertices, so triangle index 0
        // becomes 96.
        if (triangleMesh != null)
        {
            int numVerticesAdded = verticesList.Count;
            UnityEngine.Vector3[] vertices = triangleMesh.vertices;
            foreach (UnityEngine.Vector3 vertex in vertices)
            {
                verticesList.Add(new WireframeVertex(vertex, UnityEngine.Color.black));
            }
            foreach (int index in triangleMesh.GetIndices(0))
            {
                indicesList.Add((uint)(numVerticesAdded + index));
            }
        }

        mesh.SetVertexBufferParams(verticesList.Count, wireframeVertexAttributes);
        mesh.SetIndexBufferParams(indicesList.Count, IndexFormat.UInt32);
        // The vertex layout has no Position attribute, so bounds are not recalculated from it.
        UnityEngine.Rendering.MeshUpdateFlags flags = UnityEngine.Rendering.MeshUpdateFlags.DontRecalculateBounds;
        mesh.SetVertexBufferData(verticesList, 0, 0, verticesList.Count, 0, flags);
        mesh.SetIndexBufferData(indicesList, 0, 0, indicesList.Count, flags);
        mesh.subMeshCount = 1;
        mesh.SetSubMesh(0, new UnityEngine.Rendering.SubMeshDescriptor(0, indicesList.Count, MeshTopology.Triangles), flags);

        bufferWithArgsData[0].indexCountPerInstance = (uint)indicesList.Count;
    }

    /// <summary>
    /// Builds a box from the bounds: eight corners, six four-index faces for the edges and twelve
    /// triangles for the fill. Each box edge lies on two faces, so the 12 edges are stroked twice,
    /// giving 24 quads.
    /// </summary>
    public void setMeshFromPropBounds(PropBounds b)
    {
        Vector3 right_back_bottom = new Vector3(b.xMax, b.yMin, b.zMin);
        Vector3 right_back_top = new Vector3(b.xMax, b.yMin, b.zMax);
        Vector3 right_front_bottom = new Vector3(b.xMax, b.yMax, b.zMin);
        Vector3 right_front_top = new Vector3(b.xMax, b.yMax, b.zMax);
        Vector3 left_back_bottom = new Vector3(b.xMin, b.yMin, b.zMin);
        Vector3 left_back_top = new Vector3(b.xMin, b.yMin, b.zMax);
        Vector3 left_front_bottom = new Vector3(b.xMin, b.yMax, b.zMin);
        Vector3 left_front_top = new Vector3(b.xMin, b.yMax, b.zMax);

        ComplexPolygonMesh complex = new ComplexPolygonMesh();
        complex.vertices.Add(right_back_bottom);
        complex.vertices.Add(right_back_top);
        complex.vertices.Add(right_front_bottom);
        complex.vertices.Add(right_front_top);
        complex.vertices.Add(left_back_bottom);
        complex.vertices.Add(left_back_top);
        complex.vertices.Add(left_front_bottom);
        complex.vertices.Add(left_front_top);
        complex.faces.Add(new List<short> { 3, 2, 0, 1 });
        complex.faces.Add(new List<short> { 5, 7, 3, 1 });
        complex.faces.Add(new List<short> { 4, 6, 7, 5 });
        complex.faces.Add(new List<short> { 2, 6, 4, 0 });
        complex.faces.Add(new List<short> { 6, 2, 3, 7 });
        complex.faces.Add(new List<short> { 4, 5, 1, 0 });

        Mesh triangleMesh = new Mesh();
        var vertices = new System.Collections.Generic.List<Vector3>
        {
            right_back_bottom, // 0
            right_back_top, // 1
            right_front_bottom, // 2
            right_front_top, // 3
            left_back_bottom, // 4
            left_back_top, // 5
            left_front_bottom, // 6
            left_front_top, // 7
            };
        var indices = new System.Collections.Generic.List<int> { 
            2, 3, 0,
            0, 3, 1,
            0, 1, 5,
            5, 4, 0,
            0, 4, 6,
            6, 2, 0,
            6, 4, 5,
            5, 7, 6,
            5, 1, 3,
            3, 7, 5,
            2, 6, 3,
            3, 6, 7
        };
        triangleMesh.SetVertices(vertices);
        triangleMesh.SetIndices(indices, MeshTopology.Triangles, 0);
        this.setMesh(complex, triangleMesh);
    }

    /// <summary>
    /// mesh and material are Unity objects freed with Destroy; perInstanceBuffer stays null if
    /// end() never had instances to upload.
    /// </summary>
    public void Dispose()
    {
        UnityEngine.Object.Destroy(mesh);
        UnityEngine.Object.Destroy(material);
        bufferWithArgs.Dispose();
        perInstanceBuffer?.Dispose();
    }
}
