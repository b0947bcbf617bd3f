/*
 * Swaps the target filter's mesh to onMesh when on, and back to the mesh captured at
 * initialization when off.
 */
using UnityEngine;

public class MeshChangeIndicator : BaseIndicator
{
    public Mesh onMesh;

    public Mesh offMesh;
    public MeshFilter target;

    protected override void Initialize()
    {
        // Overwrites any offMesh set in the inspector with the mesh present now.
        offMesh = target.mesh;
    }

    protected override void SetStateOn(bool skip = false)
    {
        target.mesh = onMesh;
        base.SetStateOn(skip);
    }

    protected override void SetStateOff(bool skip = false)
    {
        target.mesh = offMesh;
        base.SetStateOff(skip);
    }
}
