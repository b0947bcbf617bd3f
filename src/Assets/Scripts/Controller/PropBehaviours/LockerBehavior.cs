/*
 * Locker prop whose behaviour comes entirely from OpenableBehavior.
 */
using UnityEngine.UIElements;

public class LockerBehavior : OpenableBehavior
{
    public LockerBehavior() : base(PropPrototypeId.Locker)
    {
    }
}
