/*
 * Tags a camera with a sort index and switches its Camera component on or off.
 */
using UnityEngine;

public class CutsceneCamera : MonoBehaviour
{
    public int index;

    public void SetCameraState(bool state)
    {
        GetComponent<Camera>().enabled = state;
    }
}
