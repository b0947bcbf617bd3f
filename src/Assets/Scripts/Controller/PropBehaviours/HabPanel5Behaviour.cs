/*
 * Habitat panel with a replaceable power cell. Upgrade slot 0 being set shows the replacement cell
 * object and lights every working indicator. The removed-panel indicator shows only while piece 0
 * is collected and that upgrade is absent.
 */
using UnityEngine;

public class HabPanel5Behaviour : MultiPartCollectable
{
    public BaseIndicator panelRemovedIndicator;

    public GameObject replacedCell;
    public BaseIndicator[] powerCellWorkingIndicator;

    public HabPanel5Behaviour() : base(PropPrototypeId.HabPanel5)
    {
    }

    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();

        // Fitting the upgrade hides the removed marker even though piece 0 stays collected.
        panelRemovedIndicator.SetState(propHandle.p->data.multiPart.getCollected(0) && !propHandle.p->getUpgraded(0),
            false);
        replacedCell.SetActive(propHandle.p->getUpgraded(0));
        foreach (var indicator in powerCellWorkingIndicator)
        {
            indicator.SetState(propHandle.p->getUpgraded(0), false);
        }
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        foreach (var indicator in powerCellWorkingIndicator)
        {
            indicator.SetState(propHandle.p->getUpgraded(0), true);
        }

        panelRemovedIndicator.SetState(propHandle.p->data.multiPart.getCollected(0) && !propHandle.p->getUpgraded(0),
            true);
        replacedCell.SetActive(propHandle.p->getUpgraded(0));
    }
}
