/*
 * Rotates a target by onRotation when switched on, and restores the rotation captured in
 * Initialize when switched off.
 */
using UnityEngine;

public class TransformRotateIndicator : BaseIndicator
{
  public  Transform  target;
  private Quaternion _offRotation;
  public  Vector3    onRotation;

  protected override void Initialize()
  {
    this._offRotation = this.target.localRotation;
  }

  protected override void SetStateOn(bool skip = false)
  {
    base.SetStateOn(skip);
    // Rotate adds to the current rotation, so two on calls without an off between them rotate
    // twice.
    this.target.Rotate(this.onRotation);
  }

  protected override void SetStateOff(bool skip = false)
  {
    base.SetStateOff(skip);
    this.target.localRotation = this._offRotation;
  }
}
