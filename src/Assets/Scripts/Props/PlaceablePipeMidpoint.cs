using UnityEngine;

/// <summary>
/// Child of `PlaceableNodeBody` that supports a single pipe connected to either end of the midpoint.
/// </summary>
public class PlaceablePipeMidpoint : PlaceableNodeBody {
    /// <summary>
    /// Connection point A
    /// </summary>
    public ConnectionPointBody start;
    /// <summary>
    /// Connection point B
    /// </summary>
    public ConnectionPointBody end;
    /// <summary>
    /// Returns all colliders overlapping this midpoint's sphere collider
    /// </summary>
    public Collider[] GetColliding()
    {
        SphereCollider sphereCollider = GetComponent<SphereCollider>();
        var parentTransform = sphereCollider.transform;
        // The collider's center is in its transform's local space, so it is converted to world
        // space before the overlap query.
        var sphereWorldPosition = parentTransform.TransformPoint(sphereCollider.center);
        return Physics.OverlapSphere(sphereWorldPosition, sphereCollider.radius);
    }
}
