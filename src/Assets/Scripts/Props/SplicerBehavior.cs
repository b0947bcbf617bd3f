/*
 * Refundable splicer crafter that reuses all the slot crafter logic and exposes its handle and
 * game object so it can be moved.
 */
using UnityEngine;

public class SplicerBehavior : SlotCrafterBehavior, IAmMovable
{ 
    public SplicerBehavior()
        : base(PropPrototypeId.Splicer)
    {
    }

    public override bool IsRefundable => true;
    public PropHandle GetHandle()
    {
        return propHandle;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
