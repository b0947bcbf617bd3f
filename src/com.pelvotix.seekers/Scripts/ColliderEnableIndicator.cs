/*
 * Enables the target collider when the indicator turns on and disables it when off, before the
 * base handling runs.
 */
using UnityEngine;

public class ColliderEnableIndicator : BaseIndicator
{
    public Collider target;

    protected override void SetStateOn(bool skip = false)
    {
        target.enabled = true;
        base.SetStateOn(skip);
    }
    
    protected override void SetStateOff(bool skip = false)
    {
        target.enabled = false;
        base.SetStateOff(skip);
    }
}
