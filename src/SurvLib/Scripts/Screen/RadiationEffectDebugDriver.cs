/*
 * Copies the inspector slider to the radiation intensity every frame, so the slider overrides any
 * other writer of that intensity.
 */
using UnityEngine;

public class RadiationEffectDebugDriver : MonoBehaviour
{
    private ScreenEffectsController screenEffectsController;
    [Range(0, 1)] public float debugRadiation;

    private void Awake()
    {
        screenEffectsController = GetComponent<ScreenEffectsController>();
        SUtil.ReleaseAssert(screenEffectsController != null, "");
    }

    private void Update()
    {
        screenEffectsController.SetRadiationIntensity(debugRadiation);
    }
}
