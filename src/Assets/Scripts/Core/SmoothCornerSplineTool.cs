using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Splines;

/// <summary>
/// Generates a Spline made out of BezierKnots by taking a list of Vector3s
/// and making a smooth corner at each point.
/// </summary>
public static class SmoothCornerSplineTool
{
    /// <summary>
    /// The offset is moved back by this much to make the spline
    /// render similarly to how A* looks in the pathfinding editor.
    /// </summary>
    private const float tinyOffset = 0.0001f;
    private struct State
    {
        public float off;
        public float cpOff;
        public Vector3 prevUp;
        public Vector3 prevTangent;
        public List<BezierKnot> knots;
    }
    public static List<BezierKnot> generate(List<Vector3> points, float off, float cpOff, bool closed = false)
    {
        State state = new State() { off = off, cpOff = cpOff, knots = new List<BezierKnot>() };

        // Drops consecutive points closer than about 0.014 (squared distance under 0.0002). This
        // edits the caller's list in place. It also keeps zero-length segments out of
        // addCornerPoints, which divides by segment length.
        for(int i = 1; i < points.Count; )
        {
            if(Vector3.SqrMagnitude(points[i] - points[i-1]) < 0.0002f)
            {
                points.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }
        // Fewer than two distinct points yield an empty knot list.
        if(points.Count < 2)
        {
            return state.knots;
        }

        // A closing point that repeats the first one would make a zero-length wrap-around segment,
        // so it is dropped.
        if(closed && points.Count > 2 && Vector3.SqrMagnitude(points[points.Count-1] - points[0]) < 0.0002f)
        {
            points.RemoveAt(points.Count-1);
        }
        // A closed request left with only two points is built as an open line.
        if(closed && points.Count >= 3)
        {
            int count = points.Count;
            // The frame is seeded with the direction arriving at point 0 from the last point. This
            // keeps the first corner's rotation consistent with the wrap-around.
            seedFrame(points[0] - points[count-1], ref state);

            // A closed loop has no end knots. Every point becomes a rounded corner of three knots.
            for(int i = 0; i < count; i++)
            {
                Vector3 prev = points[(i - 1 + count) % count];
                Vector3 cur = points[i];
                Vector3 next = points[(i + 1) % count];
                addCornerPoints(prev, cur, next, ref state);
            }
            return state.knots;
        }
        else
        {
            // Unclosed line.
            Vector3 p0 = points[0];
            Vector3 p1 = points[1];
            Vector3 tangent0 = p1 - p0;
            seedFrame(tangent0, ref state);
            // Add first point
            add(p0, tangent0, Vector3.back * cpOff, Vector3.forward * SmoothCornerSplineTool.tinyOffset, ref state);
            for(int i = 1; i < points.Count-1; i++)
            {
                Vector3 prev = points[i-1];
                Vector3 cur = points[i];
                Vector3 next = points[i+1];
                addCornerPoints(prev, cur, next, ref state);
            }
            // Add last point
            Vector3 pLast = points[points.Count-1];
            Vector3 secLast = points[points.Count-2];
            Vector3 tangentLast = pLast - secLast;

            add(pLast, tangentLast, Vector3.back * SmoothCornerSplineTool.tinyOffset, Vector3.forward * SmoothCornerSplineTool.tinyOffset, ref state);
            return state.knots;
        }
    }
    static void seedFrame(Vector3 tangent, ref State state)
    {
        Vector3 arbitraryAxis;
        // The helper axis is chosen away from the tangent's dominant component, so the cross
        // product is not zero for a nonzero tangent.
        if(Math.Abs(tangent.x) > Math.Abs(tangent.y))
        {
            arbitraryAxis = new Vector3(0f, 1f, 0f);
        }
        else
        {
            arbitraryAxis = new Vector3(1f, 0f, 0f);
        }
        state.prevUp = Vector3.Cross(tangent, arbitraryAxis).normalized;
        state.prevTangent = tangent;
    }
    /// <summary>
    /// Creates a BezierKnot and adds it to the knots list.
    /// </summary>
    /// <param name="pos">The position of the BezierKnot.</param>
    /// <param name="tangent">The tangent of the position.</param>
    /// <param name="tangentIn">The tangentIn of the point.</param>
    /// <param name="tangentOut">The tangentOut of the point.</param>
    /// <param name="state">Holds the previous frame used to calculate a BezierKnot's rotation and the list of knots to add this BezierKnot to.</param>
    static void add(Vector3 pos, Vector3 tangent, Vector3 tangentIn, Vector3 tangentOut, ref State state)
    {
        // Carries the previous up vector through the change in tangent instead of recomputing it.
        // This keeps knot roll from flipping along the path.
        Quaternion deltaRot = Quaternion.FromToRotation(state.prevTangent, tangent);
        state.prevUp = deltaRot * state.prevUp;

        Quaternion rot = Quaternion.LookRotation(tangent, state.prevUp);

        // BezierKnot tangents are in the knot's local space. Vector3.forward and back therefore
        // point along the knot's rotation, which faces the tangent.
        state.knots.Add(new BezierKnot(pos, tangentIn, tangentOut, rot));
        state.prevTangent = tangent;
    }
    /// <summary>
    /// Adds 3 points, tangents, and normals to the inputs, to produce a rounded corner around the middle point.
    /// </summary>
    /// <param name="a">The first vertext to round</param>
    /// <param name="b">The vertext to round</param>
    /// <param name="c">The 3rd vertext to round</param>
    /// <param name="state">Holds off (how far from b the smoothed corner should start, cut off early if the distance from b to a or b to c is smaller than 4*this distance), cpOff (the length of the bezier curve tangents, shortened likewise), the knots to add new knots to and the frame used for their rotation.</param>
    static void addCornerPoints(Vector3 a, Vector3 b, Vector3 c, ref State state)
    {
        Vector3 ba = a - b;
        Vector3 bc = c - b;
        float ba_dist = ba.magnitude;
        float bc_dist = bc.magnitude;
        // Corner offsets are capped at a quarter of the shorter adjacent segment, so neighbouring
        // corners on one segment cannot overlap. With segments of 2 and 8 and off 1, the cap is
        // 0.5.
        float min_dist = Math.Min(ba_dist, bc_dist) / 4f;

        float off = Math.Min(state.off, min_dist);
        float cpOff = Math.Min(state.cpOff, min_dist);
        float inCpOff = cpOff;
        // The middle knot uses half the tangent length of the outer two.
        float outCpOff = cpOff / 2f;
        ba /= ba_dist;
        bc /= bc_dist;
        Vector3 p1 = b + ba * off;
        Vector3 p3 = b + bc * off;
        Vector3 dif1 = -ba * inCpOff;
        Vector3 dif2 = -bc * inCpOff;
        // The middle knot sits halfway between the two inner control points. For b at the origin,
        // a along -x, c along +y, off 1 and cpOff 0.5, this gives p1 (-1,0,0), p3 (0,1,0) and p2
        // (-0.25,0.25,0).
        Vector3 p2 = (p1 + dif1 + p3 + dif2) / (2f);

        Vector3 p1tangent = b - p1;
        // The outer side of each end knot gets only tinyOffset, so the segment between consecutive
        // corners stays straight.
        add(p1, p1tangent, Vector3.back * SmoothCornerSplineTool.tinyOffset, Vector3.forward * inCpOff, ref state);

        // Points from the a side toward the c side, (0.5,0.5,0) in the example above.
        Vector3 p2tangent = dif1 - dif2;
        add(p2, p2tangent, Vector3.back * outCpOff, Vector3.forward * outCpOff, ref state);

        Vector3 p3tangent = c - p3;
        add(p3, p3tangent, Vector3.back * inCpOff, Vector3.forward * SmoothCornerSplineTool.tinyOffset, ref state);
    }
}
