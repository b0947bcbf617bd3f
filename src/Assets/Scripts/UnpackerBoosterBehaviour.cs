using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class UnpackerBoosterBehaviour : PropBehaviour, IAmMovable
{
	public GameObject[] upgradeObjects;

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

		fluidBoostAdder.SetAllowVisibility(!propHandle.p->getUpgraded(1));

		foreach (GameObject upgradeObject in upgradeObjects)
		{
			upgradeObject.SetActive(propHandle.p->getUpgraded(1));
		}
	}

	public unsafe override void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);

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

		ConnectionPointStatusElement connectionPointStatusElement = new ConnectionPointStatusElement();
		connectionPointStatusElement.AddToClassList("tooltip-input-item");
		connectionPointStatusElement.AddToClassList("tooltip-omni-input-item");
		connectionPointStatusElement.direction = "Input";
		connectionPointStatusElement.fluid = "Boost Fluid";
		connectionPointStatusElement.msg = "Not Connected";
		connectionPointStatusElement.SetCorrectness(state: false);
		_propTooltip.Add(connectionPointStatusElement);

		Label label2 = new Label { name = "effort" };
		label2.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(label2);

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

		Prop* ptr = propHandle.p;
		Node* node = ptr->getNode(0).p;
		bool satisfied = node->satisfied;
		_propTooltip.Q<StatusElement>("satisfied")!.status = (satisfied ? "Active" : "Inactive");
		_propTooltip.Q<StatusElement>("satisfied")!.SetCorrectness(satisfied);

		ConnectionPoint* ptr2 = null;
		for (int i = 0; i < node->connectionPointCount; i++)
		{
			ConnectionPoint* ptr3 = PiperMain.p.game.world.get(node->getConnectionPoint(i));
			if (ptr3->connectionType == ConnectionPointType.Input)
			{
				ptr2 = ptr3;
				break;
			}
		}

		int num = 0;
		ConnectionPointStatusElement connectionPointStatusElement = _propTooltip.Q<ConnectionPointStatusElement>(null, "tooltip-omni-input-item");
		World world = PiperMain.p.game.world;
		if (ptr2 != null)
		{
			bool flag = ptr2->connectedTo != null;
			FluidPrototypeId fluidPrototypeId = (flag ? world.get(ptr2->connectedTo)->currentItemType : FluidPrototypeId.None);
			FluidPrototypeId fluidPrototypeId2 = ((ptr2->staticItemType != FluidPrototypeId.None) ? ptr2->staticItemType : fluidPrototypeId);
			if (fluidPrototypeId2 != FluidPrototypeId.None)
			{
				connectionPointStatusElement.SetFluid(fluidPrototypeId2);
			}
			else
			{
				connectionPointStatusElement.fluid = "Boost Fluid";
			}

			if (!flag)
			{
				connectionPointStatusElement.msg = "Not Connected";
				connectionPointStatusElement.SetCorrectness(state: false);
			}
			else if (fluidPrototypeId == FluidPrototypeId.None)
			{
				connectionPointStatusElement.msg = "Empty Pipe";
				connectionPointStatusElement.SetCorrectness(state: false);
			}
			else if (!Constants.unpackerBoosterNodeValues.ContainsKey(fluidPrototypeId))
			{
				connectionPointStatusElement.msg = "Wrong Fluid";
				connectionPointStatusElement.SetCorrectness(state: false);
			}
			else
			{
				connectionPointStatusElement.msg = "Connected";
				connectionPointStatusElement.SetCorrectness(state: true);
			}

			Constants.unpackerBoosterNodeValues.TryGetValue(fluidPrototypeId2, out var value);
			num = value.value;
			if (ptr->getUpgraded(0))
			{
				num *= 2;
			}

			if (ptr->nodeCount > 1 && world.get(ptr->getNode(1))->satisfied)
			{
				num *= 2;
			}

			if (ptr->nodeCount > 2 && world.get(ptr->getNode(2))->satisfied)
			{
				num *= 2;
			}

			UpdateFluidListTooltip(_fluidListTooltip, ptr2);
		}

		_propTooltip.Q<Label>("effort")!.text = (satisfied ? $"Contributing {num} effort" : $"Would contribute {num} effort");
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
		Label label2 = new Label { text = "Fluid" };
		label2.AddToClassList("header-fluid");
		Label label3 = new Label { text = "Effort" };
		label3.AddToClassList("header-effort");
		visualElement.Add(label2);
		visualElement.Add(label3);
		tooltipElement.Add(visualElement);
		FluidPrototypeId[] unpackerBoosterNodeFluidTypes = Constants.unpackerBoosterNodeFluidTypes;
		foreach (FluidPrototypeId fluidPrototypeId in unpackerBoosterNodeFluidTypes)
		{
			int num = Constants.unpackerBoosterNodeValues[fluidPrototypeId].value;
			ConnectionPointStatusElement connectionPointStatusElement = new ConnectionPointStatusElement();
			connectionPointStatusElement.AddToClassList("tooltip-fluid-item");
			connectionPointStatusElement.direction = "";
			connectionPointStatusElement.SetFluid(fluidPrototypeId);
			connectionPointStatusElement.msg = $"{num}";
			connectionPointStatusElement.SetNeutral();
			tooltipElement.Add(connectionPointStatusElement);
		}
		return tooltipElement;
	}

	public unsafe static void UpdateFluidListTooltip(TooltipElement tooltip, ConnectionPoint* inputPoint)
	{
		FluidPrototypeId fluidPrototypeId = ((inputPoint->connectedTo != null) ? PiperMain.p.game.world.get(inputPoint->connectedTo)->currentItemType : FluidPrototypeId.None);
		List<ConnectionPointStatusElement> list = tooltip.Query<ConnectionPointStatusElement>(null, "tooltip-fluid-item").ToList();
		for (int num = 0; num < Constants.unpackerBoosterNodeFluidTypes.Length; num++)
		{
			FluidPrototypeId fluidPrototypeId2 = Constants.unpackerBoosterNodeFluidTypes[num];
			bool highlighted = fluidPrototypeId2 == fluidPrototypeId;
			list[num].SetNeutral();
			list[num].SetHighlighted(highlighted);
		}
	}
}
