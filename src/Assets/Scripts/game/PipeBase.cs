/*
 * Draws a pipe between two points. SetPipeMesh moves the mesh to the start, turns it toward the
 * end and sets its local z scale to the distance. FakePipeBody feeds it two freely set end
 * positions and hides the mesh while either end is INVALID_VECTOR3.
 */
using UnityEngine;

public class FakePipeBody : PipeBase
{
    public float pipeScale = 1f;

    public Vector3 fromPos;
    public Vector3 toPos;
    
    public void Awake()
    {
        // Both ends begin invalid, so the mesh stays hidden until the caller sets fromPos and
        // toPos and calls refreshMesh.
        invalidate();
        refreshMesh();
    }
    
    /// <summary>
    /// Invalidates the source and destination pipe ends.
    /// </summary>
    public void invalidate()
    {
        fromPos = Utils.INVALID_VECTOR3;
        toPos = Utils.INVALID_VECTOR3;
    }

    // Refresh the mesh with the current source and target positions.
    // If either is invalid, deactivates the mesh.
    public void refreshMesh()
    {
        if (toPos != Utils.INVALID_VECTOR3 && fromPos != Utils.INVALID_VECTOR3)
        {
            SetPipeMesh(fromPos, toPos);
            Vector3 currentScale = pipeMesh.transform.localScale;
            // SetPipeMesh has set z to the length, and x and y now become pipeScale. From (0,0,0)
            // to (0,0,4) with pipeScale 0.5 gives a scale of (0.5, 0.5, 4).
            pipeMesh.transform.localScale = new Vector3(pipeScale, pipeScale, currentScale.z);
            pipeMesh.gameObject.SetActive(true);
        }
        else
        {
            pipeMesh.gameObject.SetActive(false);
        }
    }

    public override float CurrentPipeLength()
    {
        // Invalid ends are not checked here.
        return Vector3.Distance(fromPos, toPos);
    }
}

public abstract class PipeBase : MonoBehaviour
{
    public Transform pipeMesh;
    public abstract float CurrentPipeLength();

    protected void SetPipeMesh(Vector3 from, Vector3 to) {
        pipeMesh.gameObject.SetActive(true);
        pipeMesh.position = from;
        pipeMesh.LookAt(to);
        float distance = Vector3.Distance(from, to);
        Vector3 scale = pipeMesh.localScale;
        pipeMesh.localScale = new Vector3(scale.x, scale.y, distance);
    }
}
