/*
 * Flips one upgrade slot of a machine on and off, gated by a configurable research requirement.
 * While that research is locked, the verb shows the configured text but is disabled with a
 * research message. Interact reads the current upgraded state from the world and queues a
 * SetPropUpgradeSlotData action with the opposite value.
 */
using DG.Tweening;
using UnityEngine;

public class UpgradeToggle : MachinePart, IInteractable
{
    public int upgradeIndex;

    public string text = "Toggle";

    /// <summary>
    /// Defaults to Base; the same unlock check gates both the verb and Interact.
    /// </summary>
    public ResearchId requiredResearch = ResearchId.Base;

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = this.text;
        actionEnabled = true;
        errorMessage = "";
        if (!PiperMain.p.game.world.data.researchData.getUnlocked(requiredResearch))
        {
            actionEnabled = false;
            Constants.researchDescriptions.TryGetValue(requiredResearch, out var info);
            errorMessage = "Requires research: " + (info?.name ?? requiredResearch.ToString());
        }
    }

    public unsafe void Interact(InteractionMode interactionMode)
    {
        if (!PiperMain.p.game.world.data.researchData.getUnlocked(requiredResearch))
        {
            // Interact checks the research again, since IsInteractable always returns true.
            return;
        }

        // Reads the state at the moment of interaction; the flipped value is queued as an input
        // action, not written here.
        bool upgradedState = PiperMain.p.game.world.get(owner.GetComponent<PropBehaviour>().propHandle)->getUpgraded(upgradeIndex);
        PiperMain.p.game.inputActionManager.add(new SetPropUpgradeSlotData()
        {
            prop = new PropNetworkIdentifier(owner.GetComponent<PropBehaviour>()),
            index = upgradeIndex,
            upgraded = !upgradedState,
        });
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return true;
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }
}
