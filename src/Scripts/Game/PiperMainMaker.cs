using UnityEngine;

/// <summary>
/// Placed in each scene.  Creates the PiperMain if it doesn't exist yet, notifies it of the scene load, then removes itself.
/// </summary>
public class PiperMainMaker : MonoBehaviour
{
    private void Awake()
    {
        if (FindFirstObjectByType<PiperMain>() == null)
        {
            new GameObject("PiperMain").AddComponent<PiperMain>().init();
        }
        PiperMain.p.sceneAwake();
        Destroy(gameObject);
    }
}
