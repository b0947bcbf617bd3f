// Stand-in for Unity.Mathematics, Unity.Collections and com.unity.splines: the few types the pipe-mesh code uses, computed for real.
#pragma warning disable CS8981 // lower-case type names, as Unity.Mathematics has them
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Mathematics;

namespace Unity.Mathematics
{
    public struct float2
    {
        public float x, y;
        public float2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator float2(UnityEngine.Vector2 v) => new float2(v.x, v.y);
        public static implicit operator UnityEngine.Vector2(float2 v) => new UnityEngine.Vector2(v.x, v.y);
    }

    /// <summary>
    /// This stub has only fields and Vector3 conversions. Unity.Mathematics float3 has its own
    /// operators, so sums such as Position + ra * TangentOut below go through Vector3 here.
    /// </summary>
    public struct float3
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);
    }

    public struct float4
    {
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct float4x4
    {
        public float4 c0, c1, c2, c3;
        public float4x4(float4 c0, float4 c1, float4 c2, float4 c3) { this.c0 = c0; this.c1 = c1; this.c2 = c2; this.c3 = c3; }
        public static readonly float4x4 identity = new float4x4(new float4(1, 0, 0, 0), new float4(0, 1, 0, 0), new float4(0, 0, 1, 0), new float4(0, 0, 0, 1));
        internal UnityEngine.Vector3 point(UnityEngine.Vector3 p) => new UnityEngine.Vector3(
            c0.x * p.x + c1.x * p.y + c2.x * p.z + c3.x, c0.y * p.x + c1.y * p.y + c2.y * p.z + c3.y, c0.z * p.x + c1.z * p.y + c2.z * p.z + c3.z);
        internal UnityEngine.Vector3 vector(UnityEngine.Vector3 p) => new UnityEngine.Vector3(
            c0.x * p.x + c1.x * p.y + c2.x * p.z, c0.y * p.x + c1.y * p.y + c2.y * p.z, c0.z * p.x + c1.z * p.y + c2.z * p.z);
    }

    public struct quaternion
    {
        public float4 value;
        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
        public static implicit operator quaternion(UnityEngine.Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
        public static implicit operator UnityEngine.Quaternion(quaternion q) => new UnityEngine.Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);
    }
}

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4 }
}

namespace UnityEngine.Splines
{
    public struct BezierKnot
    {
        public float3 Position, TangentIn, TangentOut;
        public quaternion Rotation;
        public BezierKnot(float3 position, float3 tangentIn, float3 tangentOut, quaternion rotation)
        { Position = position; TangentIn = tangentIn; TangentOut = tangentOut; Rotation = rotation; }
    }

    // Not in stock com.unity.splines: the project's patched package has it.
    public enum UpVectorCalcType { Default, TowardsNextKnot }

    public class Spline
    {
        readonly List<BezierKnot> knots = new List<BezierKnot>();
        public UpVectorCalcType UpVectorCalcType { get; set; }
        public bool Closed { get; set; }
        public int Count => knots.Count;
        public BezierKnot this[int i] => knots[i];
        public void Clear() => knots.Clear();
        public void Add(BezierKnot knot) => knots.Add(knot);
    }

    public class SplineContainer : MonoBehaviour
    {
        public Spline spline = new Spline();
        public Spline Spline { get => spline; set => spline = value; }
    }

    public class SplineExtrude : MonoBehaviour { }

    /// <summary>Cubic Bezier curves between the knots; tangents are in the knot's rotated frame, as in Unity.</summary>
    public struct NativeSpline : IDisposable
    {
        internal Vector3[] p;      // 4 control points per curve
        internal Vector3[] ups;    // up vector at each curve's start and end
        internal float[] lengths;
        internal bool closed;

