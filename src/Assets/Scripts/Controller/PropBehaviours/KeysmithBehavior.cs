/*
 * Keysmith crafter whose IAmMovable methods are explicit, so they are reachable only through an
 * IAmMovable reference.
 */
using UnityEngine;

public class KeysmithBehavior : SlotCrafterBehavior, IAmMovable
{
    public KeysmithBehavior() : base(PropPrototypeId.Keysmith)
    {
    }

    public override bool IsRefundable => true;

    PropHandle IAmMovable.GetHandle()
    {
        return propHandle;
    }

    GameObject IAmMovable.GetGameObject()
    {
        return gameObject;
    }
}
