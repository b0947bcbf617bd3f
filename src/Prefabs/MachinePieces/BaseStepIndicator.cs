/*
 * Lights indicators cumulatively from the step state: each pair's indicator is on when its index
 * is at or below state. For example, state 2 turns on indices 0 to 2.
 */
using System.Collections.Generic;
using UnityEngine;

public class BaseStepIndicator : BaseStep
{
  [System.Serializable]
  public class IntBaseIndicatorPair
  {
    public int index;
    public BaseIndicator indicator;
  }

  public List<IntBaseIndicatorPair> indicators = new List<IntBaseIndicatorPair>();

  protected override void UpdateSetStates()
  {
    foreach (IntBaseIndicatorPair pair in this.indicators)
    {
      pair.indicator.SetState(pair.index <= this.state, skip: false);
    }
  }
}
