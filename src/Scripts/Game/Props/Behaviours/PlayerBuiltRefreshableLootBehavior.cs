/*
 * Refundable refreshable loot container that adds a line to its normal tooltip giving the total it
 * yields when full.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class PlayerBuiltRefreshableLootBehavior : RefreshableLootBehavior {
    public PlayerBuiltRefreshableLootBehavior(PropPrototypeId id) : base(id) {
    }

    public override bool IsRefundable { get; } = true;

    public override unsafe List<VisualElement> createTooltips(TooltipRequestTags requestedTags) {
        List<VisualElement> result = base.createTooltips(requestedTags);
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) {
            return result;
        }
        // Full yield is the stored maximum times the amount per pull; with maxAmount 5 and
        // amountPerPull 3 the label reads "Yields 15 <item name> when full".
        int fullYield = (*this.propHandle.p).data.refreshable.maxAmount * (*this.propHandle.p).data.refreshable.amountPerPull;
        string itemName = InventoryItemPrototypes.instance[(*this.propHandle.p).data.refreshable.givenItem].name;
        VisualElement yieldLabel = new Label {
            text = $"Yields {fullYield} {itemName} when full",
            name = "yield"
        };
        yieldLabel.AddToClassList("hudtext");
        this._propTooltip.extraContent.Add(yieldLabel);
        return result;
    }
}
