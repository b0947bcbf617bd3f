/*
 * Builds the tooltip for a research building: a heading with the research name, a left column with
 * the description and unlock requirements, and a right column listing what the research unlocks.
 * The requirements are the item for the building's first upgrade slot and each input on its first
 * node that has a fixed fluid type. Create builds the elements once and then calls UpdateState.
 * The public Update also calls UpdateState, which restyles the root, the substrate row and each
 * fluid row from the current world state.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class ResearchTooltip : TooltipElement
{
    private ItemNeedElement _substrateStatus;

    /// <summary>
    /// Dereferences the handle's pointer for the prototype, upgrade state and node, so the handle
    /// must refer to a live prop. If there is no description entry, info is null and the name falls
    /// back to the id's text.
    /// </summary>
    public static unsafe ResearchTooltip Create(ResearchId techId, PropHandle propHandle)
    {
        var tooltip = new ResearchTooltip();
        tooltip.AddToClassList("research-node-info");

        var prototype = PropPrototypes.instance[propHandle.p->prototypeId];

        Constants.researchDescriptions.TryGetValue(techId, out var info);

        // Heading
        var headingRow = new VisualElement();
        headingRow.AddToClassList("research-heading-row");

        var nameLabel = new Label { name = "heading", text = info?.name ?? techId.ToString() };
        nameLabel.AddToClassList("hudtext-large");
        nameLabel.AddToClassList("research-sub-name");
        headingRow.Add(nameLabel);

        var statusLabel = new Label { text = "RESEARCH" };
        statusLabel.AddToClassList("tooltip-subtitle");
        headingRow.Add(statusLabel);

        tooltip.Add(headingRow);

        var body = new VisualElement();
        body.AddToClassList("research-body");

        // Left column: description + requirements
        var leftColumn = new VisualElement();
        leftColumn.AddToClassList("research-left");

        if (!string.IsNullOrEmpty(info?.description))
        {
            var desc = new Label { name = "description", text = info.description };
            leftColumn.Add(desc);
        }

        // Requirements
        var rule = new VisualElement();
        rule.AddToClassList("tooltip-rule");
        leftColumn.Add(rule);

        var needsSection = new VisualElement();
        needsSection.AddToClassList("research-needs-section");

        var needsHeader = new Label { text = "Needed to Unlock" };
        needsHeader.AddToClassList("hudtext");
        needsHeader.AddToClassList("tooltip-section-header");
        needsSection.Add(needsHeader);

        // Substrate requirement (from the first upgrade slot), checked off once installed
        var substrateType = prototype.upgradeSlots[0].itemType;
        // Indexes the first upgrade slot directly, so the prototype needs at least one. If that
        // slot has no item type, no substrate row is made and _substrateStatus stays null.
        if (substrateType != InventoryItemPrototypeId.None)
        {
            tooltip._substrateStatus = new ItemNeedElement {name = "substrateNeed"};
            tooltip._substrateStatus.SetItem(substrateType, 1);
            tooltip._substrateStatus.SetStatus("Missing", false);
            needsSection.Add(tooltip._substrateStatus);
        }

        // Wired fluid inputs, each checked off live on whether the correct fluid is connected
        var techNode = propHandle.p->getNode(0);
        // Only input points with a fixed fluid type get a row, and rows are stored in the order of
        // the node's connection points. UpdateState repeats the same order and filter to match
        // rows by index.
        for (int i = 0; i < techNode.p->connectionPointCount; i++)
        {
            var cp = PiperMain.p.game.world.get(techNode.p->getConnectionPoint(i));
            if (cp->connectionType == ConnectionPointType.Input && cp->staticItemType != FluidPrototypeId.None)
            {
                var fluidStatus = new ConnectionPointStatusElement();
                fluidStatus.AddToClassList("tooltip-input-item");
                fluidStatus.direction = cp->connectionType.ToString();
                fluidStatus.SetFluid(cp->staticItemType);
                fluidStatus.msg = "Not Connected";
                fluidStatus.SetCorrectness(false);
                needsSection.Add(fluidStatus);
                tooltip._fluidInputs.Add(fluidStatus);
            }
        }

        leftColumn.Add(needsSection);

        // Unlocked state (single label, shown only when researched)
        var lockLabel = new Label { text = "UNLOCKED" };
        lockLabel.AddToClassList("research-unlocked-display");
        leftColumn.Add(lockLabel);

        body.Add(leftColumn);

        // Right column: unlocks (styled as content header, not button)
        var rightColumn = new VisualElement();
        rightColumn.AddToClassList("research-right");

        var unlockHeader = new Label { text = "This technology unlocks" };
        unlockHeader.AddToClassList("research-unlock-header");
        rightColumn.Add(unlockHeader);

        // Set by any prop or access-level entry. If both lists are empty, or info is null, a dash
        // placeholder fills the column.
        bool hasUnlocks = false;
        if (info != null)
        {
            foreach (var prop in info.unlockedProps)
            {
                var label = new Label { text = PropPrototypes.instance[prop]?.name ?? prop.ToString() };
                label.AddToClassList("research-unlock-pill");
                rightColumn.Add(label);
                hasUnlocks = true;
            }

            foreach (var access in info.accessLevels)
            {
                var label = new Label { text = access };
                label.AddToClassList("research-unlock-pill");
                label.AddToClassList("research-unlock-pill--access");
                rightColumn.Add(label);
                hasUnlocks = true;
            }
        }

        if (!hasUnlocks)
        {
            var label = new Label { text = "—" };
            label.AddToClassList("research-unlock-empty");
            rightColumn.Add(label);
        }

        body.Add(rightColumn);
        tooltip.Add(body);

        // Fills in live state before returning, so the initial "Missing" and "Not Connected" texts
        // are replaced at once.
        tooltip.UpdateState(techId, propHandle);
        return tooltip;
    }

    public void Update(ResearchId techId, PropHandle propHandle)
    {
        UpdateState(techId, propHandle);
    }

    private static readonly string[] StateClasses = new[] { "research-node-locked", "research-node-unlocked" };
    /// <summary>
    /// Filled in Create with one entry per qualifying fluid input, and read by position in
    /// UpdateState.
    /// </summary>
    private readonly List<ConnectionPointStatusElement> _fluidInputs = new List<ConnectionPointStatusElement>();

    private unsafe void UpdateState(ResearchId techId, PropHandle propHandle)
    {
        bool unlocked = PiperMain.p.game.world.data.researchData.getUnlocked(techId);
        bool substrateUpgraded = propHandle.p->getUpgraded(0);

        // Both state classes are removed before one is added, so after each update the root
        // carries exactly one of them.
        foreach (var cls in StateClasses) RemoveFromClassList(cls);
        AddToClassList(unlocked ? "research-node-unlocked" : "research-node-locked");

        // Slot 0 is the same slot whose item type decided whether the substrate row was made. The
        // null check skips this step when there is no such row.
        _substrateStatus?.SetStatus(substrateUpgraded ? "Present" : "Missing", substrateUpgraded);

        var techNode = propHandle.p->getNode(0);
        // Advances only on qualifying inputs, keeping it in step with the rows added in Create.
        // For example, with points [output, input A, input with no type, input B], A maps to row 0
        // and B to row 1.
        int fluidIndex = 0;
        for (int i = 0; i < techNode.p->connectionPointCount; i++)
        {
            var cp = PiperMain.p.game.world.get(techNode.p->getConnectionPoint(i));
            if (cp->connectionType == ConnectionPointType.Input && cp->staticItemType != FluidPrototypeId.None)
            {
                bool connected = cp->connectedTo != ConnectionPointHandle.Null;
                // The connection counts as correct only when the point at the other end currently
                // carries the fluid type this input requires. Short-circuiting means an
                // unconnected point is never looked up.
                bool fluidCorrect = connected && PiperMain.p.game.world.get(cp->connectedTo)->currentItemType == cp->staticItemType;
                // No link gives "Not Connected", a link carrying another fluid gives "Wrong
                // Fluid", and a matching link gives "Connected". Only the last of these is marked
                // correct.
                _fluidInputs[fluidIndex].msg = connected ? (fluidCorrect ? "Connected" : "Wrong Fluid") : "Not Connected";
                _fluidInputs[fluidIndex].SetCorrectness(connected && fluidCorrect);
                fluidIndex++;
            }
        }
    }
}
