/*
 * Shared static helpers, with two small types alongside them. The placement helpers sphere-cast
 * against the Terrain layer and intersect the terrain plane with the surface plane to find a point
 * for a pipe. The cursor queries read the player's precomputed raycast hits instead of casting
 * again. Other helpers walk the transform hierarchy for PropBehaviour, PipeBody or named children,
 * and scan connection-point slabs by position. The rest format durations, convert HSV to RGB, and
 * reinterpret bits between float and int.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Pool;
using UnityEngine.SceneManagement;
using Random = System.Random;

/// <summary>
/// Orders hits by ascending distance, so sorting with it puts the nearest hit first.
/// </summary>
public class RaycastHitComparer : IComparer<RaycastHit>
{
    public int Compare (RaycastHit x, RaycastHit y)
    {
        return x.distance.CompareTo(y.distance);
    }
}

/// <summary>
/// Holds a struct inside a class instance, so every holder of the box reads and writes one shared
/// value.
/// </summary>
public class BoxStruct<T> where T : struct
{
    public T v;

    public BoxStruct(T v)
    {
        this.v = v;
    }
}

public static class Utils
{
    /// <summary>
    /// When valid is false, the other fields keep their default values.
    /// </summary>
    public class PlacementInfo
    {
        public bool valid;
        public Vector3 normal;
        public Vector3 position;
        public PlacementTargetProvider.PlacementTypes placeTypes;
    }

    /// <summary>
    /// Sentinel vector with every component at float.MaxValue.
    /// </summary>
    public static Vector3 INVALID_VECTOR3 = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

    /// <summary>
    /// Origin and target must differ, because the cast direction is offset divided by its length.
    /// Only colliders on the Terrain layer can produce a valid result.
    /// </summary>
    public static PlacementInfo GetObstructingNormal(Vector3 origin, Vector3 target, float pipeRadius)
    {
        PlacementInfo res = new PlacementInfo();
        
        var offset = target - origin;
        var dist = offset.magnitude;
        RaycastHit hit;
        if (Physics.SphereCast(origin, pipeRadius, offset / dist, out hit, dist, LayerMask.GetMask("Terrain")))
        {
            res.normal = hit.normal;
            res.position = hit.point;
            res.valid = true;
        }

        return res;
    }
    
    /// <summary>
    /// Builds two planes and returns the point on their intersection line nearest to
    /// referencePoint. The first plane is the terrain hit between buildingFromPos and
    /// info.position, pushed out by pipeRadius. The second is the target surface, pushed out by
    /// placementHeight. The result is invalid if nothing obstructs the path, the normals point into
    /// the same half-space, or the planes are parallel.
    /// </summary>
    public static PlacementInfo FindNearestPlaneIntersectionPoint(
    Vector3 buildingFromPos,
    PlacementInfo info,
    Vector3 referencePoint,
    float pipeRadius,
    float placementHeight)
    {
        PlacementInfo res = new PlacementInfo { valid = false };
        var obstruction = GetObstructingNormal(buildingFromPos, info.position, pipeRadius);
        if (!obstruction.valid)
        {
            return res;
        }
        
        Vector3 n1 = obstruction.normal;
        Vector3 n2 = info.normal;

        // CHECK PARALLELITY
        if (Vector3.Dot(n1, n2) > 0)
        {
            // A positive dot product means the two normals are less than 90 degrees apart, and
            // that case is rejected here.
            return res;
        }
        
        // 2. Compute line direction
        Vector3 dir = Vector3.Cross(n1, n2);

        // A near-zero cross product means the normals are parallel or opposite, so no single line
        // exists.
        if (dir.sqrMagnitude < 1e-8f)
        {
            return res; // parallel planes, no unique intersection line
        }

        dir.Normalize();

        // The plane is n1·x = d1, shifted by pipeRadius along n1. For example, n1 = (0,1,0) with a
        // hit at y = 2 and radius 0.5 gives d1 = 2.5, the plane y = 2.5.
        var d1 = Vector3.Dot(n1, obstruction.position + n1*pipeRadius);
        var d2 = Vector3.Dot(n2, info.position + n2*placementHeight);
        
        // 3. Solve for a point on the line
        // Use the formula to find one valid point on the intersection line:
        // P = α*n1 + β*n2 where α and β satisfy plane constraints

        float n1n1 = Vector3.Dot(n1, n1);
        float n2n2 = Vector3.Dot(n2, n2);
        float n1n2 = Vector3.Dot(n1, n2);

        // This determinant is zero when the normals are parallel; for unit normals it equals 1 -
        // cos² of the angle between them.
        float denom = n1n1 * n2n2 - n1n2 * n1n2;
        if (Mathf.Abs(denom) < 1e-8f)
        {
            return res;
        }

        // Solves n1·P = d1 and n2·P = d2 for P = αn1 + βn2. With n1 = (0,1,0), n2 = (1,0,0), d1 =
        // 2.5 and d2 = 3, it gives α = 2.5 and β = 3, so onLine = (3, 2.5, 0).
        float alpha = (d1 * n2n2 - d2 * n1n2) / denom;
        float beta = (d2 * n1n1 - d1 * n1n2) / denom;

        Vector3 onLine = alpha * n1 + beta * n2;

        // 4. Project reference point onto the line
        float t = Vector3.Dot(referencePoint - onLine, dir);
        // Continuing the example, dir = (0,0,-1) and referencePoint (5,5,4) gives t = -4, so the
        // position is (3, 2.5, 4).
        res.position = onLine + t * dir;

        // The returned normal is the terrain obstruction's normal, not the target surface's.
        res.normal = obstruction.normal;
        res.valid = true;
        return res;
    }

    public static Vector3 alignObjectToSurface(Vector3 surfaceNormal)
    {
        // найти кватернион, вращающий +Y к surfaceNormal
        var alignToNormal = Quaternion.LookRotation(surfaceNormal, new Vector3(0, 1, 0));
        
        // compensate for the fact that the object is rotated by 90 degrees
        alignToNormal = alignToNormal * Quaternion.Euler(90f, 0f, 0f);

        // The combined rotation sends the object's local +Y onto surfaceNormal. It equals
        // ComputeHologramRotation with a rotationAmount of zero, returned as Euler angles.
        return alignToNormal.eulerAngles;
    }

    /// <summary>
    /// Returns the first PropBehaviour on obj or on its nearest ancestor that has one, or null if
    /// the root has none.
    /// </summary>
    public static PropBehaviour getPropBehaviour(Transform obj)
    {
        var b = obj.GetComponent<PropBehaviour>();
        if (b != null)
        {
            return b;
        }

        if (obj.parent == null)
        {
            return null;
        }

        return getPropBehaviour(obj.parent);
    }

    /// <summary>
    /// Stops at the nearest PropBehaviour and returns null if that one is not a T. It does not
    /// search further up for one that is.
    /// </summary>
    public static T? getPropBehaviour<T>(Transform obj) where T : class
    {
        var b = getPropBehaviour(obj);
        if (b == null)
        {
            return null;
        }
        
        // Try to cast propBehaviour to T
        if (b is T tBehaviour)
        {
            return tBehaviour;
        }
        
        // Wrong type
        return null;
    }

    /// <summary>
    /// Checks in this order: a PipeBody on obj, then a redirect with a non-null target, then the
    /// parent. A redirect whose target is null falls through to the parent.
    /// </summary>
    public static PipeBody getPipeBody(Transform obj)
    {
        var b = obj.GetComponent<PipeBody>();
        if (b != null)
        {
            return b;
        }

        var redir = obj.GetComponent<PipeBodySelectionRedirect>();
        if (redir != null && redir.redirectTo != null)
        {
            return redir.redirectTo;
        }

        if (obj.parent == null)
        {
            return null;
        }

        return getPipeBody(obj.parent);
    }

    public static Quaternion ComputeHologramRotation(Vector3 normal, float rotationAmount)
    {
        // After the surface alignment, the object spins rotationAmount degrees about its own up
        // axis.
        return Quaternion.LookRotation(normal, Vector3.up) * Quaternion.Euler(90, 0, 0) *
            Quaternion.Euler(0, rotationAmount, 0);
    }

    /// <summary>
    /// Collects components depth-first in pre-order: each object's own components, then each child
    /// subtree in sibling order. It walks transform children directly, so inactive objects are
    /// included.
    /// </summary>
    public static List<T> getComponentsInChildrenFixedOrderIncludingDisabled<T>(GameObject obj) where T: class
    {
        var results = new List<T>();
        
        void process(GameObject current)
        {
            var comps = current.GetComponents<T>();
            foreach (var c in comps)
            {
                results.Add(c);
            }

            for (int i = 0; i < current.transform.childCount; i++)
            {
                process(current.transform.GetChild(i).gameObject);
            }
        }
        
        process(obj);
        
        return results;
    }
    
    /// <summary>
    /// Searches depth-first, testing each child's name before descending into it. obj itself is
    /// never matched, and the first match in that order wins.
    /// </summary>
    public static GameObject findByName(GameObject obj, string name)
    {
        GameObject process(GameObject current)
        {
            for (int i = 0; i < current.transform.childCount; i++)
            {
                var c = current.transform.GetChild(i).gameObject;
                if (c.name == name)
                {
                    return c;
                }

                var res = process(c);
                if (res != null)
                {
                    return res;
                }
            }

            return null;
        }
        
        return process(obj);
    }

    /// <summary>
    /// Raycasts from the player's first-person view, which is a bit less trivial than you might think.
    /// Returns the closes propBehaviour collider or null, if the first hit
    /// does not have one.
    /// </summary>
    public static PropBehaviour CheckPropUnderCursor(float maxDist)
    {
        var player = PiperMain.p.game.playerObject;
        
        if (player.raycastHitsCount == 0)
        {
            return null;
        }
        var hit = player.raycastHits[0];

        if (hit.distance > maxDist)
        {
            return null;
        }

        return getPropBehaviour(hit.transform);
    }

    /// <summary>
    /// h is in degrees and selects one of six 60-degree sectors. For h = 90, s = 1, v = 1: scaled =
    /// 1.5, i = 1, f = 0.5, p = 0, q = 0.5, giving (0.5, 1, 0). An i of 5, or any i outside 0..4,
    /// uses the default case.
    /// </summary>
    public static Color HSVToRGB(float h, float s, float v)
    {
        if (s == 0) return new Color(v, v, v); // grayscale

        float scaled = h / 60f;           // [0, 6)
        int i = Mathf.FloorToInt(scaled);
        float f = scaled - i;

        float p = v * (1f - s);
        float q = v * (1f - s * f);
        float t = v * (1f - s * (1f - f));

        switch (i)
        {
            case 0: return new Color(v, t, p);
            case 1: return new Color(q, v, p);
            case 2: return new Color(p, v, t);
            case 3: return new Color(p, q, v);
            case 4: return new Color(t, p, v);
            default: return new Color(v, p, q);
        }
    }

    /// <summary>
    /// Raycasts from the player's first-person view until it hits surface that allows building.
    /// Returns the placement information for that surface, marked invalid if none were hit.
    /// </summary>
    public static PlacementInfo GetAttachSurfaceAtCursor(float maxDist)
    {
        var player = PiperMain.p.game.playerObject;
        var info = new PlacementInfo();
        
        int hitIndex = -1;
        for (int i = 0; i < player.raycastHitsCount; i++)
        {
            if (player.raycastHits[i].collider.GetComponent<PlacementTargetProvider>() != null)
            {
                hitIndex = i;
                break;
            }
        }

        if (hitIndex == -1)
        {
            return info;
        }
        
        var hit = player.raycastHits[hitIndex];

        if (hit.distance > maxDist)
        {
            return info;
        }
        
        var placementTarget = hit.collider.GetComponent<PlacementTargetProvider>();
        if (placementTarget == null)
        {
            return info;
        }

        // The provider adjusts the raw hit normal and point, so surfaces can shape where objects
        // attach.
        info.normal = placementTarget.GetPlacementNormal(hit.normal);
        info.position = placementTarget.GetPlacementPosition(hit.point);
        info.valid = true;
        info.placeTypes = placementTarget.AllowedPlacementTypes;
            
        return info;
    }

    /// <summary>
    /// Linear scan over every connection-point slab. It returns the first allocated, unconnected
    /// point in slab order whose position lies within 0.01 units of pos, or null.
    /// </summary>
    public static unsafe ConnectionPoint* FindUnconnectedPointAt(World world, Vector3 pos)
    {
        for (int i = 0; i < world.connectionPoints.slabs.size; i++)
        {
            var p = world.connectionPoints.slabs.get(i);
            if (!p->slabHeader.allocated)
            {
                continue;
            }

            if (p->connectedTo != null)
            {
                continue;
            }

            if ((pos - ((Vec3f)p->getPosition(world))).magnitude < 1e-2f)
            {
                return p;
            }
        }

        return null;
    }
    
    /// <summary>
    /// The same scan as FindUnconnectedPointAt, but it accepts only points that already have a
    /// connection.
    /// </summary>
    public static unsafe ConnectionPoint* FindConnectedPointAt(World world, Vector3 pos)
    {
        for (int i = 0; i < world.connectionPoints.slabs.size; i++)
        {
            var p = world.connectionPoints.slabs.get(i);
            if (!p->slabHeader.allocated)
            {
                continue;
            }

            if (p->connectedTo == null)
            {
                continue;
            }

            if ((pos - ((Vec3f)p->getPosition(world))).magnitude < 1e-2f)
            {
                return p;
            }
        }

        return null;
    }
    
    /// <summary>
    /// Null or empty input is returned unchanged, and only the first character changes case, using
    /// the current culture.
    /// </summary>
    public static string FirstCharacterToUpper(string s)
    {
        if (String.IsNullOrEmpty(s))
        {
            return s;
        }

        return $"{s.Substring(0, 1).ToUpper()}{s.Substring(1)}";
    }

    /// <summary>
    /// Years count as 365 days, and a unit appears only if the remainder is strictly greater than
    /// its length. So 86405 gives "1d 5s", 3725 gives "1h 2m 5s", and exactly 3600 gives "60m 0s".
    /// Seconds are floored.
    /// </summary>
    public static string formatSecondsAsTime(double seconds)
    {
        string text = "";
        double remainingSeconds = seconds;
        if (remainingSeconds > 3600 * 24 * 365)
        {
            double years = Math.Floor(remainingSeconds / (3600 * 24 * 365));
            remainingSeconds -= years * 60 * 60 * 24 * 365;
            text += $"{years}y ";
        } 

        if (remainingSeconds > 3600 * 24)
        {
            double days = Math.Floor(remainingSeconds / (3600 * 24));
            remainingSeconds -= days * 60 * 60 * 24;
            text += $"{days}d ";
        } 

        if (remainingSeconds > 3600)
        {
            double hours = Math.Floor(remainingSeconds / 3600);
            remainingSeconds -= hours * 60 * 60;
            text += $"{hours}h ";
        }

        if (remainingSeconds > 60)
        {
            double minutes = Math.Floor(remainingSeconds / 60);
            remainingSeconds -= minutes * 60;
            text += $"{minutes}m ";
        }

        text += $"{Math.Floor(remainingSeconds)}s";
        return text;
    }

    /// <summary>
    /// Up to and including one hour, this defers to formatSecondsAsTime. Above that, hours and
    /// minutes always appear and seconds are dropped. For example, 90061 gives "1d 1h 1m" and 86400
    /// gives "24h 0m".
    /// </summary>
    public static string formatSecondsAsTimeCompact(double seconds)
    {
        if (seconds <= 60 * 60)
        {
            return formatSecondsAsTime(seconds);
        }

        string text = "";
        double remainingSeconds = seconds;

        if (remainingSeconds > 3600 * 24 * 365)
        {
            double years = Math.Floor(remainingSeconds / (3600 * 24 * 365));
            remainingSeconds -= years * 60 * 60 * 24 * 365;
            text += $"{years}y ";
        }

        if (remainingSeconds > 3600 * 24)
        {
            double days = Math.Floor(remainingSeconds / (3600 * 24));
            remainingSeconds -= days * 60 * 60 * 24;
            text += $"{days}d ";
        }

        double hours = Math.Floor(remainingSeconds / 3600);
        remainingSeconds -= hours * 60 * 60;
        text += $"{hours}h ";

        double minutes = Math.Floor(remainingSeconds / 60);
        text += $"{minutes}m";
        return text;
    }

    /// <summary>
    /// Below one minute it reports ready; otherwise it truncates to whole minutes. For example,
    /// 90061 s gives 1501 minutes: 1 day, 1501/60 % 24 = 1 hour and 1501 % 60 = 1 minute. When days
    /// are present, a zero hour still prints as "0h".
    /// </summary>
    public static string FormatSubstrateRichPresenceStatus(double seconds)
    {
        if (seconds < 60)
        {
            return "Substrate ready";
        }

        var totalMinutes = (int)(seconds / 60);
        var minutes = totalMinutes % 60;
        var hours = totalMinutes / 60 % 24;
        var days = totalMinutes / (60 * 24);

        if (days > 0)
        {
            return $"Substrate in {days}d {hours}h {minutes}m";
        }

        if (hours > 0)
        {
            return $"Substrate in {hours}h {minutes}m";
        }

        return $"Substrate in {minutes}m";
    }

    /// <summary>
    /// The cross product's length is twice the triangle's area, so the tolerance scales with the
    /// lengths of AB and AC. Coincident points also count as colinear.
    /// </summary>
    public static bool areColinear(Vector3 A, Vector3 B, Vector3 C, float tolerance = 1e-6f)
    {
        Vector3 AB = B - A;
        Vector3 AC = C - A;

        // Cross product of AB and AC
        Vector3 cross = Vector3.Cross(AB, AC);

        // Compare magnitude of cross product to a small tolerance
        return cross.sqrMagnitude < tolerance * tolerance;
    }

    public static double fmod (double a,double b)
    {
        // Floored modulo, whose result takes the sign of b: fmod(-1, 3) = -1 - 3·floor(-1/3) = 2.
        // A b of zero yields NaN rather than an exception.
        return a - b * Math.Floor(a / b);
    }
    
    public static float fmod (float a,float b)
    {
        // Single-precision version of the floored modulo above.
        return a - b * MathF.Floor(a / b);
    }
    
    /// <summary>
    /// All three fields share offset 0, so writing one and reading another reinterprets the same 32
    /// bits without numeric conversion.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)] 
    private struct IntFloat
    {
        [FieldOffset(0)]
        public int intValue; 
        
        [FieldOffset(0)]
        public uint uintValue; 
        
        [FieldOffset(0)]
        public float floatValue; 
    }

    /// <summary>
    /// Bit copy, not a cast: the IEEE 754 pattern 1065353216 (0x3F800000) reads back as 1.0f.
    /// </summary>
    public static float reinterpretAsFloat(int i)
    {
        IntFloat converter = new IntFloat();
        converter.intValue = i;
        return converter.floatValue;
    }
    
    public static float reinterpretAsFloat(uint i)
    {
        IntFloat converter = new IntFloat();
        converter.uintValue = i;
        return converter.floatValue;
    }

    /// <summary>
    /// Inverse of reinterpretAsFloat, so reinterpretAsInt(1.0f) returns 1065353216.
    /// </summary>
    public static int reinterpretAsInt(float f)
    {
        IntFloat converter = new IntFloat();
        converter.floatValue = f;
        return converter.intValue;
    }
    
    /// <summary>
    /// Same bits as reinterpretAsInt, read as unsigned, so negative floats map to values at or
    /// above 2^31.
    /// </summary>
    public static uint reinterpretAsUInt(float f)
    {
        IntFloat converter = new IntFloat();
        converter.floatValue = f;
        return converter.uintValue;
    }
}
