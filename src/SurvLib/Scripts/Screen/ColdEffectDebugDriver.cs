/*
 * Copies the inspector slider to the cold vignette intensity every frame, so the slider overrides
 * any other writer of that intensity.
 */
using UnityEngine;

public class ColdEffectDebugDriver : MonoBehaviour
{
    private ScreenEffectsController screenEffectsController;
    [Range(0, 1)] public float debugColdness;

    private void Awake()
    {
        screenEffectsController = GetComponent<ScreenEffectsController>();
        SUtil.ReleaseAssert(screenEffectsController != null, "");
    }

    private void Update()
    {
        screenEffectsController.SetColdIntensity(debugColdness);
    }
}
