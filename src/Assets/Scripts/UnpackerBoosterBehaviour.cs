/*
 * Presents an unpacker booster prop by toggling its upgrade visuals and building a tooltip that
 * reports the boost-fluid input and the effort it contributes. resetVisualisation finds the child
 * UpgradeAddPart for upgrade slot 1 and caches it in fluidBoostAdder, which updateVisualisation
 * then uses, so resetVisualisation must run first. createTooltips builds the elements once, and
 * updateTooltips finds them again by name or class to refresh them. The fluid list from
 * BuildFluidListTooltip is refreshed by UpdateFluidListTooltip, which depends on the rows being in
 * Constants.unpackerBoosterNodeFluidTypes order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class UnpackerBoosterBehaviour : PropBehaviour, IAmMovable
{
	public GameObject[] upgradeObjects;

	/// <summary>
	/// Stays null until resetVisualisation finds a child adder with upgradeIndex 1. If several
	/// match, the last one found is kept.
	/// </summary>
	private UpgradeAddPart fluidBoostAdder;

	public UnpackerBoosterBehaviour()
		: base(PropPrototypeId.UnpackerBooster)
	{
	}

	protected override bool showVerbose => true;

	PropHandle IAmMovable.GetHandle()
	{
		return propHandle;
	}

	GameObject IAmMovable.GetGameObject()
	{
		return gameObject;
	}

	public unsafe override void updateVisualisation()
	{
		base.updateVisualisation();

		// The adder is offered only while slot 1 is not upgraded, and the upgrade objects appear
		// only once it is, so the two are never shown together.
		fluidBoostAdder.SetAllowVisibility(!propHandle.p->getUpgraded(1));

		foreach (GameObject upgradeObject in upgradeObjects)
		{
			upgradeObject.SetActive(propHandle.p->getUpgraded(1));
		}
	}

	public unsafe override void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);

		// includeInactive: true also finds adders on hidden children, so every slot's adder gets
		// its visibility set.
		UpgradeAddPart[] componentsInChildren = GetComponentsInChildren<UpgradeAddPart>(includeInactive: true);
		foreach (UpgradeAddPart upgradeAddPart in componentsInChildren)
		{
			upgradeAddPart.SetAllowVisibility(!propHandle.p->getUpgraded(upgradeAddPart.upgradeIndex));
			if (upgradeAddPart.upgradeIndex == 1)
			{
				fluidBoostAdder = upgradeAddPart;
			}
		}

		foreach (GameObject upgradeObject in upgradeObjects)
		{
			upgradeObject.SetActive(propHandle.p->getUpgraded(1));
		}
	}

	public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
	{
		List<VisualElement> list = base.createTooltips(requestedTags);
		if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
		{
			return list;
		}

		addActiveStatusTooltip(_propTooltip);

		Label label = new Label { text = "Input:" };
		label.AddToClassList("hudtext");
		label.AddToClassList("tooltip-section-header");
		_propTooltip.Add(label);

		// Starts in the "Not Connected" state. updateTooltips later finds this element by its
		// tooltip-omni-input-item class and overwrites it.
		ConnectionPointStatusElement connectionPointStatusElement = new ConnectionPointStatusElement();
		connectionPointStatusElement.AddToClassList("tooltip-input-item");
		connectionPointStatusElement.AddToClassList("tooltip-omni-input-item");
		connectionPointStatusElement.direction = "Input";
		connectionPointStatusElement.fluid = "Boost Fluid";
		connectionPointStatusElement.msg = "Not Connected";
		connectionPointStatusElement.SetCorrectness(state: false);
		_propTooltip.Add(connectionPointStatusElement);

		// Named "effort" so updateTooltips can look it up and fill in the contribution text.
		Label effortLabel = new Label { name = "effort" };
		effortLabel.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(effortLabel);

		// Kept in a field so updateTooltips can pass the same element to UpdateFluidListTooltip
		// for highlighting.
		_fluidListTooltip = BuildFluidListTooltip();
		list.Add(_fluidListTooltip);
		return list;
	}

	private TooltipElement _fluidListTooltip;

	public unsafe override void updateTooltips(TooltipRequestTags requestedTags)
	{
		base.updateTooltips(requestedTags);
		if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
		{
			return;
		}

		Prop* prop = propHandle.p;
		Node* node = prop->getNode(0).p;
		bool satisfied = node->satisfied;
		_propTooltip.Q<StatusElement>("satisfied")!.status = (satisfied ? "Active" : "Inactive");
		_propTooltip.Q<StatusElement>("satisfied")!.SetCorrectness(satisfied);

		ConnectionPoint* inputPoint = null;
		// Only the first Input connection point is used. Without one, the input element keeps its
		// built state, effort stays 0 and the fluid list is not refreshed.
		for (int i = 0; i < node->connectionPointCount; i++)
		{
			ConnectionPoint* connectionPoint = PiperMain.p.game.world.get(node->getConnectionPoint(i));
			if (connectionPoint->connectionType == ConnectionPointType.Input)
			{
				inputPoint = connectionPoint;
				break;
			}
		}

		int effort = 0;
		ConnectionPointStatusElement connectionPointStatusElement = _propTooltip.Q<ConnectionPointStatusElement>(null, "tooltip-omni-input-item");
		World world = PiperMain.p.game.world;
		if (inputPoint != null)
		{
			bool connected = inputPoint->connectedTo != null;
			FluidPrototypeId pipeFluid = (connected ? world.get(inputPoint->connectedTo)->currentItemType : FluidPrototypeId.None);
			// A static item type on the point overrides the pipe's fluid for the shown name and
			// the effort lookup. The status message below is still judged on the pipe fluid.
			FluidPrototypeId shownFluid = ((inputPoint->staticItemType != FluidPrototypeId.None) ? inputPoint->staticItemType : pipeFluid);
			if (shownFluid != FluidPrototypeId.None)
			{
				connectionPointStatusElement.SetFluid(shownFluid);
			}
			else
			{
				connectionPointStatusElement.fluid = "Boost Fluid";
			}

			// Checks run in order: no pipe, then a pipe with no fluid, then a fluid that is not a
			// key of unpackerBoosterNodeValues, and only then "Connected".
			if (!connected)
			{
				connectionPointStatusElement.msg = "Not Connected";
				connectionPointStatusElement.SetCorrectness(state: false);
			}
			else if (pipeFluid == FluidPrototypeId.None)
			{
				connectionPointStatusElement.msg = "Empty Pipe";
				connectionPointStatusElement.SetCorrectness(state: false);
			}
			else if (!Constants.unpackerBoosterNodeValues.ContainsKey(pipeFluid))
			{
				connectionPointStatusElement.msg = "Wrong Fluid";
				connectionPointStatusElement.SetCorrectness(state: false);
			}
			else
			{
				connectionPointStatusElement.msg = "Connected";
				connectionPointStatusElement.SetCorrectness(state: true);
			}

			// Effort is looked up by shownFluid, so a static item type sets the figure even when
			// the pipe carries something else.
			Constants.unpackerBoosterNodeValues.TryGetValue(shownFluid, out var value);
			effort = value.value;
			// Upgrade slot 0, a satisfied node 1 and a satisfied node 2 each double the base. For
			// example, a base of 5 with only the upgrade and node 1 gives 20, and with all three
			// gives 40.
			if (prop->getUpgraded(0))
			{
				effort *= 2;
			}

			if (prop->nodeCount > 1 && world.get(prop->getNode(1))->satisfied)
			{
				effort *= 2;
			}

			if (prop->nodeCount > 2 && world.get(prop->getNode(2))->satisfied)
			{
				effort *= 2;
			}

			UpdateFluidListTooltip(_fluidListTooltip, inputPoint);
		}

		// The figure is shown either way. Whether node 0 is satisfied only picks present or
		// conditional wording.
		_propTooltip.Q<Label>("effort")!.text = (satisfied ? $"Contributing {effort} effort" : $"Would contribute {effort} effort");
	}

	public static TooltipElement BuildFluidListTooltip()
	{
		TooltipElement tooltipElement = new TooltipElement();
		Label label = new Label { text = "Boost Values:" };
		label.AddToClassList("hudtext");
		label.AddToClassList("tooltip-section-header");
		tooltipElement.Add(label);
		VisualElement visualElement = new VisualElement();
		visualElement.AddToClassList("fluid-list-header");
		Label fluidHeader = new Label { text = "Fluid" };
		fluidHeader.AddToClassList("header-fluid");
		Label effortHeader = new Label { text = "Effort" };
		effortHeader.AddToClassList("header-effort");
		visualElement.Add(fluidHeader);
		visualElement.Add(effortHeader);
		tooltipElement.Add(visualElement);
		FluidPrototypeId[] unpackerBoosterNodeFluidTypes = Constants.unpackerBoosterNodeFluidTypes;
		foreach (FluidPrototypeId fluidPrototypeId in unpackerBoosterNodeFluidTypes)
		{
			// Each fluid in unpackerBoosterNodeFluidTypes must have an entry in
			// unpackerBoosterNodeValues, because the indexer is used without a check.
			int effort = Constants.unpackerBoosterNodeValues[fluidPrototypeId].value;
			ConnectionPointStatusElement connectionPointStatusElement = new ConnectionPointStatusElement();
			connectionPointStatusElement.AddToClassList("tooltip-fluid-item");
			connectionPointStatusElement.direction = "";
			connectionPointStatusElement.SetFluid(fluidPrototypeId);
			connectionPointStatusElement.msg = $"{effort}";
			connectionPointStatusElement.SetNeutral();
			tooltipElement.Add(connectionPointStatusElement);
		}
		return tooltipElement;
	}

	public unsafe static void UpdateFluidListTooltip(TooltipElement tooltip, ConnectionPoint* inputPoint)
	{
		FluidPrototypeId pipeFluid = ((inputPoint->connectedTo != null) ? PiperMain.p.game.world.get(inputPoint->connectedTo)->currentItemType : FluidPrototypeId.None);
		// Rows are collected in tree order, so row i matches fluid i of
		// unpackerBoosterNodeFluidTypes. This holds only for a tooltip built by
		// BuildFluidListTooltip.
		List<ConnectionPointStatusElement> fluidItems = tooltip.Query<ConnectionPointStatusElement>(null, "tooltip-fluid-item").ToList();
		for (int i = 0; i < Constants.unpackerBoosterNodeFluidTypes.Length; i++)
		{
			FluidPrototypeId listedFluid = Constants.unpackerBoosterNodeFluidTypes[i];
			// Only the fluid actually in the pipe is highlighted; the point's static item type
			// plays no part here.
			bool highlighted = listedFluid == pipeFluid;
			fluidItems[i].SetNeutral();
			fluidItems[i].SetHighlighted(highlighted);
		}
	}
}
