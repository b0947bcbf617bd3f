/*
 * Gathers line segments between pairs of connection points and draws them all with one instanced,
 * indirect procedural draw. Each frame, start empties the list, strokeLineWorld appends one
 * segment per call, and end uploads the list to the GPU and records the draw into the render
 * graph's raster command buffer. Buffers and the material live until Dispose. LineToPipeImporter
 * only holds a pipe type.
 */
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public class LineToPipeImporter : MonoBehaviour {
    public PipeType pipeType;
}

public class LinesBatch : System.IDisposable {
    /// <summary>
    /// One entry per drawn segment: both world endpoints plus handle identity and packed colour.
    /// </summary>
    struct PerInstanceData {
        public Vector4 posA;
        public Vector4 posB;
        public Vec4u extra;
    }

    private Material material;
    public float lineWidthInPx = 5f;
    readonly int lineWidthInPxShaderId = Shader.PropertyToID("_lineWidthInPx");
    readonly int perInstanceDataShaderId = Shader.PropertyToID("_PerInstanceData");
    /// <summary>
    /// Starts at -1 so the first end always pushes the width to the material.
    /// </summary>
    private float currentLineWidthInPx = -1f;
    private int perInstanceBufferCapacity = 0;
    private GraphicsBuffer perInstanceBuffer;
    private GraphicsBuffer bufferWithArgs;
    private GraphicsBuffer.IndirectDrawIndexedArgs[] bufferWithArgsData;
    List<PerInstanceData> perInstanceDataList = new();

    public LinesBatch() {
        var lineShader = Shader.Find("Custom/LineShader");
        material = new Material(lineShader);

        var target = GraphicsBuffer.Target.IndirectArguments;
        var count = 1;
        var stride = 5 * sizeof(uint);
        bufferWithArgs = new GraphicsBuffer(target, count, stride);
        // With a non-indexed procedural draw, the first two fields act as vertex count and
        // instance count, so each instance draws six vertices, enough for two triangles.
        bufferWithArgsData = new GraphicsBuffer.IndirectDrawIndexedArgs[] { new GraphicsBuffer.IndirectDrawIndexedArgs() };
        bufferWithArgsData[0].indexCountPerInstance = 6;
    }

    public void start() {
        perInstanceDataList.Clear();
    }

    public void end(RasterGraphContext context) {
        // Returning early on an empty list also keeps SetData from running before the structured
        // buffer has ever been created.
        if (perInstanceDataList.Count == 0) return;

        if (currentLineWidthInPx != lineWidthInPx) {
            material.SetFloat(lineWidthInPxShaderId, lineWidthInPx);
            currentLineWidthInPx = lineWidthInPx;
        }

        // Sizing by the list's Capacity rather than Count means the buffer is only reallocated
        // when the list's backing array grew: with 5 segments and capacity 8, up to 8 segments
        // reuse it. Clear keeps the capacity, so the buffer stays at its peak size.
        if (perInstanceBufferCapacity < perInstanceDataList.Capacity) {
            perInstanceBuffer?.Dispose();
            perInstanceBuffer = new GraphicsBuffer(GraphicsBuffer.Target.Structured, perInstanceDataList.Capacity, System.Runtime.InteropServices.Marshal.SizeOf(typeof(PerInstanceData)));
            perInstanceBufferCapacity = perInstanceDataList.Capacity;
            // A new buffer must be rebound, or the material keeps pointing at the disposed one.
            material.SetBuffer(perInstanceDataShaderId, perInstanceBuffer);
        }

        perInstanceBuffer.SetData(perInstanceDataList, 0, 0, perInstanceDataList.Count);
        bufferWithArgsData[0].instanceCount = (uint)perInstanceDataList.Count;
        bufferWithArgs.SetData(bufferWithArgsData);

        context.cmd.DrawProceduralIndirect(Matrix4x4.identity, material, 0, MeshTopology.Triangles, bufferWithArgs);
    }

    public unsafe void strokeLineWorld(ConnectionPointHandle aHandle, ConnectionPointHandle bHandle) {
        var aCp = aHandle.p;
        var bCp = bHandle.p;

        var col = (Vector3) FluidPrototypes.instance[aCp->currentItemType].pipeViewColor;
        // Each RGB channel is scaled to 0..255 and placed in the top three bytes, leaving the low
        // byte zero: (1, 0.5, 0) gives 255<<24 | 127<<16 = 0xFF7F0000.
        var colPacked = ((uint)(col.x * 255) << 24) | ((uint)(col.y * 255) << 16) | ((uint)(col.z * 255) << 8);

        var extra = new Vec4u {
            x = (uint)aHandle.real.v,
            y = aHandle.real._playerIndexAndGeneration,
            z = colPacked
        };

        perInstanceDataList.Add(new PerInstanceData {
            posA = (Vector4) aCp->getPosition(PiperMain.p.game.world),
            posB = (Vector4) bCp->getPosition(PiperMain.p.game.world),
            extra = extra
        });
    }

    public void Dispose() {
        // The material was created with new in the constructor, so it is destroyed here as well.
        bufferWithArgs.Dispose();
        perInstanceBuffer?.Dispose();
        UnityEngine.Object.Destroy(material);
    }
}
