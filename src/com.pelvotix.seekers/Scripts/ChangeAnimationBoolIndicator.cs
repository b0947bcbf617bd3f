/*
 * Drives an animator bool from the indicator's state: the parameter named by animBoolName is set
 * true when on and false when off.
 */
using UnityEngine;

public class ChangeAnimationBoolIndicator : BaseIndicator
{
    public Animator target;
    public string animBoolName = "default";

    protected override void SetStateOn(bool skip = false)
    {
        base.SetStateOn(false);
        target.SetBool(animBoolName, true);
    }

    protected override void SetStateOff(bool skip = false)
    {
        base.SetStateOff(false);
        target.SetBool(animBoolName, false);
    }
}
