/*
 * Habitat panel whose removed-panel indicator tracks multi-part piece 1, refreshed after the base
 * class; updates pass false and resets pass true as the second argument.
 */
using UnityEngine;

public class HabPanel4Behaviour : MultiPartCollectable
{
    public BaseIndicator panelRemovedIndicator;

    public HabPanel4Behaviour() : base(PropPrototypeId.HabPanel4)
    {
    }

    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();
        panelRemovedIndicator.SetState(propHandle.p->data.multiPart.getCollected(1), false);
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        panelRemovedIndicator.SetState(propHandle.p->data.multiPart.getCollected(1), true);
    }
}
