/*
 * Habitat panel whose removed-panel indicator follows whether multi-part piece 0 has been
 * collected, refreshed after the base class, with false passed as the second argument on update
 * and true on reset.
 */
using UnityEngine;

public class HabPanel2Behaviour : MultiPartCollectable
{
    public BaseIndicator panelRemovedIndicator;

    public HabPanel2Behaviour() : base(PropPrototypeId.HabPanel2)
    {
    }

    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();
        panelRemovedIndicator.SetState(propHandle.p->data.multiPart.getCollected(0), false);
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        panelRemovedIndicator.SetState(propHandle.p->data.multiPart.getCollected(0), true);
    }
}
