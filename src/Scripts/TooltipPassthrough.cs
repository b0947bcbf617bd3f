/*
 * Forwards tooltip creation and updates to the TooltipProvider found on another GameObject, so
 * this object shows that object's tooltips; Awake must resolve the provider before either tooltip
 * call is used.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;


public class TooltipPassthrough : MonoBehaviour, TooltipProvider
{
    public GameObject target;

    TooltipProvider targetReal;

    public void Awake()
    {
        SUtil.ReleaseAssert(target != null, string.Empty);
        targetReal = target.GetComponent<TooltipProvider>();
        Debug.Assert(targetReal != null, "TooltipPassthrough targets gameObject without a TooltipProvider", target);
        SUtil.ReleaseAssert(targetReal != null, string.Empty);
        // Pointing at itself would make each forwarded call recurse into this component forever.
        SUtil.ReleaseAssert(targetReal != (this as TooltipProvider), string.Empty);
        // Removes this component when no provider was found.
        if (target == null || targetReal == null)
        {
            Destroy(this);
        }
    }

    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        return targetReal.createTooltips(requestedTags);
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        targetReal.updateTooltips(requestedTags);
    }
}
