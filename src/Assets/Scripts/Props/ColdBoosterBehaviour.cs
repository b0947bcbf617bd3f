/*
 * Builds and refreshes the cold booster's tooltip: active status, fluid need, and the Fridge Zone
 * capacity it adds. createTooltips adds the elements once, including a named capacity label.
 * updateTooltips later finds them by name and refreshes them from node 0's satisfied flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class ColdBoosterBehaviour : PropBehaviour, IAmMovable
{
	public ColdBoosterBehaviour () : base(PropPrototypeId.ColdBooster) { }

	public override bool IsRefundable => true;

	public PropHandle GetHandle() {
		return propHandle;
	}

	public GameObject GetGameObject() {
		return gameObject;
	}

	public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags) {
        var list = base.createTooltips(requestedTags);
        // Requests without the Normal tag get only the base tooltips, so no status or capacity
        // elements exist for updateTooltips to touch.
        if(!requestedTags.HasFlag(TooltipRequestTags.Normal)) { return list; }

		addActiveStatusTooltip(_propTooltip);
		addFluidOnlyNeedTooltip(propHandle, _propTooltip, true);

		// updateTooltips finds this label by this name.
		var capacity = new Label {name = "capacityContribution"};
		capacity.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(capacity);

		return list;
	}

    public override unsafe void updateTooltips(TooltipRequestTags requestedTags) {
        base.updateTooltips(requestedTags);
        if(!requestedTags.HasFlag(TooltipRequestTags.Normal)) { return; }

		updateFluidOnlyNeedTooltip(propHandle, _propTooltip);

		var node = propHandle.ptr->getNode(0).ptr;
		bool satisfied = node->satisfied;
		_propTooltip.Q<StatusElement>("satisfied").status = satisfied ? "Active" : "Inactive";
		// The same flag sets both the status text and its correctness, so the two always agree.
		_propTooltip.Q<StatusElement>("satisfied").SetCorrectness(satisfied);

		_propTooltip.Q<Label>("capacityContribution").text = satisfied ? "Contributing +3 Fridge Zone capacity" : "Would contribute +3 Fridge Zone capacity";
    }
}
