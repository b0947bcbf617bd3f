/*
 * Movable, refundable prop behaviour for the Spark area fluid socket; it exposes its prop handle
 * and GameObject through IAmMovable.
 */
using UnityEngine;

public class AreaFluidSocketSparkBehaviour : PropBehaviour, IAmMovable
{
    public AreaFluidSocketSparkBehaviour() : base(PropPrototypeId.AreaFluidSocketSpark)
    {
    }

    public override bool IsRefundable => true;

    public PropHandle GetHandle() { return propHandle; }
    public GameObject GetGameObject() { return gameObject; }
}
