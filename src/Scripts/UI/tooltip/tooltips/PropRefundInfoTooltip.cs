/*
 * Builds tooltips that list items tied to a prop: what a prop refunds (its craft cost plus the
 * items in its upgraded slots), what a collectable gives, what a part requires and gives, or a
 * slot crafter's refund plus its loaded recipe items. Each public factory gathers a list of (item,
 * amount) pairs from the prop's prototype or its per-instance data. It then passes that list to
 * the shared Build method. Build lays out a heading row, an optional required-item check and one
 * row per pair. Lists are only appended to, never merged, so the same item can appear in several
 * rows.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

public class PropRefundInfoTooltip : TooltipElement
{
    /// <summary>
    /// Private so that every instance comes from the static factories, which all go through Build.
    /// </summary>
    private PropRefundInfoTooltip()
    {
    }

    public static unsafe PropRefundInfoTooltip Create(PropHandle propHandle)
    {
        // The prototype is found through the prop's per-instance prototype id, and its name and
        // descriptive type become the heading.
        var prototype = PropPrototypes.instance[propHandle.p->prototypeId];
        return Build(
            prototype.name,
            prototype.descriptiveType,
            GetPropRefundItems(propHandle));
    }

    public static unsafe PropRefundInfoTooltip CreateForCollectable(PropHandle propHandle)
    {
        var prototype = PropPrototypes.instance[propHandle.p->prototypeId];
        return Build(
            prototype.name,
            prototype.descriptiveType,
            GetCollectableItems(propHandle));
    }

    /// <summary>
    /// Only this factory passes headers and a needed item, so the other tooltips show neither
    /// section headers nor a Requires check.
    /// </summary>
    public static PropRefundInfoTooltip CreateForPart(string partName, CollectablePartData data)
    {
        var items = new List<(InventoryItemPrototypeId itemId, int amount)>();
        // A part with no obtained item yields an empty list, so Build draws no item rows and skips
        // the "Gives:" header.
        if (data.obtainedItem != InventoryItemPrototypeId.None)
        {
            items.Add((data.obtainedItem, data.obtainedAmount));
        }

        return Build(
            partName,
            "PART",
            items,
            neededItem: data.neededItem,
            neededHeader: "Requires:",
            itemsHeader: "Gives:");
    }

    public static unsafe PropRefundInfoTooltip CreateForSlotCrafter(PropHandle propHandle)
    {
        var prototype = PropPrototypes.instance[propHandle.p->prototypeId];
        var items = GetPropRefundItems(propHandle);
        // The crafter's recipe items are appended after the craft cost and upgrade items in one
        // flat list.
        items.AddRange(GetSlotCrafterItems(propHandle));
        return Build(
            prototype.name,
            prototype.descriptiveType,
            items);
    }

    /// <summary>
    /// Assembles the refund tooltip: a heading (name + subtitle), an optional
    /// "Requires" item check, and an item list.
    /// </summary>
    private static PropRefundInfoTooltip Build(
        string name,
        string subtitle,
        List<(InventoryItemPrototypeId itemId, int amount)> items,
        InventoryItemPrototypeId neededItem = InventoryItemPrototypeId.None,
        string neededHeader = null,
        string itemsHeader = null)
    {
        // The only two status texts the required-item check can show.
        const string StateOk = "OK";
        const string StateMissing = "MISSING";

        var tooltip = new PropRefundInfoTooltip();
        tooltip.AddToClassList("refund-info");

        // Heading row: large name on left, small uppercase subtitle on right.
        var headingRow = new VisualElement();
        headingRow.AddToClassList("tooltip-heading-row");

        var nameLabel = new Label {name = "heading"};
        nameLabel.text = name;
        nameLabel.AddToClassList("hudtext-large");
        headingRow.Add(nameLabel);

        var subtitleLabel = new Label();
        // The subtitle is upper-cased here, so a null subtitle would throw before anything is
        // returned.
        subtitleLabel.text = subtitle.ToUpper();
        subtitleLabel.AddToClassList("tooltip-subtitle");
        headingRow.Add(subtitleLabel);

        tooltip.Add(headingRow);

        // Optional required item, with an OK/MISSING check.
        if (neededItem != InventoryItemPrototypeId.None)
        {
            // The need element is still added when no header is given, just without a title above
            // it.
            if (neededHeader != null)
            {
                tooltip.Add(SectionHeader(neededHeader));
            }

            // The check only tests for at least one in the world inventory: a count of 0 shows
            // MISSING, and any count such as 3 shows OK.
            var haveCount = PiperMain.p.game.world.data.inventory.getCount(neededItem);
            var needElement = new ItemNeedElement();
            needElement.AddToClassList("refund-item-need");
            // The needed item is always shown with a quantity of 1, whatever the part data says.
            needElement.SetItem(neededItem, 1);
            needElement.SetStatus(haveCount > 0 ? StateOk : StateMissing, haveCount > 0);
            tooltip.Add(needElement);
        }

        // Item list: item names on the left, amounts on the right. If there
        // are no items, the list header is skipped.
        if (items.Count > 0 && itemsHeader != null)
        {
            tooltip.Add(SectionHeader(itemsHeader));
        }

        // Rows follow list order, one per entry, so duplicate item ids produce separate rows
        // rather than a summed amount.
        foreach (var (itemId, amount) in items)
        {
            var row = new VisualElement();
            row.AddToClassList("refund-item-row");

            var nameElement = new ItemNameElement();
            nameElement.AddToClassList("refund-item-name");
            nameElement.SetItem(itemId, 1, false); // show only the name, no count prefix
            row.Add(nameElement);

            var amountLabel = new Label();
            // The amount is shown as a multiplier, e.g. 5 becomes "5x".
            amountLabel.text = $"{amount}x";
            amountLabel.AddToClassList("refund-item-amount");
            row.Add(amountLabel);

            tooltip.Add(row);
        }

        return tooltip;
    }

    /// <summary>
    /// Shared by the Requires and item-list headings, so both get the same styling classes.
    /// </summary>
    private static Label SectionHeader(string text)
    {
        var header = new Label();
        header.text = text;
        header.AddToClassList("hudtext");
        header.AddToClassList("tooltip-section-header");
        return header;
    }

    private static unsafe List<(InventoryItemPrototypeId itemId, int amount)> GetPropRefundItems(PropHandle propHandle)
    {
        var prototype = PropPrototypes.instance[propHandle.p->prototypeId];
        var items = new List<(InventoryItemPrototypeId itemId, int amount)>();

        // Base craft cost
        if (prototype.craftCost > 0)
        {
            items.Add((prototype.craftCostItemId, prototype.craftCost));
        }

        // Upgrade slots that have been upgraded
        foreach (var slot in prototype.upgradeSlots)
        {
            // Each slot checks the upgraded flag of its own group, so two slots sharing an
            // upgraded group each add an entry.
            if (slot.itemType != InventoryItemPrototypeId.None && propHandle.p->getUpgraded(slot.group))
            {
                items.Add((slot.itemType, slot.itemQuantity));
            }
        }

        return items;
    }

    private static unsafe List<(InventoryItemPrototypeId itemId, int amount)> GetCollectableItems(PropHandle propHandle)
    {
        var items = new List<(InventoryItemPrototypeId itemId, int amount)>();
        // The given item and its amount come from this prop's instance data, not from the
        // prototype.
        var givenItem = propHandle.p->data.collectable.givenItem;
        if (givenItem != InventoryItemPrototypeId.None)
        {
            items.Add((givenItem, propHandle.p->data.collectable.amount));
        }

        return items;
    }

    private static unsafe List<(InventoryItemPrototypeId itemId, int amount)> GetSlotCrafterItems(PropHandle propHandle)
    {
        var items = new List<(InventoryItemPrototypeId itemId, int amount)>();
        var recipe = SlotCrafterBehavior.GetCurrentRecipe(propHandle);
        // A crafter with no current recipe contributes nothing, leaving only the refund items.
        if (recipe == null)
        {
            return items;
        }

        // Input and output flags are counted separately across all slots, so one slot can add to
        // both counts.
        int inputCount = 0;
        int outputCount = 0;
        for (int i = 0; i < propHandle.p->data.slotCrafter.slotCount; i++)
        {
            if (propHandle.p->data.slotCrafter.getInput(i))
            {
                inputCount++;
            }

            if (propHandle.p->data.slotCrafter.getOutput(i))
            {
                outputCount++;
            }
        }

        // Each recipe input is scaled by the number of input slots: three input slots with an
        // input of (X, 2) give (X, 6).
        if (inputCount > 0 && recipe.HasInput)
        {
            foreach (var (itemId, amount) in recipe.inputs)
            {
                items.Add((itemId, inputCount * amount));
            }
        }

        // The output is scaled by the number of output slots: two output slots with an output
        // amount of 4 give 8.
        if (outputCount > 0 && recipe.outputId != InventoryItemPrototypeId.None)
        {
            items.Add((recipe.outputId, outputCount * recipe.outputAmount));
        }

        return items;
    }
}
