using UnityEngine;
using UnityEngine.UIElements;

public class TankDrainerBehavior : SlotCrafterBehavior, IAmMovable
{
    public override bool IsRefundable => true;

    /// <summary>
    /// Binds the base crafter to the TankDrainer prototype, so every instance is that prop type.
    /// </summary>
    public TankDrainerBehavior()
        : base(PropPrototypeId.TankDrainer)
    {
    }

    /// <summary>
    /// Returns the inherited propHandle field unchanged for IAmMovable callers.
    /// </summary>
    public PropHandle GetHandle()
    {
        return propHandle;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
