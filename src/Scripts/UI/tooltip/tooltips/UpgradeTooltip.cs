/*
 * Tooltip for one upgrade slot of a prop: Create builds the fixed parts once from the slot
 * prototype (heading, subtitle, description, required item, UPGRADED label, research notice), and
 * UpdateState, also reached through Update, refreshes the state class, the research notice's
 * visibility and the item status from the prop, research data and inventory.
 */
using UnityEngine.UIElements;

public class UpgradeTooltip : TooltipElement
{
    /// <summary>
    /// Mutually exclusive state classes; UpdateState removes both before adding the current one.
    /// </summary>
    private static readonly string[] StateClasses = new[]
    {
        "upgrade-locked",
        "upgrade-unlocked"
    };

    /// <summary>
    /// Null unless the slot requires an item.
    /// </summary>
    private ItemNeedElement _itemNeedStatus;

    // Non-null only when the slot is gated by a ResearchId. Hidden
    // once the player has the research (or once the upgrade is already applied).
    private Label _researchPill;

    /// <summary>
    /// Unsafe because the prop is read through the handle's pointer; upgradeIndex must be a valid
    /// index into the prototype's upgradeSlots.
    /// </summary>
    public static unsafe UpgradeTooltip Create(PropHandle propHandle, int upgradeIndex)
    {
        UpgradeTooltip result = new UpgradeTooltip();
        result.AddToClassList("upgrade-info");
        PropPrototype proto = PropPrototypes.instance[propHandle.p->prototypeId];
        UpgradeSlotPrototype slot = proto.upgradeSlots[upgradeIndex];

        VisualElement headingRow = new VisualElement();
        headingRow.AddToClassList("upgrade-heading-row");

        // An empty or null slot name falls back to the heading Upgrade.
        Label heading = new Label { name = "heading", text = (string.IsNullOrEmpty(slot.upgradeName) ? "Upgrade" : slot.upgradeName) };
        heading.AddToClassList("hudtext-large");
        heading.AddToClassList("upgrade-main-name");
        headingRow.Add(heading);

        Label subtitle = new Label();
        subtitle.text = $"UPGRADE FOR {proto.name.ToUpper()}";
        subtitle.AddToClassList("tooltip-subtitle");
        headingRow.Add(subtitle);

        result.Add(headingRow);

        if (!string.IsNullOrEmpty(slot.desc))
        {
            Label description = new Label { name = "description", text = slot.desc };
            result.Add(description);
        }

        VisualElement rule = new VisualElement();
        rule.AddToClassList("tooltip-rule");
        result.Add(rule);

        VisualElement needsSection = new VisualElement();
        needsSection.AddToClassList("upgrade-needs-section");

        if (slot.itemType != InventoryItemPrototypeId.None)
        {
            Label requiredHeader = new Label();
            requiredHeader.text = "Required";
            requiredHeader.AddToClassList("hudtext");
            requiredHeader.AddToClassList("tooltip-section-header");
            needsSection.Add(requiredHeader);
            result._itemNeedStatus = new ItemNeedElement { name = "upgradeNeed" };
            result._itemNeedStatus.SetItem(slot.itemType, slot.itemQuantity);
            // Placeholder status until the UpdateState call at the end replaces it.
            result._itemNeedStatus.SetStatus("Missing", false);
            needsSection.Add(result._itemNeedStatus);
        }

        result.Add(needsSection);

        // Added whatever the state; this code never toggles its display.
        Label upgradedLabel = new Label();
        upgradedLabel.text = "UPGRADED";
        upgradedLabel.AddToClassList("upgrade-unlocked-display");
        result.Add(upgradedLabel);

        if (slot.researchId != ResearchId.None)
        {
            // Uses the display name when Constants has a non-null entry with a non-null name,
            // otherwise the enum name.
            string researchName = (Constants.researchDescriptions.TryGetValue(slot.researchId, out var researchInfo) && researchInfo != null ? researchInfo.name : null) ?? slot.researchId.ToString();
            result._researchPill = new Label { name = "upgradeResearchPill", text = "Requires research: " + researchName };
            result._researchPill.AddToClassList("upgrade-research-locked-pill");
            result.Add(result._researchPill);
        }

        // Runs once here so a new tooltip shows live state straight away.
        result.UpdateState(propHandle, upgradeIndex);
        return result;
    }

    public void Update(PropHandle propHandle, int upgradeIndex)
    {
        UpdateState(propHandle, upgradeIndex);
    }

    private unsafe void UpdateState(PropHandle propHandle, int upgradeIndex)
    {
        bool upgraded = propHandle.p->getUpgraded(upgradeIndex);
        UpgradeSlotPrototype upgradeSlotPrototype = PropPrototypes.instance[propHandle.p->prototypeId].upgradeSlots[upgradeIndex];

        foreach (string className in StateClasses)
        {
            RemoveFromClassList(className);
        }

        AddToClassList(upgraded ? "upgrade-unlocked" : "upgrade-locked");

        // The notice shows only while the slot is neither upgraded nor researched; once either
        // holds it is hidden.
        if (_researchPill != null && upgradeSlotPrototype.researchId != ResearchId.None)
        {
            bool unlocked = PiperMain.p.game.world.data.researchData.getUnlocked(upgradeSlotPrototype.researchId);
            _researchPill.style.display = ((!upgraded && !unlocked) ? DisplayStyle.Flex : DisplayStyle.None);
        }

        if (_itemNeedStatus != null && upgradeSlotPrototype.itemType != InventoryItemPrototypeId.None)
        {
            int count = PiperMain.p.game.world.data.inventory.getCount(upgradeSlotPrototype.itemType);
            bool hasEnough = count >= upgradeSlotPrototype.itemQuantity;
            bool isOk = upgraded || hasEnough;
            // With itemQuantity 3: holding 1 shows 1/3 and not ok, holding 5 shows Have 5 and ok,
            // and an upgraded slot shows Present and ok whatever the count.
            string status = (upgraded ? "Present" : (hasEnough ? $"Have {count}" : $"{count}/{upgradeSlotPrototype.itemQuantity}"));
            _itemNeedStatus.SetStatus(status, isOk);
        }
    }
}
