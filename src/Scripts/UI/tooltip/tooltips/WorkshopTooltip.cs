/*
 * Tooltip for a craftable prop: the private constructor, reached through Create, builds the
 * heading, an error line, the description, an optional cost row and a summary of the prototype's
 * fluid connections, and Update recomputes affordability and picks one state class and error
 * message from research, built status and held items.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class WorkshopTooltip : TooltipElement
{
    /// <summary>
    /// Exactly one of these is applied per Update, after all are removed.
    /// </summary>
    private static readonly string[] StateClasses = new[]
    {
        "workshop-locked",
        "workshop-affordable",
        "workshop-unaffordable",
        "workshop-already-built"
    };

    private readonly Label _errorLabel;

    /// <summary>
    /// Null when the craft cost is zero or less, which is why Update reaches it with ?.
    /// </summary>
    private ItemNeedElement _costNeed;

    private WorkshopTooltip(PropPrototypeId craftedId, List<ConnectionPointPrototype> fluidOverride)
    {
        PropPrototype propPrototype = PropPrototypes.instance[craftedId];
        
        VisualElement headingRow = new VisualElement();
        headingRow.AddToClassList("workshop-heading-row");
        Label heading = new Label
        {
            name = "heading",
            text = propPrototype.name
        };
        heading.AddToClassList("hudtext-large");
        headingRow.Add(heading);
        Add(headingRow);
        
        _errorLabel = new Label
        {
            name = "workshop-error"
        };
        _errorLabel.AddToClassList("workshop-error-box");
        _errorLabel.AddToClassList("hudtext");
        Add(_errorLabel);
        
        // Added only when the prototype has a description; an empty string still adds an empty
        // label.
        if (null != propPrototype.description)
        {
            Label description = new Label
            {
                name = "description",
                text = propPrototype.description
            };
            Add(description);
        }

        if (0 < propPrototype.craftCost)
        {
            _costNeed = new ItemNeedElement();
            _costNeed.AddToClassList("workshop-cost-need");
            _costNeed.SetItem(propPrototype.craftCostItemId, propPrototype.craftCost);
            Add(_costNeed);
        }
        
        // fluidOverride, when given, replaces the prototype's own connection points in this
        // summary.
        AddFluidSection(propPrototype, fluidOverride);
    }

    public static WorkshopTooltip Create(PropPrototypeId craftedId, List<ConnectionPointPrototype> fluidOverride = null)
    {
        return new WorkshopTooltip(craftedId, fluidOverride);
    }

    /// <summary>
    /// Checks are ordered: missing research wins over already built, which wins over unaffordable;
    /// only when all pass is the tooltip marked affordable and the error line emptied.
    /// </summary>
    public void Update(PropPrototypeId craftedId, ResearchId enablingResearch, bool alreadyBuilt = false)
    {
        World world = PiperMain.p.game.world;
        bool unlocked = world.data.researchData.getUnlocked(enablingResearch);
        PropPrototype proto = PropPrototypes.instance[craftedId];
        int heldOfCostItem = world.data.inventory.getCount(proto.craftCostItemId);
        // With a craft cost of 0, any held count, including 0, counts as affordable.
        bool canAfford = heldOfCostItem >= proto.craftCost;
        _costNeed?.SetStatus(canAfford ? $"Have {heldOfCostItem}" : $"{heldOfCostItem}/{proto.craftCost}", canAfford);

        foreach (string className in StateClasses)
        {
            RemoveFromClassList(className);
        }

        if (!unlocked)
        {
            AddToClassList("workshop-locked");
            // Shows the research enum name, not a display name.
            _errorLabel.text = $"Requires research: {enablingResearch}";
        }
        else if (alreadyBuilt)
        {
            AddToClassList("workshop-already-built");
            _errorLabel.text = "Already Built";
        }
        else if (!canAfford)
        {
            AddToClassList("workshop-unaffordable");
            // Example: cost 10 with 4 held gives Need 10 followed by the item name and (have 4).
            string costItemName = InventoryItemPrototypes.instance[proto.craftCostItemId].name;
            _errorLabel.text = $"Need {proto.craftCost} {costItemName} (have {heldOfCostItem})";
        }
        else
        {
            AddToClassList("workshop-affordable");
            _errorLabel.text = "";
        }
    }

    private void AddFluidSection(PropPrototype proto, List<ConnectionPointPrototype> fluidOverride)
    {
        // Without an override only the first node's connections are listed; a prototype with no
        // nodes gets no fluid section.
        List<ConnectionPointPrototype> fluidPoints = fluidOverride
            ?? (proto.nodes.Count > 0 ? proto.nodes[0].connections : null);
        if (null == fluidPoints || 0 == fluidPoints.Count)
            return;

        // Collect unique fluid+type combos across all node points
        Dictionary<(FluidPrototypeId, ConnectionPointType), int> fluidCounts = new();
        List<(FluidPrototypeId, ConnectionPointType)> uniqueFluids = new();

        foreach (var cp in fluidPoints)
        {
            if (FluidPrototypeId.None == cp.staticItemType)
                continue;
            // Only Input and NONE points count; points of any other type are skipped.
            if (cp.connectionType != ConnectionPointType.Input && cp.connectionType != ConnectionPointType.NONE)
                continue;

            // Points are grouped by fluid and type in first-seen order; two Input points of the
            // same fluid give one row reading 2x.
            var key = (cp.staticItemType, cp.connectionType);
            if (!fluidCounts.ContainsKey(key))
            {
                fluidCounts[key] = 0;
                uniqueFluids.Add((cp.staticItemType, cp.connectionType));
            }
            fluidCounts[key]++;
        }

        if (0 == uniqueFluids.Count)
            return;

        // Separator
        VisualElement rule = new VisualElement();
        rule.AddToClassList("tooltip-rule");
        Add(rule);

        foreach (var fluid in uniqueFluids)
        {
            FluidPrototypeId fluidId = fluid.Item1;
            ConnectionPointType connType = fluid.Item2;
            int count = fluidCounts[(fluidId, connType)];

            // NONE points are labelled Output.
            string direction = connType == ConnectionPointType.Input ? "Input" : "Output";

            VisualElement row = new VisualElement();
            row.AddToClassList("workshop-fluid-item");
            Add(row);

            Label prefix = new Label { text = $"{count}x " };
            prefix.AddToClassList("hudtext");
            row.Add(prefix);

            FluidNameElement nameEl = new FluidNameElement();
            nameEl.AddToClassList("hudtext");
            nameEl.SetFluid(fluidId);
            row.Add(nameEl);

            Label suffix = new Label { text = $" ({direction})" };
            suffix.AddToClassList("hudtext");
            row.Add(suffix);
        }
    }
}
