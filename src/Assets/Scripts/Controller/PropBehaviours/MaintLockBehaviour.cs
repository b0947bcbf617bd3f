/// <summary>
/// Maintenance lock that replaces DoorBehaviour's Update without calling it: each frame the door
/// animation and the optional indicators follow the open flag and the access check.
/// </summary>
public class MaintLockBehaviour : DoorBehaviour
{
    public MaintLockBehaviour() : base(PropPrototypeId.MaintLock)
    {
    }

    public override unsafe void Update()
    {
        bool open = propHandle.p->data.door.doorOpen;
        doorAnimIndicator.SetState(open);
        if (openIndicator != null)
            openIndicator.SetState(open);

        if (doorAccessPossibleIndicator != null)
        {
            doorAccessPossibleIndicator.SetState(propHandle.p->data.door.hasSufficientAccess(PiperMain.p.game.world));
        }
    }
}
