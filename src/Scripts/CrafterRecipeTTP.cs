/*
 * Builds tooltips for a crafter's current recipe. When the Normal tag is requested, it returns one
 * recipe element; otherwise it returns an empty list. Updating tooltips does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class CrafterRecipeTTP : MonoBehaviour, TooltipProvider
{
    public SlotCrafterBehavior crafter;
    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        if ((requestedTags & TooltipRequestTags.Normal) == 0)
            return new();

        // Looks up the recipe from the crafter's prop handle each time, so the tooltip reflects
        // the recipe at the moment it opens.
        var recipe = SlotCrafterBehavior.GetCurrentRecipe(crafter.propHandle);
        return new List<VisualElement>{ RecipeInfoTooltip.Create(recipe, crafter.propHandle) };
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        
    }
}
