using UnityEngine;

/// <summary>
/// Placement on the segment between two transforms.
/// </summary>
public class PlacementOnLineProvider : PlacementTargetProvider
{
    public Transform start, end;
    public override Vector3 GetPlacementPosition(Vector3 hitPoint)
    {
        Vector3 a2b = end.position - start.position;

        float u = Vector3.Dot(hitPoint - start.position, a2b) / Vector3.Dot(a2b, a2b);
        u = Mathf.Clamp01(u);

        return start.position + a2b * u;
    }
}
