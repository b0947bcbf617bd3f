/*
 * Habitat panel whose removed-terminal indicator follows whether multi-part piece 1 has been
 * collected, set after the base refresh, with false as SetState's second argument on update and
 * true on reset.
 */
using UnityEngine;

public class HabPanel1Behaviour : MultiPartCollectable
{
    public BaseIndicator terminalRemovedIndicator;

    public HabPanel1Behaviour() : base(PropPrototypeId.HabPanel1)
    {
    }

    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();
        terminalRemovedIndicator.SetState(propHandle.p->data.multiPart.getCollected(1), false);
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        terminalRemovedIndicator.SetState(propHandle.p->data.multiPart.getCollected(1), true);
    }
}
