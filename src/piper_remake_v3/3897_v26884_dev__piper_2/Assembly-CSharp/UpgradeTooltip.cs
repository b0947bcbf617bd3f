using UnityEngine.UIElements;

public class UpgradeTooltip : TooltipElement
{
    private static readonly string[] StateClasses = new[]
    {
        "upgrade-locked",
        "upgrade-unlocked"
    };

    private ItemNeedElement _itemNeedStatus;

    // Non-null only when the slot is gated by a ResearchId. Hidden
    // once the player has the research (or once the upgrade is already applied).
    private Label _researchPill;

    public static unsafe UpgradeTooltip Create(PropHandle propHandle, int upgradeIndex)
    {
        UpgradeTooltip result = default(UpgradeTooltip);
        result = new UpgradeTooltip();
        result.AddToClassList("upgrade-info");
        PropPrototype proto = PropPrototypes.instance[propHandle.p->prototypeId];
        UpgradeSlotPrototype slot = proto.upgradeSlots[upgradeIndex];

        VisualElement visualElement = new VisualElement();
        visualElement.AddToClassList("upgrade-heading-row");

        Label label = new Label { name = "heading", text = (string.IsNullOrEmpty(slot.upgradeName) ? "Upgrade" : slot.upgradeName) };
        label.AddToClassList("hudtext-large");
        label.AddToClassList("upgrade-main-name");
        visualElement.Add(label);

        Label label2 = new Label();
        label2.text = $"UPGRADE FOR {proto.name.ToUpper()}";
        label2.AddToClassList("tooltip-subtitle");
        visualElement.Add(label2);

        result.Add(visualElement);

        if (!string.IsNullOrEmpty(slot.desc))
        {
            Label label3 = new Label { name = "description", text = slot.desc };
            result.Add(label3);
        }

        VisualElement visualElement2 = new VisualElement();
        visualElement2.AddToClassList("tooltip-rule");
        result.Add(visualElement2);

        VisualElement visualElement3 = new VisualElement();
        visualElement3.AddToClassList("upgrade-needs-section");

        if (slot.itemType != InventoryItemPrototypeId.None)
        {
            Label label4 = new Label();
            label4.text = "Required";
            label4.AddToClassList("hudtext");
            label4.AddToClassList("tooltip-section-header");
            visualElement3.Add(label4);
            result._itemNeedStatus = new ItemNeedElement { name = "upgradeNeed" };
            result._itemNeedStatus.SetItem(slot.itemType, slot.itemQuantity);
            result._itemNeedStatus.SetStatus("Missing", false);
            visualElement3.Add(result._itemNeedStatus);
        }

        result.Add(visualElement3);

        Label label5 = new Label();
        label5.text = "UPGRADED";
        label5.AddToClassList("upgrade-unlocked-display");
        result.Add(label5);

        if (slot.researchId != ResearchId.None)
        {
            string researchName = (Constants.researchDescriptions.TryGetValue(slot.researchId, out var researchInfo) && researchInfo != null ? researchInfo.name : null) ?? slot.researchId.ToString();
            result._researchPill = new Label { name = "upgradeResearchPill", text = "Requires research: " + researchName };
            result._researchPill.AddToClassList("upgrade-research-locked-pill");
            result.Add(result._researchPill);
        }

        result.UpdateState(propHandle, upgradeIndex);
        return result;
    }

    public void Update(PropHandle propHandle, int upgradeIndex)
    {
        UpdateState(propHandle, upgradeIndex);
    }

    private unsafe void UpdateState(PropHandle propHandle, int upgradeIndex)
    {
        bool num = propHandle.p->getUpgraded(upgradeIndex);
        UpgradeSlotPrototype upgradeSlotPrototype = PropPrototypes.instance[propHandle.p->prototypeId].upgradeSlots[upgradeIndex];

        string[] stateClasses = StateClasses;
        foreach (string className in stateClasses)
        {
            RemoveFromClassList(className);
        }

        AddToClassList(num ? "upgrade-unlocked" : "upgrade-locked");

        if (_researchPill != null && upgradeSlotPrototype.researchId != 0)
        {
            bool unlocked = PiperMain.p.game.world.data.researchData.getUnlocked(upgradeSlotPrototype.researchId);
            _researchPill.style.display = ((!num && !unlocked) ? DisplayStyle.Flex : DisplayStyle.None);
        }

        if (_itemNeedStatus != null && upgradeSlotPrototype.itemType != InventoryItemPrototypeId.None)
        {
            int count = PiperMain.p.game.world.data.inventory.getCount(upgradeSlotPrototype.itemType);
            bool hasEnough = count >= upgradeSlotPrototype.itemQuantity;
            bool isOk = num || hasEnough;
            string text = (num ? "Present" : (hasEnough ? $"Have {count}" : $"{count}/{upgradeSlotPrototype.itemQuantity}"));
            _itemNeedStatus.SetStatus(text, isOk);
        }
    }
}
