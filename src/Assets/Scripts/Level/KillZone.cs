/*
 * Respawns any first-person player whose collider enters this trigger, and ignores other
 * colliders.
 */
using UnityEngine;

public class KillZone : MonoBehaviour {
    void OnTriggerEnter(Collider other) {
        var player = other.GetComponent<FirstPersonController>();
        if (player == null) return;
        player.Respawn();
    }
}
