/*
 * Movable, refundable prop behaviour for the small FixFoam area fluid socket; it exposes its prop
 * handle and GameObject through IAmMovable.
 */
using UnityEngine;

public class AreaFluidSocketFixFoamSmallBehaviour : PropBehaviour, IAmMovable
{
    public AreaFluidSocketFixFoamSmallBehaviour() : base(PropPrototypeId.AreaFluidSocketFixFoamSmall)
    {
    }

    public override bool IsRefundable => true;

    public PropHandle GetHandle() { return propHandle; }
    public GameObject GetGameObject() { return gameObject; }
}
