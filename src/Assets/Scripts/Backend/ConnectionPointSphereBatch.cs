/*
 * Draws many spheres with one indirect instanced call. Each frame, start clears the instance list
 * and add appends one record per connection point. end then uploads the list to a structured GPU
 * buffer and records the draw on the render graph context's command buffer. The mesh is a copy of
 * Unity's built-in sphere with four-component positions and 16-bit indices. The indirect-argument
 * buffer carries that mesh's index count and the current instance count.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;

public class ConnectionPointSphereBatch : IDisposable
{
    private Mesh mesh;
    private Material material;
    
    GraphicsBuffer bufferWithArgs;
    GraphicsBuffer.IndirectDrawIndexedArgs[] bufferWithArgsData;
    
    int perInstanceBufferCapacity;
    GraphicsBuffer perInstanceBuffer;

    private List<PerInstanceData> perInstanceDataList = new();
    private readonly int perInstanceDataShaderId = Shader.PropertyToID("_PerInstanceData");
 
 
    public ConnectionPointSphereBatch()
    {
        var shader = Shader.Find("Custom/ConnectionPointSphere");
        material = new Material(shader);
        // The buffer holds a single args record. Only indexCountPerInstance (set in setupMesh) and
        // instanceCount (set in end) are written; the other fields stay zero.
        bufferWithArgs = new GraphicsBuffer(GraphicsBuffer.Target.IndirectArguments,
            1,GraphicsBuffer.IndirectDrawIndexedArgs.size);
        bufferWithArgsData = new GraphicsBuffer.IndirectDrawIndexedArgs[1];
        setupMesh();
    }
    
    void setupMesh()
    {
        var meshVerts = new List<ConnectionPointVertex>();
        var triangles = new List<ushort>();
        var sphere = Resources.GetBuiltinResource<Mesh>("Sphere.fbx");

        foreach (var vertex in sphere.vertices)
        {
            meshVerts.Add(new ConnectionPointVertex{pos = new Vector4(vertex.x, vertex.y, vertex.z, 1.0f)});
        }

        foreach (var triangle in sphere.triangles)
        {
            // Indices are narrowed to ushort to match IndexFormat.UInt16, so this mapping holds
            // only while the source mesh has at most 65536 vertices.
            triangles.Add((ushort)triangle);
        }
        
        mesh = new Mesh();
        mesh.SetVertexBufferParams(meshVerts.Count, connectionPointVertexAttributes);
        mesh.SetIndexBufferParams(triangles.Count, IndexFormat.UInt16);
    
        const MeshUpdateFlags flags 
            = MeshUpdateFlags.DontRecalculateBounds;
        mesh.SetVertexBufferData(data: meshVerts, dataStart: 0,meshBufferStart: 0,count: meshVerts.Count, stream: 0,flags: flags);
        mesh.SetIndexBufferData(data: triangles, dataStart: 0, meshBufferStart: 0, count: triangles.Count, flags: flags);
    
        mesh.subMeshCount = 1;
        mesh.SetSubMesh(index: 0, desc: new SubMeshDescriptor(indexStart: 0, indexCount: triangles.Count), flags: flags);
        bufferWithArgsData[0].indexCountPerInstance = (uint)triangles.Count;
    }

    public void start()
    {
        perInstanceDataList.Clear();
    }
    
    public void add(ConnectionPointHandle connectionPointHandle, Vector3 pos, Color32 fillColor, float radiusInMetres, int minRadiusInPixels)
    {
        // Packs RGB into the top three bytes of one uint and leaves the low byte zero. For
        // example, r=255, g=128, b=0 gives 0xFF800000.
        var color = ((uint)fillColor.r << 24) 
                    | ((uint)fillColor.g << 16) 
                    | ((uint)fillColor.b << 8);
        
        // Each instance carries its handle's two fields plus the packed colour, and w stays zero.
        var extra = new Vec4u()
        {
            x = (uint)connectionPointHandle.real.v,
            y = connectionPointHandle.real._playerIndexAndGeneration,
            z = color,
        };
        
        perInstanceDataList.Add(new PerInstanceData()
        {
            objectPos = new Vector4(pos.x, pos.y, pos.z, 1),
            extra = extra,
            radiusInMetres = radiusInMetres,
            minRadiusInPixels = minRadiusInPixels
        });
    }

    public void end(RasterGraphContext context)
    {
        if (perInstanceDataList.Count == 0)
        {
            return;
        }

        // make sure capacity of instance buffer is enough. if not, recreate it to be bigger. Note that we
        // could resize the buffer if there's less instances to draw, but that might cause constant
        // buffer recreation if the amount constantly changes - better to only ever grow the buffer, and not
        // bother if there's extra space at the end that is unused.

        if (perInstanceBufferCapacity < perInstanceDataList.Capacity)
        {
            // The buffer is sized from the list's Capacity, not its Count, so it grows in the same
            // steps as the list. For example, 5 items in a list of capacity 8 give an 8-element
            // buffer.
            perInstanceBuffer?.Dispose();
            perInstanceBuffer = new GraphicsBuffer(
                GraphicsBuffer.Target.Structured,
                perInstanceDataList.Capacity,
                Marshal.SizeOf(typeof(PerInstanceData)));
            perInstanceBufferCapacity = perInstanceDataList.Capacity;

            // Rebinding is needed after every recreation because the old buffer has just been
            // disposed. Otherwise the binding carries over between frames.
            material.SetBuffer(perInstanceDataShaderId, perInstanceBuffer);
        }
 
        
        perInstanceBuffer.SetData(perInstanceDataList, 0, 0, perInstanceDataList.Count);
        // Only Count instances are drawn, so unused slots at the end of the buffer are ignored.
        bufferWithArgsData[0].instanceCount = (uint)perInstanceDataList.Count;
        bufferWithArgs.SetData(bufferWithArgsData);
        
        context.cmd.DrawMeshInstancedIndirect(mesh, 0, material, 0, bufferWithArgs, 0);
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(mesh);
        UnityEngine.Object.Destroy(material);
        bufferWithArgs.Dispose();
        perInstanceBuffer?.Dispose();
    }
    
    static readonly VertexAttributeDescriptor[] connectionPointVertexAttributes =
    {
        new(VertexAttribute.Position, VertexAttributeFormat.Float32, dimension: 4)
    };

    struct ConnectionPointVertex
    {
        public Vector4 pos;
    }

    /// <summary>
    /// This struct is copied byte for byte into the structured buffer, so its field order and sizes
    /// define the per-instance layout. The int pixel radius from add is stored here as a float.
    /// </summary>
    struct PerInstanceData
    {
        public Vector4 objectPos;
        public Vec4u extra;
        public float radiusInMetres;
        public float minRadiusInPixels;
    }
}
