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
        int num = (*this.propHandle.p).data.refreshable.maxAmount * (*this.propHandle.p).data.refreshable.amountPerPull;
        string text = InventoryItemPrototypes.instance[(*this.propHandle.p).data.refreshable.givenItem].name;
        VisualElement visualElement = new Label {
            text = $"Yields {num} {text} when full",
            name = "yield"
        };
        visualElement.AddToClassList("hudtext");
        this._propTooltip.extraContent.Add(visualElement);
        return result;
    }
}
