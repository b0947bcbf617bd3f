/*
 * Supplies tooltips for one upgrade slot of the prop found on target. On a request carrying the
 * Normal tag it builds an upgrade tooltip. If the slot accepts an item type, it also adds an item
 * info tooltip. updateTooltips refreshes only the upgrade tooltip and does nothing until
 * createTooltips has stored one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class UpgradeTTP : MonoBehaviour, TooltipProvider
{
    public int upgradeIndex;
    [FormerlySerializedAs("owner")]
    public GameObject target;
    UpgradeTooltip _tooltip;
    public unsafe List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        // Any request without the Normal tag gets an empty list and leaves any earlier tooltip in
        // place.
        if ((requestedTags & TooltipRequestTags.Normal) == 0)
        {
            return new List<VisualElement>();
        }

        var prop = target.GetComponent<PropBehaviour>();
        _tooltip = UpgradeTooltip.Create(prop.propHandle, upgradeIndex);
        // The slot's item type comes from the prop's prototype, so upgradeIndex must be a valid
        // index into that prototype's upgradeSlots.
        var itemType = PropPrototypes.instance[prop.propHandle.p->prototypeId].upgradeSlots[upgradeIndex].itemType;
        if (itemType == InventoryItemPrototypeId.None)
        {
            return new List<VisualElement>() { _tooltip };
        }
        var itemTooltip = ItemInfoTooltip.Create(itemType);
        return new List<VisualElement>() { _tooltip, itemTooltip };
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        if ((requestedTags & TooltipRequestTags.Normal) == 0)
        {
            return;
        }

        var prop = target.GetComponent<PropBehaviour>();
        // The item info tooltip is never refreshed after creation.
        _tooltip?.Update(prop.propHandle, upgradeIndex);
    }
}
