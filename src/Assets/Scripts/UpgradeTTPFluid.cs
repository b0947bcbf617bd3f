/*
 * Supplies the upgrade tooltip for one slot of the prop on target, like UpgradeTTP but with no
 * item info tooltip. updateTooltips refreshes that tooltip only after createTooltips has created
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class UpgradeTTPFluid : MonoBehaviour, TooltipProvider
{
    public int upgradeIndex;
    [FormerlySerializedAs("owner")]
    public GameObject target;
    UpgradeTooltip _tooltip;
    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        if ((requestedTags & TooltipRequestTags.Normal) == 0)
        {
            return new List<VisualElement>();
        }

        var prop = target.GetComponent<PropBehaviour>();
        // The created tooltip is kept so later updates can refresh the same element.
        _tooltip = UpgradeTooltip.Create(prop.propHandle, upgradeIndex);
        return new List<VisualElement>() { _tooltip };
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        if ((requestedTags & TooltipRequestTags.Normal) == 0)
        {
            return;
        }

        var prop = target.GetComponent<PropBehaviour>();
        // Before any Normal request has created a tooltip, _tooltip is null and this call does
        // nothing.
        _tooltip?.Update(prop.propHandle, upgradeIndex);
    }
}
