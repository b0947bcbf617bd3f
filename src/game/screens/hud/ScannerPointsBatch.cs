/*
 * Draws a large point cloud with one indirect instanced draw: a single quad mesh is instanced once
 * per point, and each instance reads its position from a structured GPU buffer. The constructor
 * builds the material, the quad and both buffers. Callers write positions into points, set
 * scannerPointSizeInPx, then call draw inside a raster render-graph pass. Dispose releases the
 * mesh, the material and both buffers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

public class ScannerPointsBatch : IDisposable
{
    /// <summary>
    /// Vertex layout for the quad: one Vector4 per vertex, which must match the single four-float
    /// TexCoord0 attribute in lineVertexAttributes for SetVertexBufferData to read it correctly.
    /// </summary>
    struct ScannerPointVertex
    {
        public Vector4 pos;
    }

    private Mesh mesh;
    private Material material;
    private GraphicsBuffer bufferWithArgs;
    private GraphicsBuffer.IndirectDrawIndexedArgs[] bufferWithArgsData;

    static VertexAttributeDescriptor[] lineVertexAttributes = new[]
    {
            new VertexAttributeDescriptor(VertexAttribute.TexCoord0, VertexAttributeFormat.Float32, 4),
        };

    public const int POINTS_COUNT = 300000;

    GraphicsBuffer perInstanceBuffer;
    /// <summary>
    /// Flat x, y, z triples: point i occupies indices 3i to 3i+2, so point 2 sits at 6, 7, 8, and
    /// 300000 points give 900000 floats.
    /// </summary>
    public readonly float[] points = new float[POINTS_COUNT * 3];
    /// <summary>
    /// Starts at -1 so the first draw always differs from scannerPointSizeInPx and pushes the size
    /// to the material.
    /// </summary>
    float currentScannerPointSizeInPx = -1;
    public float scannerPointSizeInPx = 5f;

    readonly int scannerPointSizeInPxShaderId = Shader.PropertyToID("_scannerPointSizeInPx");
    readonly int perInstanceDataShaderId = Shader.PropertyToID("_PerInstanceData");

    public ScannerPointsBatch()
    {
        Shader scannerShader = Shader.Find("Custom/ScannerPointsShader");
        material = new Material(scannerShader);

        bufferWithArgs = new GraphicsBuffer(GraphicsBuffer.Target.IndirectArguments, 1, GraphicsBuffer.IndirectDrawIndexedArgs.size);
        bufferWithArgsData = new GraphicsBuffer.IndirectDrawIndexedArgs[1];

        // Must run after bufferWithArgsData is allocated, because it writes indexCountPerInstance
        // into it; the arguments are uploaded only after instanceCount is also set.
        setupBaseMesh();

        // each point will consist of 3 floats (x, y, z)
        perInstanceBuffer = new GraphicsBuffer(GraphicsBuffer.Target.Structured, points.Length, Marshal.SizeOf(typeof(float)));
        material.SetBuffer(perInstanceDataShaderId, perInstanceBuffer);

        bufferWithArgsData[0].instanceCount = POINTS_COUNT;
        bufferWithArgs.SetData(bufferWithArgsData);
    }

    public void draw(RasterGraphContext context)
    {
        if (currentScannerPointSizeInPx != scannerPointSizeInPx)
        {
            material.SetFloat(scannerPointSizeInPxShaderId, scannerPointSizeInPx);
            currentScannerPointSizeInPx = scannerPointSizeInPx;
        }

        // Every call uploads all 900000 floats and draws all 300000 instances, whatever part of
        // points the caller has filled.
        perInstanceBuffer.SetData(points);

        context.cmd.DrawMeshInstancedIndirect(mesh, 0, material, 0, bufferWithArgs);
    }

    void setupBaseMesh()
    {
        // 0 -- 1
        // |    |
        // 2 -- 3
        var meshVertices = new List<ScannerPointVertex>();
        var meshIndices = new List<uint>();

        Vector4 v0 = new Vector4(-1, -1, 0, 0);
        Vector4 v1 = new Vector4(1, -1, 0, 0);
        Vector4 v2 = new Vector4(-1, 1, 0, 0);
        Vector4 v3 = new Vector4(1, 1, 0, 0);

        uint baseIndex = (uint)meshVertices.Count; // index into vertex array for this square
        meshVertices.Add(new ScannerPointVertex() { pos = v0 });
        meshVertices.Add(new ScannerPointVertex() { pos = v1 });
        meshVertices.Add(new ScannerPointVertex() { pos = v2 });
        meshVertices.Add(new ScannerPointVertex() { pos = v3 });
        meshIndices.Add(baseIndex);
        meshIndices.Add(baseIndex + 1);
        meshIndices.Add(baseIndex + 2);
        meshIndices.Add(baseIndex + 1);
        meshIndices.Add(baseIndex + 3);
        meshIndices.Add(baseIndex + 2);

        mesh = new Mesh();
        mesh.SetVertexBufferParams(meshVertices.Count, lineVertexAttributes);
        mesh.SetIndexBufferParams(meshIndices.Count, IndexFormat.UInt32);
        var flags = MeshUpdateFlags.DontRecalculateBounds;
        mesh.SetVertexBufferData(meshVertices, 0, 0, meshVertices.Count, 0, flags);
        mesh.SetIndexBufferData(meshIndices, 0, 0, meshIndices.Count, flags);
        mesh.subMeshCount = 1;
        mesh.SetSubMesh(0, new SubMeshDescriptor(0, meshIndices.Count, MeshTopology.Triangles), flags);

        bufferWithArgsData[0].indexCountPerInstance = (uint)meshIndices.Count;
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(mesh);
        UnityEngine.Object.Destroy(material);
        bufferWithArgs.Dispose();
        perInstanceBuffer.Dispose();
    }
}
