/*
 * Copies its box collider's world-space bounds on Setup and then destroys the collider, so the
 * stored bounds stay fixed even if the object moves.
 */
using UnityEngine;

public class TrackedLocation : MonoBehaviour {
    public string locationName = "Unnamed Location";

    public Bounds locationBounds;

    public bool isSubLocation;

    public void Setup() {
        BoxCollider col = GetComponent<BoxCollider>();
        locationBounds = col.bounds;
        Destroy(col);
    }


}
