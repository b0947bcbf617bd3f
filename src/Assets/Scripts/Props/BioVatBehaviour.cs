/*
 * Drives the bio vat's visuals and tooltips from its simulated prop data. resetVisualisation finds
 * the UpgradeAddPart children and caches the one for upgrade 0, and updateVisualisation then
 * reuses that cached part, so a reset must happen before any update. Both methods show the
 * upgradeObjects only once upgrade 0 is applied. Activity checks read node 0: the vat counts as
 * connected when that node is satisfied, and as satisfied when one of its connection points
 * consumes Sludge.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class BioVatBehaviour : AnimatedMachineBehaviour, IAmMovable
{
	public GameObject[] upgradeObjects;

	UpgradeAddPart fluidBoostAdder;

	public override bool IsRefundable => true;
	public BioVatBehaviour () : base (PropPrototypeId.BioVat) { }

	public override unsafe void updateVisualisation()
	{
		base.updateVisualisation();
		fluidBoostAdder.SetAllowVisibility(!propHandle.ptr->getUpgraded(0));
		foreach(var upgradeObject in upgradeObjects)
		{
			upgradeObject.SetActive(propHandle.ptr->getUpgraded(0));
		}
	}

	public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);
		// Passing true includes inactive children. Each add-part may show only while its own
		// upgrade is not applied, and the last part found with index 0 becomes fluidBoostAdder.
		foreach(var upgrade in GetComponentsInChildren<UpgradeAddPart>(true))
		{
			upgrade.SetAllowVisibility(!propHandle.ptr->getUpgraded(upgrade.upgradeIndex));
			if(upgrade.upgradeIndex == 0)
			{
				fluidBoostAdder = upgrade;
			}
		}
		foreach(var upgradeObject in upgradeObjects)
		{
			upgradeObject.SetActive(propHandle.ptr->getUpgraded(0));
		}
	}

	protected override unsafe bool IsConnected()
	{
		var node = propHandle.ptr->getNode(0).ptr;
		return node->satisfied;
	}

    protected override unsafe bool IsSatisfied() {
		var node = propHandle.ptr->getNode(0).ptr;
		// Returns true at the first point that consumes Sludge; a node with zero connection points
		// yields false.
		for(int i = 0; i < node->connectionPointCount; ++i)
		{
			var conn = PiperMain.p.game.world.get(node->getConnectionPoint(i));
			if(conn->consuming && conn->staticItemType == FluidPrototypeId.Sludge)
			{
				return true;
			}
		}
		return false;
    }

	public PropHandle GetHandle()
	{
		return propHandle;
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}

	public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags) {
        var list = base.createTooltips(requestedTags);
        if(!requestedTags.HasFlag(TooltipRequestTags.Normal)) { return list; }

		addActiveStatusTooltip(_propTooltip);
		addFluidOnlyNeedTooltip(propHandle, _propTooltip, true);
		return list;
	}

    public override unsafe void updateTooltips(TooltipRequestTags requestedTags) {
        base.updateTooltips(requestedTags);
        if(!requestedTags.HasFlag(TooltipRequestTags.Normal)) { return; }

		updateFluidOnlyNeedTooltip(propHandle, _propTooltip);

		var node = propHandle.ptr->getNode(0).ptr;
		_propTooltip.Q<StatusElement>("satisfied").status = node->satisfied ? "Active" : "Inactive";
		_propTooltip.Q<StatusElement>("satisfied").SetCorrectness(node->satisfied);
    }
}
