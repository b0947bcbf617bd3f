/// <summary>
/// Habitat panel whose removed-panel indicator lights only while multi-part piece 0 is collected
/// and piece 2 is not, so collecting piece 2 turns it off again; updates pass false and resets true
/// as the second argument.
/// </summary>
public class HabPanel7Behaviour : MultiPartCollectable
{
    public BaseIndicator panelRemovedIndicator;

    public HabPanel7Behaviour() : base(PropPrototypeId.HabPanel7)
    {
    }

    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();
        panelRemovedIndicator.SetState(
            propHandle.p->data.multiPart.getCollected(0) && !propHandle.p->data.multiPart.getCollected(2), false);
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        panelRemovedIndicator.SetState(
            propHandle.p->data.multiPart.getCollected(0) && !propHandle.p->data.multiPart.getCollected(2), true);
    }
}
