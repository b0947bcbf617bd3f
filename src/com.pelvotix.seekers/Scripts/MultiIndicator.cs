/*
 * Passes its on/off state and skip flag on to every other BaseIndicator on this object and its
 * descendants.
 */
using UnityEngine;

public class MultiIndicator : BaseIndicator
{

    protected override void SetStateOn(bool skip = false)
    {
        base.SetStateOn(skip);
        // Only components on active objects are returned; the self check stops it from calling
        // itself, while nested MultiIndicators pass the state further down.
        BaseIndicator[] indicators = GetComponentsInChildren<BaseIndicator>();
        foreach (BaseIndicator indicator in indicators)
        {
            if ( indicator != this)
                indicator.SetState(true, skip);
        }
    }

    protected override void SetStateOff(bool skip = false)
    {
        base.SetStateOff(skip);
        BaseIndicator[] indicators = GetComponentsInChildren<BaseIndicator>();
        foreach (BaseIndicator indicator in indicators)
        {
            if ( indicator != this)
                indicator.SetState(false, skip);
        }
    }
}
