/*
 * Each frame, raises a cold screen-effect intensity while the player stands inside a fridge zone,
 * lowers it (scaled by a ramp-down multiplier) outside one, and keeps it clamped to 0..1.
 */
using UnityEngine;

public class FridgeZoneColdEffectDriver : MonoBehaviour
{
    private ScreenEffectsController screenEffectsController;
    private float _intensity;

    private void Awake()
    {
        screenEffectsController = GetComponent<ScreenEffectsController>();
        SUtil.ReleaseAssert(screenEffectsController != null, "");
    }

    private void Update()
    {
        // Skips the frame, leaving intensity unchanged, until the game, its world and the player
        // object all exist.
        if (PiperMain.p == null || PiperMain.p.game == null ||
            PiperMain.p.game.world == null || PiperMain.p.game.playerObject == null)
            return;

        Vector3 playerPos = PiperMain.p.game.playerObject.transform.position;
        bool inZone = PropLogic.TryGetFridgeZoneAt(PiperMain.p.game.world, playerPos, out _);

        // The rate is 1/120 per second, so a full ramp from 0 to 1 inside a zone takes 120
        // seconds.
        float rate = 0.008333334f;
        _intensity += Time.deltaTime * (inZone ? rate : -rate * Constants.coldVignetteRampDownMultiplier);
        _intensity = Mathf.Clamp01(_intensity);

        screenEffectsController.SetColdIntensity(_intensity);
    }
}
