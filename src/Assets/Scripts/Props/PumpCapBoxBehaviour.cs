/// <summary>
/// Deconstructable single-item behaviour bound to the PumpCapBox prototype id, with no logic of its
/// own.
/// </summary>
public class PumpCapBoxBehaviour : DeconstructableSingleItemBehavior
{
    public PumpCapBoxBehaviour() : base(PropPrototypeId.PumpCapBox) {
    }
}
