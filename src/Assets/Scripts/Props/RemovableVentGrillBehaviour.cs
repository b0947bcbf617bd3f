/// <summary>
/// Deconstructable single-item behaviour for the RemovableVentGrill prototype; it keeps the base
/// verb's enabled state and error message but changes the label to Remove grill.
/// </summary>
public class RemovableVentGrillBehaviour : DeconstructableSingleItemBehavior
{
    public RemovableVentGrillBehaviour() : base(PropPrototypeId.RemovableVentGrill) {
    }
    
    public override void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage) {
        base.GetPrimaryVerb(out text, out actionEnabled, out errorMessage);

        text = "Remove grill";
    }
}
