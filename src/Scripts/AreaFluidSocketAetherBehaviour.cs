/*
 * Movable, refundable prop behaviour for the Aether area fluid socket; it exposes its prop handle
 * and GameObject through IAmMovable.
 */
using UnityEngine;

public class AreaFluidSocketAetherBehaviour : PropBehaviour, IAmMovable
{
    public AreaFluidSocketAetherBehaviour() : base(PropPrototypeId.AreaFluidSocketAether)
    {
    }

    public override bool IsRefundable => true;

    public PropHandle GetHandle() { return propHandle; }
    public GameObject GetGameObject() { return gameObject; }
}
