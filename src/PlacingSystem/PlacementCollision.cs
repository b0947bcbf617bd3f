using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A blocking object found during a placement check.
/// </summary>
public struct PlacementBlock
{
    public Collider collider;
    public PropBehaviour blockingProp;  // non-null if the blocker is a prop
    public PipeBody blockingPipe;       // non-null if the blocker is a pipe
    public float distance;
}

/// <summary>
/// Pooled convex trigger MeshColliders built from a prop prototype's
/// wireframeTriangleMesh, used for exact penetration tests during placement.
/// Lazily built on first use and cached; prototypes without a mesh are cached as null.
/// </summary>
public static class PlacementCollisionProxyPool
{
    static readonly Dictionary<PropPrototypeId, MeshCollider> proxies = new Dictionary<PropPrototypeId, MeshCollider>();

    public static MeshCollider tryGetProxy(PropPrototypeId id)
    {
        MeshCollider proxy;
        if (proxies.TryGetValue(id, out proxy))
            return proxy;

        Mesh mesh = PropPrototypes.instance[id].wireframeTriangleMesh;
        if (mesh == null)
        {
            // Prototype without a wireframe mesh: the callers fall back to the OBB query.
            proxies[id] = null;
            return null;
        }

        GameObject go = new GameObject("PlacementCollisionProxy_" + id);
        go.layer = LayerMask.NameToLayer("Hologram");
        go.transform.SetParent(PiperMain.p.game.freeListObject.transform);
        proxy = go.AddComponent<MeshCollider>();
        proxy.sharedMesh = mesh;
        proxy.convex = true;
        proxy.isTrigger = true;
        proxies[id] = proxy;
        return proxy;
    }
}

/// <summary>
/// Finds objects that block placing a prop at a world pose, using the prototype's
/// tight bounds as a rotated box on the Terrain and Furniture layers.
/// Props with a wireframeTriangleMesh are tested exactly against each overlapping
/// collider through a pooled proxy collider; for all others every collider that
/// overlaps the box counts as a blocker.
/// </summary>
public static class PlacementCollision
{
    static readonly HashSet<GameObject> EmptyExclusions = new HashSet<GameObject>();
    static readonly int LevelAndPropLayerMask = LayerMask.GetMask("Terrain", "Furniture");
    static Collider[] overlapBuffer = new Collider[64];
    static readonly List<PlacementBlock> resultBlocks = new List<PlacementBlock>();

    /// <summary>
    /// Returns the blocking objects for placing <paramref name="id"/> at
    /// <paramref name="position"/>/<paramref name="rotation"/>, ignoring any object whose
    /// root GameObject is in <paramref name="excludedRoots"/> (e.g. the hologram).
    /// The returned list is a shared buffer, reused on the next call.
    /// </summary>
    public static List<PlacementBlock> Check(PropPrototypeId id, Vector3 position, Quaternion rotation,
        HashSet<GameObject> excludedRoots = null)
    {
        if (excludedRoots == null)
            excludedRoots = EmptyExclusions;

        resultBlocks.Clear();
        var blocks = resultBlocks;

        PropPrototype proto = PropPrototypes.instance[id];
        // Tight bounds, tested as a box rotated by the full placement rotation.
        PropBounds b = proto.bounds;
        Vector3 offsetLocal = new Vector3((b.xMin + b.xMax) * 0.5f, (b.yMin + b.yMax) * 0.5f, (b.zMin + b.zMax) * 0.5f);
        Vector3 halfExtents = new Vector3(
            Mathf.Max(0.001f, (b.xMax - b.xMin) * 0.5f),
            Mathf.Max(0.001f, (b.yMax - b.yMin) * 0.5f),
            Mathf.Max(0.001f, (b.zMax - b.zMin) * 0.5f));

        Vector3 center = position + rotation * offsetLocal;

        // Terrain + Furniture layers only. The hologram exclusion is separate from this mask.
        int count = Physics.OverlapBoxNonAlloc(center, halfExtents, overlapBuffer, rotation, LevelAndPropLayerMask, QueryTriggerInteraction.Collide);
        // If the buffer came back full, double it and retry once.
        if (count == overlapBuffer.Length)
        {
            overlapBuffer = new Collider[overlapBuffer.Length * 2];
            count = Physics.OverlapBoxNonAlloc(center, halfExtents, overlapBuffer, rotation, LevelAndPropLayerMask, QueryTriggerInteraction.Collide);
        }

        MeshCollider proxy = PlacementCollisionProxyPool.tryGetProxy(id);

        for (int i = 0; i < count; i++)
        {
            Collider c = overlapBuffer[i];

            PropBehaviour pb = Utils.getPropBehaviour(c.transform);
            PipeBody pipe = pb == null ? Utils.getPipeBody(c.transform) : null;

            // Skip anything inside an excluded root (e.g. our own hologram).
            GameObject root = pb != null ? pb.gameObject : (pipe != null ? pipe.gameObject : null);
            if (root != null && excludedRoots.Contains(root))
                continue;

            if (proxy == null)
            {
                // Fallback: report any overlapping blocker (treat raw overlap as "blocked").
                blocks.Add(new PlacementBlock { collider = c, blockingProp = pb, blockingPipe = pipe });
            }
            else
            {
                // Exact penetration between the proxy and this collider.
                Vector3 dir;
                float dist;
                bool overlapping = Physics.ComputePenetration(
                    proxy, position, rotation,
                    c, c.transform.position, c.transform.rotation,
                    out dir, out dist);

                if (overlapping)
                    blocks.Add(new PlacementBlock { collider = c, blockingProp = pb, blockingPipe = pipe, distance = dist });
            }
        }

        return blocks;
    }

    /// <summary>Short human-readable reason, eg. "Blocked by a pipe". The given list
    /// is a shared buffer reused between calls, so process it before the next Check,
    /// and don't keep a reference to it.</summary>
    public static string DescribeBlock(List<PlacementBlock> blocks)
    {
        if (blocks == null || blocks.Count == 0) return "";
        // Find the deepest overlap; cheap and usually the biggest offender.
        PlacementBlock deepest = blocks[0];
        for (int i = 1; i < blocks.Count; i++)
        {
            if (blocks[i].distance > deepest.distance) deepest = blocks[i];
        }
        if (deepest.blockingProp != null)
            return "Blocked by " + PropPrototypes.instance[deepest.blockingProp.PropPrototypeId].name;
        if (deepest.blockingPipe != null)
            return "Blocked by a pipe";
        return "Blocked by the level";
    }
}
