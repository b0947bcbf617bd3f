/*
 * Copies the inspector slider to the wakeup-tunnel intensity every frame, so the slider overrides
 * any tween writing that intensity.
 */
using UnityEngine;

public class WakeupTunnelDebugDriver : MonoBehaviour
{
    private ScreenEffectsController screenEffectsController;
    [Range(0, 1)] public float debugTunnel;

    private void Awake()
    {
        screenEffectsController = GetComponent<ScreenEffectsController>();
        SUtil.ReleaseAssert(screenEffectsController != null, "");
    }

    private void Update()
    {
        screenEffectsController.SetWakeupTunnelIntensity(debugTunnel);
    }
}
