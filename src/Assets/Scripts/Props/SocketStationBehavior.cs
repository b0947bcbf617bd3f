/*
 * Socket station crafter that also shows its upgrade state. Add-part markers appear only while
 * their upgrade is missing, and upgradeObjects appear only while upgrade 0 is installed.
 * resetVisualisation finds the add parts and keeps the one for upgrade 0, which
 * updateVisualisation then refreshes, so a reset must happen before any visualisation update.
 */
using UnityEngine;

public class SocketStationBehavior : SlotCrafterBehavior, IAmMovable
{
    public GameObject[] upgradeObjects;

    /// <summary>
    /// The add part whose upgradeIndex is 0, captured in resetVisualisation; if several match, the
    /// last one found is kept.
    /// </summary>
    UpgradeAddPart fluidBoostAdder;

    public SocketStationBehavior()
        : base(PropPrototypeId.SocketStation)
    {
    }

    public override bool IsRefundable => true;

    public  PropHandle GetHandle()
    {
        return propHandle;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();
        fluidBoostAdder.SetAllowVisibility(!propHandle.p->getUpgraded(0));

        foreach (var upgradeObject in upgradeObjects)
        {
            upgradeObject.SetActive(propHandle.p->getUpgraded(0));
        }
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        var addParts = GetComponentsInChildren<UpgradeAddPart>(true);

        foreach (var addPart in addParts)
        {
            addPart.SetAllowVisibility(!propHandle.p->getUpgraded(addPart.upgradeIndex));
            if (addPart.upgradeIndex == 0)
                fluidBoostAdder = addPart;
        }

        foreach (var upgradeObject in upgradeObjects)
        {
            upgradeObject.SetActive(propHandle.p->getUpgraded(0));
        }
    }
}