        /// <summary>
        /// splits, cacheUpVectors and allocator are ignored here, the data sits in managed arrays,
        /// and Dispose frees nothing. The com.unity.splines NativeSpline allocates native memory
        /// with the allocator and releases it in Dispose.
        /// </summary>
        public NativeSpline(IReadOnlyList<BezierKnot> knots, IReadOnlyList<int> splits, bool closed, float4x4 transform, bool cacheUpVectors, Allocator allocator)
        {
            this.closed = closed;
            int n = knots.Count;
            int curves = n < 2 ? 0 : (closed ? n : n - 1);
            p = new Vector3[curves * 4];
            ups = new Vector3[curves * 2];
            lengths = new float[curves];
            for (int c = 0; c < curves; c++)
            {
                BezierKnot a = knots[c], b = knots[(c + 1) % n];
                Quaternion ra = a.Rotation, rb = b.Rotation;
                p[c * 4] = transform.point(a.Position);
                p[c * 4 + 1] = transform.point(a.Position + ra * a.TangentOut);
                p[c * 4 + 2] = transform.point(b.Position + rb * b.TangentIn);
                p[c * 4 + 3] = transform.point(b.Position);
                ups[c * 2] = transform.vector(ra * Vector3.up).normalized;
                ups[c * 2 + 1] = transform.vector(rb * Vector3.up).normalized;
                float len = 0; Vector3 prev = p[c * 4];
                for (int s = 1; s <= 16; s++) { Vector3 q = point(c, s / 16f); len += Vector3.Distance(prev, q); prev = q; }
                lengths[c] = len;
            }
        }

        public int Count => lengths?.Length ?? 0;
        public float GetLength() { float l = 0; if (lengths != null) foreach (var x in lengths) l += x; return l; }
        public void Dispose() { }

        internal Vector3 point(int c, float t)
        {
            float u = 1 - t;
            return u * u * u * p[c * 4] + 3 * u * u * t * p[c * 4 + 1] + 3 * u * t * t * p[c * 4 + 2] + t * t * t * p[c * 4 + 3];
        }
        internal Vector3 tangent(int c, float t)
        {
            float u = 1 - t;
            return 3 * u * u * (p[c * 4 + 1] - p[c * 4]) + 6 * u * t * (p[c * 4 + 2] - p[c * 4 + 1]) + 3 * t * t * (p[c * 4 + 3] - p[c * 4 + 2]);
        }
        internal void locate(float t, out int curve, out float local)
        {
            curve = 0; local = 0;
            if (Count == 0) return;
            float target = Mathf.Clamp01(t) * GetLength();
            for (curve = 0; curve < Count - 1 && target > lengths[curve]; curve++) target -= lengths[curve];
            local = lengths[curve] > 0 ? Mathf.Clamp01(target / lengths[curve]) : 0f;
        }
    }

    public static class SplineUtility
    {
        public static bool Evaluate(this NativeSpline spline, float t, out float3 position, out float3 tangent, out float3 upVector)
        {
            if (spline.Count == 0) { position = default; tangent = default; upVector = Vector3.up; return false; }
            spline.locate(t, out int c, out float u);
            position = spline.point(c, u);
            tangent = spline.tangent(c, u);
            upVector = Vector3.Lerp(spline.ups[c * 2], spline.ups[c * 2 + 1], u).normalized;
            return true;
        }
    }

    public static class SplineMesh
    {
        /// <summary>Sweeps a circle of the radius along each spline into the mesh (a real tube mesh; nothing draws it).</summary>
        public static void Extrude(IReadOnlyList<NativeSpline> splines, Mesh mesh, float radius, int sides, float segmentsPerUnit, bool capped, float2 range)
        {
            var verts = new List<Vector3>();
            var tris = new List<int>();
            // capped is ignored here, so the tube is left with open ends. SplineMesh.Extrude in
            // com.unity.splines adds end caps when capped is true.
            sides = Math.Max(3, sides);
            foreach (var s in splines)
            {
                float from = Mathf.Clamp01(range.x), to = Mathf.Clamp01(range.y);
                int segs = Math.Max(1, (int)MathF.Ceiling(s.GetLength() * (to - from) * segmentsPerUnit));
                int baseIndex = verts.Count;
                for (int i = 0; i <= segs; i++)
                {
                    s.Evaluate(from + (to - from) * i / segs, out var pos, out var tan, out var up);
                    Quaternion rot = ((Vector3)tan).sqrMagnitude > 0 ? Quaternion.LookRotation(tan, up) : Quaternion.identity;
                    for (int k = 0; k < sides; k++)
                    {
                        float a = 2 * MathF.PI * k / sides;
                        verts.Add(pos + rot * new Vector3(MathF.Cos(a) * radius, MathF.Sin(a) * radius, 0));
                    }
                }
                for (int i = 0; i < segs; i++)
                    for (int k = 0; k < sides; k++)
                    {
                        int a = baseIndex + i * sides + k, b = baseIndex + i * sides + (k + 1) % sides;
                        tris.Add(a); tris.Add(a + sides); tris.Add(b);
                        tris.Add(b); tris.Add(a + sides); tris.Add(b + sides);
                    }
            }
            mesh.subMeshCount = 1;
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris.ToArray(), 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
        }
    }
}
