using System;
using UnityEngine;

/// <summary>
/// Provides the point on a target that an object being placed should snap to, and which
/// kinds of placement the target allows. Subclasses can supply a different point, for
/// example when the target's pivot is not at its origin.
/// </summary>
public class PlacementTargetProvider : MonoBehaviour
{
    [Flags]
    public enum PlacementTypes
    {
        None = 0,
        Pipes = 1,
        Buildings = 2,
    }

    public PlacementTypes AllowedPlacementTypes;

    private void Awake()
    {

    }

    /// <summary>
    /// Returns the point the object should snap to on this target.
    /// </summary>
    public virtual Vector3 GetPlacementPosition(Vector3 hitPoint)
    {
        return hitPoint;
    }

    public virtual Vector3 GetPlacementNormal(Vector3 hitPoint)
    {
        return hitPoint;
    }

    public bool CanNeededBePlacedHere(PlacementTypes needed)
    {
        return (AllowedPlacementTypes & needed) != 0;
    }
}
