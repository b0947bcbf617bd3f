/*
 * Copies the inspector slider to the eye-close intensity every frame, so the slider overrides any
 * tween writing that intensity.
 */
using UnityEngine;

public class EyeCloseDebugDriver : MonoBehaviour
{
    private ScreenEffectsController screenEffectsController;
    [Range(0, 1)] public float debugEyeClose;

    private void Awake()
    {
        screenEffectsController = GetComponent<ScreenEffectsController>();
        SUtil.ReleaseAssert(screenEffectsController != null, "");
    }

    private void Update()
    {
        screenEffectsController.SetEyeCloseIntensity(debugEyeClose);
    }
}
