/*
 * Spins the object every frame by axis degrees per second on its local Euler angles.
 */
using UnityEngine;

public class ConstantRotateOnAxis : MonoBehaviour
{
    public Vector3 axis;
    private void Update()
    {
        var xform = transform;
        xform.localEulerAngles += axis*Time.deltaTime;
    }
}
