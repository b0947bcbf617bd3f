using UnityEngine;

public class StackingIndicator : BaseStep
{
  // This is dumb but it's the only way Unity editor will serialize this
  [System.Serializable]
  public class IndicatorCollection
  {
    public BaseIndicator[] indicators;
  }

  public IndicatorCollection[] indicatorStack;

  /// <summary>
  /// Turns every group off, then turns on only the group at the current state, so one layer of the
  /// stack shows. state must be a valid index into indicatorStack.
  /// </summary>
  protected override void UpdateSetStates()
  {
    foreach (IndicatorCollection collection in this.indicatorStack)
    {
      foreach (BaseIndicator indicator in collection.indicators)
      {
        indicator.SetState(false, skip: false);
      }
    }

    foreach (BaseIndicator indicator in this.indicatorStack[this.state].indicators)
    {
      indicator.SetState(true, skip: false);
    }
  }
}
