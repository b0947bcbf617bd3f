/*
 * Supplies the workshop tooltip for the prop prototype in craftedId. A Normal request creates it
 * from craftedId alone, and later updates pass both craftedId and enablingResearch.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class WorkshopRecipeTTP : MonoBehaviour, TooltipProvider
{
    public PropPrototypeId craftedId = PropPrototypeId.Refinery;
    public ResearchId enablingResearch = ResearchId.Base;
    WorkshopTooltip _tooltip;
    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        if ((requestedTags & TooltipRequestTags.Normal) == 0)
        {
            return new List<VisualElement>();
        }

        _tooltip = WorkshopTooltip.Create(craftedId);
        return new List<VisualElement>() { _tooltip };
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        if ((requestedTags & TooltipRequestTags.Normal) == 0)
        {
            return;
        }
        // Until createTooltips has run for a Normal request, _tooltip is null and no update
        // happens.
        _tooltip?.Update(craftedId, enablingResearch);
    }

}
