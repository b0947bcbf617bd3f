/*
 * Marks a chunk's region with a box collider that is disabled on wake and used only for
 * point-containment tests.
 */
using UnityEngine;

public class LevelChunk : MonoBehaviour {
    public BoxCollider chunkBounds;
    public string sourcePrefabPath;

    void Awake() {
        chunkBounds.enabled = false;
    }

    /// <summary>Returns true if the point is inside this chunk's bounding box (world space).</summary>
    public bool ContainsPoint(Vector3 worldPoint) {
        if (chunkBounds == null) return false;
        // The point is moved into the collider's local space and re-centred, so the transform's
        // rotation and scale are honoured. The test is against an oriented box, and points on its
        // faces count as inside.
        var localPoint = chunkBounds.transform.InverseTransformPoint(worldPoint) - chunkBounds.center;
        var halfSize = chunkBounds.size * 0.5f;
        return Mathf.Abs(localPoint.x) <= halfSize.x &&
               Mathf.Abs(localPoint.y) <= halfSize.y &&
               Mathf.Abs(localPoint.z) <= halfSize.z;
    }
}
