/*
 * Builds a crafting-recipe tooltip as a tree of UI Toolkit elements: a heading with the building's
 * prototype name, the output item, an ingredient list when the recipe has inputs, and a craft-time
 * row. Each ingredient row is kept in a list with its item and amount. The public refresh uses
 * that list to re-read the world inventory and restyle every row without rebuilding the tooltip.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class RecipeInfoTooltip : TooltipElement
{
    /// <summary>
    /// Reads the prototype id through the handle's pointer, so the handle must refer to a live
    /// prop. The recipe and handle are only read, and rows are appended in display order.
    /// </summary>
    public static unsafe RecipeInfoTooltip Create(SlotCrafterRecipe recipe, PropHandle propHandle)
    {
        var tooltip = new RecipeInfoTooltip();
        tooltip.AddToClassList("crafter-recipe-panel");

        // Heading row: large "Recipe" on left, small building name on right
        var headingRow = new VisualElement();
        headingRow.AddToClassList("crafter-recipe-heading-row");

        var nameLabel = new Label { name = "heading" };
        nameLabel.text = "Recipe";
        nameLabel.AddToClassList("hudtext-large");
        headingRow.Add(nameLabel);

        var buildingName = PropPrototypes.instance[propHandle.p->prototypeId].name;
        var buildingLabel = new Label();
        buildingLabel.text = buildingName.ToUpper();
        buildingLabel.AddToClassList("tooltip-subtitle");
        headingRow.Add(buildingLabel);

        tooltip.Add(headingRow);

        // Divider line under heading
        var divider = new VisualElement();
        divider.AddToClassList("tooltip-rule");
        tooltip.Add(divider);

        // "Produces:" section
        tooltip.Add(SectionHeader("Produces:"));
        tooltip.AddItemRow(recipe.outputId, recipe.outputAmount);

        // "Ingredients:" section
        if (recipe.HasInput)
        {
            tooltip.Add(SectionHeader("Ingredients:"));
            foreach (var (itemId, amount) in recipe.inputs)
            {
                tooltip.AddItemNeedRow(itemId, amount);
            }
        }

        // Craft time
        var craftSeconds = recipe.craftTime / 60f;
        // craftTime is divided by 60 and printed with no decimals. For example, 100 gives 1.67 and
        // shows "2s", and any value under 30 shows "0s".
        tooltip.AddStatRow("Craft time:", $"{craftSeconds:F0}s");

        return tooltip;
    }

    private static Label SectionHeader(string text)
    {
        var header = new Label();
        header.text = text;
        header.AddToClassList("hudtext");
        header.AddToClassList("tooltip-section-header");
        return header;
    }

    private void AddStatRow(string label, string value)
    {
        var row = new VisualElement();
        row.AddToClassList("crafter-recipe-stat");

        row.Add(new Label { name = "stat-label", text = label });
        row.Add(new Label { name = "stat-value", text = value });

        Add(row);
    }

    private void AddItemRow(InventoryItemPrototypeId itemId, int amount)
    {
        var element = new ItemNameElement();
        element.AddToClassList("crafter-recipe-stat");
        element.AddToClassList("crafter-recipe-stat-value");
        element.SetItem(itemId, amount, alwaysShowQuantity: false);
        Add(element);
    }

    /// <summary>
    /// Holds one entry per ingredient row, in the order the rows were added, so UpdateHaveStatus()
    /// can walk it and refresh every row.
    /// </summary>
    private readonly List<(InventoryItemPrototypeId itemId, int amount, ItemNeedElement element)> _itemNeeds = new();

    private void AddItemNeedRow(InventoryItemPrototypeId itemId, int amount)
    {
        var element = new ItemNeedElement();
        element.AddToClassList("crafter-recipe-stat");
        element.AddToClassList("crafter-recipe-stat-value");
        element.SetItem(itemId, amount);
        Add(element);
        _itemNeeds.Add((itemId, amount, element));
        // The status is set right away, so a new tooltip already shows current counts before the
        // first refresh.
        UpdateHaveStatus(element, itemId, amount);
    }

    /// <summary>
    /// Call this while the tooltip is shown to refresh it. It only restyles the existing rows and
    /// never adds or removes any.
    /// </summary>
    public void UpdateHaveStatus()
    {
        foreach (var (itemId, amount, element) in _itemNeeds)
        {
            UpdateHaveStatus(element, itemId, amount);
        }
    }

    private static void UpdateHaveStatus(ItemNeedElement element, InventoryItemPrototypeId itemId, int amount)
    {
        // Compares the world inventory count of the item with the amount needed. For example,
        // holding 3 of 5 shows "3/5" as unmet, and holding 5 or more marks the row as met.
        var have = PiperMain.p.game.world.data.inventory.getCount(itemId);
        element.SetStatus($"{have}/{amount}", have >= amount);
    }
}
