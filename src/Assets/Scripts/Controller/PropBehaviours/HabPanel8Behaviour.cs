/*
 * Habitat panel whose removed-panel indicator tracks multi-part piece 0, refreshed after the base
 * class; updates pass false and resets pass true as the second argument.
 */
using UnityEngine;

public class HabPanel8Behaviour : MultiPartCollectable
{
    public BaseIndicator panelRemovedIndicator;

    public HabPanel8Behaviour() : base(PropPrototypeId.HabPanel8)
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
