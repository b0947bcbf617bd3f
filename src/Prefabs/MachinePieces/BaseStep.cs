/*
 * Holds a stepped state capped at maxState, and lets subclasses redraw in UpdateSetStates on Init
 * or on a change.
 */
using UnityEngine;

public class BaseStep : MonoBehaviour
{
  public int state;
  public bool startsFull;
  public int maxState = 1;

  public void Init()
  {
    if (this.startsFull) this.state = this.maxState;
    this.UpdateSetStates();
  }

  public virtual void SetState(int newState)
  {
    if (this.state != newState)
    {
      // Only the upper bound is clamped. The comparison runs before clamping, so an out-of-range
      // value redraws even when state is already at maxState.
      this.state = System.Math.Min(newState, this.maxState);
      this.UpdateSetStates();
    }
  }

  protected virtual void UpdateSetStates()
  {
  }
}
