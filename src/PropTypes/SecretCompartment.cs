/*
 * Gives the secret compartment prop a primary action labelled to open it, which is always enabled
 * and has no error text.
 */
using UnityEngine;

public class SecretCompartment : DeconstructableSingleItemBehavior
{
    public SecretCompartment() : base(global::PropPrototypeId.SecretCompartment) { }

    public override void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "Open Secret Compartment";
        errorMessage = "";
        actionEnabled = true;
    }
}
