/*
 * Supplies the hover tooltip for a workshop upgrade. It builds an UpgradeTooltip from the target's
 * PropBehaviour handle and appends a "Built here:" section listing one or two prop prototypes read
 * from the workshop data. The created tooltip is kept so later updateTooltips calls refresh it in
 * place.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class UpgradeWorkshopTTP : MonoBehaviour, TooltipProvider
{
    public int upgradeIndex;
    [FormerlySerializedAs("owner")]
    public GameObject target;
    UpgradeTooltip _upgradeTooltip;
    public unsafe List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        // Only normal requests are served; other tag sets get an empty list and leave the cached
        // tooltip untouched.
        if ((requestedTags & TooltipRequestTags.Normal) == 0)
        {
            return new List<VisualElement>();
        }

        var prop = target.GetComponent<PropBehaviour>();
        _upgradeTooltip = UpgradeTooltip.Create(prop.propHandle, upgradeIndex);

        var divider = new VisualElement();
        divider.AddToClassList("tooltip-rule");
        _upgradeTooltip.Add(divider);

        var header = new Label { text = "Built here:" };
        header.AddToClassList("hudtext");
        header.AddToClassList("tooltip-section-header");
        _upgradeTooltip.Add(header);

        var pills = new VisualElement();
        pills.AddToClassList("upgrade-built-here-pills");
        _upgradeTooltip.Add(pills);

        // Reads workshop data through the raw handle pointer, hence the unsafe method. The first
        // slot is always listed, the second only when not None.
        PropPrototypeId builtHere1 = prop.propHandle.p->data.workshop.builtHere1;
        AddBuiltHerePill(pills, builtHere1);

        PropPrototypeId builtHere2 = prop.propHandle.p->data.workshop.builtHere2;
        if (builtHere2 != PropPrototypeId.None)
        {
            AddBuiltHerePill(pills, builtHere2);
        }

        return new List<VisualElement>() { _upgradeTooltip };
    }

    static void AddBuiltHerePill(VisualElement container, PropPrototypeId propId)
    {
        var pill = new Label { text = PropPrototypes.instance[propId].name };
        pill.AddToClassList("upgrade-built-here-pill");
        container.Add(pill);
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        if ((requestedTags & TooltipRequestTags.Normal) == 0)
        {
            return;
        }

        var prop = target.GetComponent<PropBehaviour>();
        // Null-conditional because an update may come before any normal createTooltips call has
        // built the tooltip.
        _upgradeTooltip?.Update(prop.propHandle, upgradeIndex);
    }
}
