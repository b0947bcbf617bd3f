/*
 * Base view for slot-based crafting machines. It reads the selected recipe and the craft timer
 * from the prop's slotCrafter data and shows them as an active recipe model, a progress indicator
 * and tooltips. Player actions are not applied here; they are queued on the game's input action
 * manager, each with a network identifier for this prop. recipeIndex is reloaded from prop data on
 * every reset and visualisation pass. A nextMakeTick of ulong.MaxValue marks the crafter as idle.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class SlotCrafterBehavior : AnimatedMachineBehaviour
{
    /// <summary>
    /// Local copy of the prop's recipe index, which UpdateRecipeSetup overwrites from prop data.
    /// </summary>
    protected int recipeIndex;

    public BaseContinuousIndicator progressIndicator;

    /// <summary>
    /// Kept so updateTooltips can refresh its have-status; it is null when RecipeInfoTooltip.Create
    /// returned null.
    /// </summary>
    RecipeInfoTooltip _recipeTooltip = null;

    #region Visualisation

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        UpdateRecipeSetup();
    }

    private unsafe void UpdateRecipeSetup()
    {
        recipeIndex = propHandle.p->data.slotCrafter.recipe;
        var recipe = GetCurrentRecipe(propHandle);
        if (recipe == null)
            return;

        var recipesRoot = transform.Find("Recipes");
        if (recipesRoot == null)
            return;

        // Enables only the child under "Recipes" whose name equals the recipe's output id as text.
        // An invalid recipe or a missing "Recipes" child leaves the children as they are.
        for (int i = 0; i < recipesRoot.childCount; i++)
        {
            var recipeObject = recipesRoot.GetChild(i);
            recipeObject.gameObject.SetActive(recipeObject.name == recipe.outputId.ToString());
        }
    }


    #endregion Visualisation

    #region Inputs

    public void InteractWithSlot(int slotIndex)
    {
        PiperMain.p.game.inputActionManager.add(new SlotCrafterSlotInteractionData()
        {
            prop = new PropNetworkIdentifier(this),
            slotIndex = slotIndex
        });
    }

    public void SuperInteraction()
    {
        PiperMain.p.game.inputActionManager.add(new SlotCrafterSuperSlotInteractionData()
        {
            prop = new PropNetworkIdentifier(this)
        });
    }

    public void NextRecipe()
    {
        var recipeCount = Constants.slotCrafterRecipes[PropPrototypeId].Count;
        // Wraps around; for example, with 3 recipes index 2 becomes 0. UpdateRecipeSetup reloads
        // recipeIndex from prop data, so the step lasts only if the queued change reaches the
        // prop.
        recipeIndex = (recipeIndex + 1) % recipeCount;
        PiperMain.p.game.inputActionManager.add(new SlotCrafterChangeRecipeData()
        {
            prop = new PropNetworkIdentifier(this),
            recipe = recipeIndex
        });
    }
    #endregion Inputs

    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();
        UpdateRecipeSetup();

        if (progressIndicator == null)
            return;

        float progress = 0;

        var recipe = GetCurrentRecipe(propHandle);
        // A nextMakeTick of ulong.MaxValue means no craft is scheduled, which leaves progress at
        // 0.
        if (propHandle.p->data.slotCrafter.nextMakeTick < ulong.MaxValue && recipe != null)
        {
            var totalTime = PropLogic.getSlotCrafterCraftTime(PiperMain.p.game.world, propHandle.p, recipe);
            // Ratio of ticks still left to the full craft time; for example, 30 ticks left of 120
            // gives 0.25.
            progress = (float)(propHandle.p->data.slotCrafter.nextMakeTick - PiperMain.p.game.world.data.currentTick) / totalTime;
        }

        progressIndicator.SetState(progress);
    }

    protected override unsafe bool IsConnected()
    {
        return PropLogic.slotCrafterNodesSatisfied(PiperMain.p.game.world, propHandle.p);
    }

    protected override unsafe bool IsSatisfied()
    {
        bool anyPendingCrafts = false;
        // A slot has a pending craft when it holds an input but no output yet.
        for (int i = 0; i < propHandle.p->data.slotCrafter.slotCount; i++)
        {
            if (propHandle.p->data.slotCrafter.getInput(i) && !propHandle.p->data.slotCrafter.getOutput(i))
                anyPendingCrafts = true;
        }
        return IsConnected() && anyPendingCrafts;
    }
    public bool AnyRecipeAvailable()
    {
        return true;
    }

    public static unsafe SlotCrafterRecipe GetCurrentRecipe(PropHandle propHandle)
    {
        // Returns null when the prototype has no recipe list or when the stored index falls
        // outside it.
        if (Constants.slotCrafterRecipes.TryGetValue(propHandle.p->prototypeId, out var recipeList) == false)
            return null;

        var recipe = propHandle.p->data.slotCrafter.recipe;
        if (recipe < 0 || recipe >= recipeList.Count)
            return null;

        return recipeList[recipe];
    }


    protected SlotCrafterBehavior(PropPrototypeId propPrototypeId)
        : base(propPrototypeId)
    {
    }

    #region Tooltip

    /// <summary>
    /// Holds one element per prototype upgrade slot, in slot order; each createTooltips call
    /// rebuilds it.
    /// </summary>
    List<UpgradeStatusElement> _upgradeElements = new List<UpgradeStatusElement>();
    public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        // A refund request is handled before the base tooltips. It returns only the refund
        // tooltip, or an empty list if the prop cannot be refunded.
        if (requestedTags.HasFlag(TooltipRequestTags.PropRefund))
        {
            if (IsRefundable == false) return new();

            return new List<VisualElement>() { PropRefundInfoTooltip.CreateForSlotCrafter(propHandle) };
        }

        var elements = base.createTooltips(requestedTags);

        if (requestedTags != TooltipRequestTags.Normal)
        {
            return elements;
        }

        addActiveStatusTooltip(_propTooltip);

        var rule = new VisualElement();
        rule.AddToClassList("tooltip-rule");
        _propTooltip.extraContent.Add(rule);

        // Crafting item
        var currentCraftingHeader = new Label { text = "Currently crafting:" };
        currentCraftingHeader.AddToClassList("hudtext");
        currentCraftingHeader.AddToClassList("tooltip-section-header");
        _propTooltip.extraContent.Add(currentCraftingHeader);
        // Named labels whose text updateTooltips fills in later.
        var itemLabel = new Label { name = "crafting-item" };
        itemLabel.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(itemLabel);

        // Crafting time left
        var timerLabel = new Label { name = "crafting-timer" };
        timerLabel.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(timerLabel);

        addFluidOnlyNeedTooltip(propHandle, _propTooltip, true);


        // Upgrade list
        var upgradeSlots = PropPrototypes.instance[PropPrototypeId].upgradeSlots;
        _upgradeElements.Clear();
        if (upgradeSlots.Count > 0)
        {
            var upgradesRule = new VisualElement();
            upgradesRule.AddToClassList("tooltip-rule");
            _propTooltip.extraContent.Add(upgradesRule);
            var upgradesHeader = new Label { text = "Upgrades:" };
            upgradesHeader.AddToClassList("hudtext");
            upgradesHeader.AddToClassList("tooltip-section-header");
            _propTooltip.extraContent.Add(upgradesHeader);

            foreach (var upgradeSlot in upgradeSlots)
            {
                var element = new UpgradeStatusElement();
                element.upgradeName = upgradeSlot.upgradeName;
                element.upgradeDesc = upgradeSlot.desc;
                element.SetItem(upgradeSlot.itemType);
                // Starts inactive; updateTooltips sets it from the prop's upgrade state.
                element.SetActive(false);
                _upgradeElements.Add(element);
                _propTooltip.extraContent.Add(element);
            }
        }
        // Recipe Info

        _recipeTooltip = RecipeInfoTooltip.Create(GetCurrentRecipe(propHandle), propHandle);
        if (_recipeTooltip != null)
            elements.Add(_recipeTooltip);

        return elements;
    }

    public override unsafe void updateTooltips(TooltipRequestTags requestedTags)
    {
        base.updateTooltips(requestedTags);

        if (requestedTags != TooltipRequestTags.Normal)
        {
            return;
        }
        // The active status here reflects node connections only, not whether a craft is pending.
        var nodesSatisfied = PropLogic.slotCrafterNodesSatisfied(PiperMain.p.game.world, propHandle.p);

        var stateElement = _propTooltip?.Q<StatusElement>("satisfied");
        if (stateElement != null) {
            stateElement.status = nodesSatisfied ? "Active" : "Inactive";
            stateElement.SetCorrectness(nodesSatisfied);
        }

        // The null-conditional lookups skip a section when the tooltip or the named element is
        // absent.
        var itemLabel = _propTooltip?.extraContent.Q<Label>("crafting-item");
        if (itemLabel != null)
        {
            var recipe = GetCurrentRecipe(propHandle);
            var product = InventoryItemPrototypes.instance[recipe.outputId];
            itemLabel.text = $"{product.name} x{recipe.outputAmount}";
        }

        var timerLabel = _propTooltip?.extraContent.Q<Label>("crafting-timer");
        if (timerLabel != null)
            timerLabel.text = FormatTimeRemaining(propHandle);

        updateFluidOnlyNeedTooltip(propHandle, _propTooltip);

        _recipeTooltip?.UpdateHaveStatus();

        var prop = propHandle.p;
        var upgradeSlots = PropPrototypes.instance[PropPrototypeId].upgradeSlots;
        // Pairs element i with upgrade slot i and stops at the shorter list. It checks the slot's
        // group rather than its position.
        for (int i = 0; i < upgradeSlots.Count && i < _upgradeElements.Count; i++)
        {
            var upgradeSlot = upgradeSlots[i];
            _upgradeElements[i].SetActive(prop->getUpgraded(upgradeSlot.group));
        }
    }

    private static unsafe string FormatTimeRemaining(PropHandle propHandle)
    {
        // ulong.MaxValue is the same idle marker that updateVisualisation uses.
        if (propHandle.p->data.slotCrafter.nextMakeTick >= ulong.MaxValue)
        {
            return $"Idle";
        }

        // Converts ticks to seconds at 60 ticks per second; for example, 150 ticks left gives 2.5
        // seconds.
        var timeLeft = (propHandle.p->data.slotCrafter.nextMakeTick - PiperMain.p.game.world.data.currentTick) / 60d;
        return $"Ready in {Utils.formatSecondsAsTime(timeLeft)}";
    }
    #endregion Tooltip
}
