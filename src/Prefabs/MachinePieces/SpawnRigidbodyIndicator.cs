/*
 * Spawns upEdgePrefab when switched on and downEdgePrefab when switched off, at this position with
 * identity rotation. The spawned body is given the velocity of a parent Rigidbody. Skipped
 * transitions spawn nothing.
 */
using UnityEngine;

public class SpawnRigidbodyIndicator : BaseIndicator
{
  public GameObject upEdgePrefab;
  public GameObject downEdgePrefab;
  [SerializeField] private Rigidbody parentRigidbody;

  protected override void Initialize()
  {
    // A Rigidbody assigned in the inspector is kept. Otherwise up to four ancestors, starting at
    // the direct parent, are searched and the nearest one is used.
    if (this.parentRigidbody != null) return;

    var parent = this.transform.parent;
    for (var i = 0; i < 4; i++)
    {
      var rb = parent.GetComponent<Rigidbody>();
      if (rb != null)
      {
        this.parentRigidbody = rb;
        break;
      }

      parent = parent.parent;
    }
  }

  protected override void SetStateOn(bool skip = false)
  {
    if (skip) return;

    if (this.upEdgePrefab != null)
    {
      var spawned = Instantiate(this.upEdgePrefab, this.transform.position, Quaternion.identity);
      // The prefab must carry a Rigidbody, which takes the parent body's current velocity so it
      // starts moving with it.
      spawned.GetComponent<Rigidbody>().linearVelocity = this.parentRigidbody.linearVelocity;
    }
  }

  protected override void SetStateOff(bool skip = false)
  {
    if (skip) return;

    if (this.downEdgePrefab != null)
    {
      var spawned = Instantiate(this.downEdgePrefab, this.transform.position, Quaternion.identity);
      spawned.GetComponent<Rigidbody>().linearVelocity = this.parentRigidbody.linearVelocity;
    }
  }
}
