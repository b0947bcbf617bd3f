/*
 * Fabricator crafter that inherits its crafting from SlotCrafterBehavior, is refundable, and
 * exposes its handle and GameObject for moving.
 */
using UnityEngine;

public class FabricatorBehavior : SlotCrafterBehavior, IAmMovable
{
    public FabricatorBehavior() : base(PropPrototypeId.Fabricator)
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
