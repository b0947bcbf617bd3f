/*
 * Spawns a prefab at this object's position, with no rotation, on each on or off edge of the
 * indicator.
 */
using UnityEngine;

public class SpawnGameObjectIndicator : BaseIndicator
{
  public GameObject upEdgePrefab;
  public GameObject downEdgePrefab;

  protected override void SetStateOn(bool skip = false)
  {
    // A skipped transition spawns nothing, and a missing prefab for an edge is simply ignored.
    if (skip) return;

    if (this.upEdgePrefab != null)
    {
      Instantiate(this.upEdgePrefab, this.transform.position, Quaternion.identity);
    }
  }

  protected override void SetStateOff(bool skip = false)
  {
    if (skip) return;

    if (this.downEdgePrefab != null)
    {
      Instantiate(this.downEdgePrefab, this.transform.position, Quaternion.identity);
    }
  }
}
