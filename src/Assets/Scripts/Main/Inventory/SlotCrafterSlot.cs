/*
 * Drives one slot of a slot crafter machine. It reads the owning SlotCrafterBehavior's prop data
 * through a raw pointer and checks whether this slot's input and output are occupied. It combines
 * that with the current recipe and the player's inventory to choose a verb, a hologram state,
 * tooltips and which Input/Output child objects to show. Interact hands the action back to the
 * behaviour, either for this slot index or, with left shift held, as a super interaction.
 * createTooltips builds tooltips and records which of three states they were built for;
 * updateTooltips recomputes that state and asks the GameHud to rebuild when it changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class SlotCrafterSlot : MachinePart, IInteractable, IGetHighlighted, TooltipProvider
{
    /// <summary>
    /// Index of this slot in the crafter's data; every getInput/getOutput lookup here uses it, and
    /// Interact passes it to InteractWithSlot.
    /// </summary>
    public int _editorOnlySlotIndex;
    /// <summary>
    /// Holds the recipe tooltip only while that kind is showing, so updateTooltips can refresh its
    /// have-status; it is nulled when item tooltips are built instead.
    /// </summary>
    private RecipeInfoTooltip _tooltip;
    /// <summary>
    /// Which tooltip kind was last built; updateTooltips compares its freshly computed state
    /// against this to decide when the HUD must rebuild.
    /// </summary>
    private SlotTooltipState _tooltipState = SlotTooltipState.Recipe;

    public HologramObject hologram;

    public unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        var prop = owner.GetComponent<SlotCrafterBehavior>().propHandle;
        var slot = prop.p->data.slotCrafter;
        bool inputFull = slot.getInput(_editorOnlySlotIndex);
        bool outputFull = slot.getOutput(_editorOnlySlotIndex);

        SlotCrafterRecipe recipe = SlotCrafterBehavior.GetCurrentRecipe(prop);
        bool needsNoInput = !recipe.HasInput;

        errorMessage = "";

        // Cases run in priority order: a filled output wins, then an occupied input (crafting for
        // input-less recipes, otherwise take it back), then an empty slot. For example, with both
        // output and input full the verb is Take plus the output item.
        if (outputFull)
        {
            text = SingleItemVerb("Take", recipe.outputId, recipe.outputAmount);
            actionEnabled = true;
        }
        else if (inputFull && needsNoInput)
        {
            text = "Crafting";
            actionEnabled = false;
        }
        else if (inputFull)
        {
            // Only a single-input recipe names the item and amount in the verb; multi-input
            // recipes get a generic label.
            if (recipe.inputs.Length == 1)
            {
                text = SingleItemVerb("Take", recipe.inputs[0].item, recipe.inputs[0].amount);
            }
            else
            {
                text = "Empty input";
            }

            actionEnabled = true;
        }
        else if (needsNoInput)
        {
            text = "Start";
            actionEnabled = true;
        }
        else
        {
            if (recipe.inputs.Length == 1)
            {
                text = SingleItemVerb("Put", recipe.inputs[0].item, recipe.inputs[0].amount);
            }
            else
            {
                text = "Fill input";
            }

            // Putting inputs needs every input held at its required amount; otherwise the verb
            // stays but is disabled with an error.
            actionEnabled = HasAllInputs(recipe);
            if (!actionEnabled)
            {
                errorMessage = "Missing required items";
            }
        }

        // Holding left shift overrides every earlier case, enabling Superfill and clearing any
        // error; Interact routes the same key to SuperInteraction.
        if (Input.GetKey(KeyCode.LeftShift))
        {
            text = "Superfill";
            actionEnabled = true;
            errorMessage = "";
        }
    }

    private static bool HasAllInputs(SlotCrafterRecipe recipe)
    {
        // Returns true for an empty input list, since All over no elements is true.
        return recipe.inputs.All(i => PiperMain.p.game.world.data.inventory.getCount(i.item) >= i.amount);
    }

    private static string SingleItemVerb(string verb, InventoryItemPrototypeId itemId, int amount)
    {
        return $"{verb} {amount} {InventoryItemPrototypes.instance[itemId].name}";
    }

    public void Interact(InteractionMode interactionMode)
    {
        if (Input.GetKey(KeyCode.LeftShift))
        {
            owner.GetComponent<SlotCrafterBehavior>().SuperInteraction();
        }
        else
        {
            owner.GetComponent<SlotCrafterBehavior>().InteractWithSlot(_editorOnlySlotIndex);
        }
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return true;
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }

    public void HighlightOn()
    {
        if (hologram != null)
        {
            hologram.HologramVisibility(true);
            // The hologram shows as valid when the slot is occupied or can be filled or started
            // right now.
            hologram.SetState(CanAddOrIsOccupied());
        }
    }

    public void HighlightOff()
    {
        if (hologram != null)
        {
            hologram.HologramVisibility(false);
        }
    }

    private unsafe bool CanAddOrIsOccupied()
    {
        var prop = owner.GetComponent<SlotCrafterBehavior>().propHandle;
        var slot = prop.p->data.slotCrafter;
        if (slot.getInput(_editorOnlySlotIndex) || slot.getOutput(_editorOnlySlotIndex))
        {
            return true;
        }

        var recipe = SlotCrafterBehavior.GetCurrentRecipe(prop);
        // An input-less recipe can always start, so only recipes with inputs are checked against
        // the inventory.
        return !recipe.HasInput || HasAllInputs(recipe);
    }

// TooltipProvider impl
    public unsafe List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        // Only Normal tooltip requests are served; any other tag combination gets an empty list.
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
        {
            return new List<VisualElement>();
        }

        var prop = owner.GetComponent<SlotCrafterBehavior>().propHandle;
        var recipe = SlotCrafterBehavior.GetCurrentRecipe(prop);

        var slot = prop.p->data.slotCrafter;
        bool outputFull = slot.getOutput(_editorOnlySlotIndex);
        bool inputFull = slot.getInput(_editorOnlySlotIndex);

        if (outputFull)
        {
            _tooltip = null;
            _tooltipState = SlotTooltipState.Output;
            return new List<VisualElement> { ItemInfoTooltip.Create(recipe.outputId) };
        }

        // A full input with an input-less recipe falls through to the recipe tooltip, matching the
        // state mapping in updateTooltips.
        if (inputFull && recipe.HasInput)
        {
            _tooltip = null;
            _tooltipState = SlotTooltipState.Input;
            var list = new List<VisualElement>();
            foreach (var input in recipe.inputs)
            {
                var prototypeId = input.item;
                list.Add(ItemInfoTooltip.Create(prototypeId));
            }

            return list;
        }

        _tooltipState = SlotTooltipState.Recipe;
        _tooltip = RecipeInfoTooltip.Create(recipe, prop);
        return new List<VisualElement> { _tooltip };
    }

    public unsafe void updateTooltips(TooltipRequestTags requestedTags)
    {
        // Refreshes the recipe tooltip's have-status in place each call; item tooltips leave
        // _tooltip null and skip this.
        _tooltip?.UpdateHaveStatus();
        var prop = owner.GetComponent<SlotCrafterBehavior>().propHandle;
        var slot = prop.p->data.slotCrafter;
        bool outputFull = slot.getOutput(_editorOnlySlotIndex);
        bool inputFull = slot.getInput(_editorOnlySlotIndex);
        var recipe = SlotCrafterBehavior.GetCurrentRecipe(prop);

        // Same priority as createTooltips: output full gives Output, else input full with an input
        // recipe gives Input, else Recipe.
        var newState = !outputFull
            ? recipe.HasInput && inputFull ? SlotTooltipState.Input : SlotTooltipState.Recipe
            : SlotTooltipState.Output;

        if (newState != _tooltipState)
        {
            _tooltipState = newState;
            // The HUD is marked dirty only on a state change; within one state the existing
            // elements are kept and only refreshed above.
            GameObject.FindAnyObjectByType<GameHud>().MarkTooltipDirty();
        }
    }

    public override void resetVisualization()
    {
        base.resetVisualization();
        if (hologram != null) HighlightOff();
    }

    public override unsafe void updateVisualization()
    {
        base.updateVisualization();
        var prop = owner.GetComponent<SlotCrafterBehavior>().propHandle.p;
        var slotCrafter = prop->data.slotCrafter;
        bool inputCursorEnabled = slotCrafter.getInput(_editorOnlySlotIndex);
        bool outputCursorEnabled = slotCrafter.getOutput(_editorOnlySlotIndex);
        // The Output and Input child objects mirror this slot's occupancy flags.
        transform.Find("Output").gameObject.SetActive(outputCursorEnabled);
        transform.Find("Input").gameObject.SetActive(inputCursorEnabled);
    }

    enum SlotTooltipState
    {
        Recipe,
        Input,
        Output,
    }
}
