/*
 * Gathers every TrackedLocation in the scene and, each frame, tests the player's position against
 * their bounds, pushing main and sub location names to the HUD when they change. Setup must run
 * before Update, since Update iterates the array that Setup fills and that also runs each
 * location's own Setup.
 */
using UnityEngine;

public class LocationChangeTracker : MonoBehaviour {
    TrackedLocation[] locations;
    TrackedLocation currentMainLocation;
    TrackedLocation currentSubLocation;

    public void Setup() {
        locations = FindObjectsByType<TrackedLocation>(FindObjectsSortMode.None);
        foreach (TrackedLocation location in locations) {
            location.Setup();
        }
    }

    public void ForceShowCurrentLocation() {
        PiperMain.p.game.hud.SetLocation(currentMainLocation != null ? currentMainLocation.locationName : "");
        if (currentSubLocation != null) {
            PiperMain.p.game.hud.SetSubLocation(currentSubLocation.locationName);
        }
    }

    void Update() {
        var playerPos = PiperMain.p.game.playerObject.transform.position;

        // The main location starts as the current one, so leaving every main area keeps the last
        // name on screen. The sub location starts null and becomes null again when none holds the
        // player. Where areas overlap, the last match in the array wins.
        TrackedLocation newMainLocation = currentMainLocation;
        TrackedLocation newSubLocation = null;
        foreach (var tracked in locations) {
            if (tracked.locationBounds.Contains(playerPos)) {
                if (tracked.isSubLocation) {
                    newSubLocation = tracked;
                } else {
                    newMainLocation = tracked;
                }
            }
        }

        if (newMainLocation != currentMainLocation) {
            currentMainLocation = newMainLocation;
            PiperMain.p.game.hud.SetLocation(currentMainLocation != null ? currentMainLocation.locationName : "");
        }
        if (newSubLocation != currentSubLocation) {
            currentSubLocation = newSubLocation;
            // Leaving every sub location only clears the stored field; the HUD's sub label is set
            // only on entering one.
            if (newSubLocation != null) {
                PiperMain.p.game.hud.SetSubLocation(currentSubLocation != null ? currentSubLocation.locationName : "");
            }
        }
    }
}
