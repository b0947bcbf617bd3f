/*
 * An in-world trigger that switches the player into remove mode. Interact finds the scene's
 * RemovePropInteraction, checks that it is registered with the InteractionModeSelector, flags it
 * as entered from the super tool and skips to it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class RemoveModeTrigger : MonoBehaviour, IInteractable, TooltipProvider
{
    public string primaryVerb = "Remove";
    private InfoTooltip _tooltip;

    /// <summary>
    /// The action is always enabled and never has error text.
    /// </summary>
    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = primaryVerb;
        actionEnabled = true;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        RemovePropInteraction removeModeToSelect = FindObjectOfType<RemovePropInteraction>();
        var modeSelector = FindObjectOfType<InteractionModeSelector>();
        if (!modeSelector.allModes.Contains(removeModeToSelect))
        {
            Debug.LogError("RemoveModeTrigger: RemovePropInteraction is not registered in InteractionModeSelector.allModes.");
            return;
        }
        // The flag is set only after the registration check, so a refused switch leaves the mode
        // untouched.
        removeModeToSelect.cameFromSuperTool = true;
        modeSelector.SkipToMode(removeModeToSelect);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return true;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        if ((requestedTags & TooltipRequestTags.Normal) == 0)
            return new List<VisualElement>();

        // The tooltip text is fixed, which is why updateTooltips has nothing to refresh.
        _tooltip = InfoTooltip.Create("Remove Mode", "Hold click on a machine to remove it and refund its resources. You can also remove a movable machine using its move handle.");
        return new List<VisualElement> { _tooltip };
    }

    public void updateTooltips(TooltipRequestTags requestedTags) { }
}
