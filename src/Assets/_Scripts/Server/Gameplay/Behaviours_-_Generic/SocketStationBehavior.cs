using UnityEngine;

public class SocketStationBehavior : SlotCrafterBehavior, IAmMovable
{
    public GameObject[] upgradeObjects;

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

        foreach (var item in upgradeObjects)
        {
            item.SetActive(propHandle.p->getUpgraded(0));
        }
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        var addParts = GetComponentsInChildren<UpgradeAddPart>(true);

        foreach (var item in addParts)
        {
            item.SetAllowVisibility(!propHandle.p->getUpgraded(item.upgradeIndex));
            if (item.upgradeIndex == 0)
                fluidBoostAdder = item;
        }

        foreach (var item in upgradeObjects)
        {
            item.SetActive(propHandle.p->getUpgraded(0));
        }
    }
}
