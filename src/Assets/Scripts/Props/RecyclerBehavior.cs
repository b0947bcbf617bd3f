/*
 * Refundable slot crafter for the Recycler prototype; through IAmMovable it hands out its prop
 * handle and GameObject.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class RecyclerBehavior : SlotCrafterBehavior, IAmMovable
{
    public override bool IsRefundable => true;

    public RecyclerBehavior() : base(PropPrototypeId.Recycler) { }

    public PropHandle GetHandle() {
        return propHandle;
    }

    public GameObject GetGameObject() {
        return gameObject;
    }
}
