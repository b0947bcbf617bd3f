/*
 * Presents an unpacker outlet prop whose stored clusters the player collects. createTooltips
 * builds a fluid-need section, a hidden disconnected warning, a stored count, and one
 * UpgradeStatusElement per upgrade slot of the UnpackerOutlet prototype. updateTooltips refreshes
 * all of these from the prop's data. Interacting queues a CollectUnpackerOutletData action naming
 * this prop and is allowed only while something is stored.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class UnpackerOutletBehaviour : PropBehaviour, IInteractable, IAmMovable
{
	/// <summary>
	/// Kept in the same order as the prototype's upgradeSlots. createTooltips clears and refills it
	/// so updateTooltips can index it by slot position.
	/// </summary>
	private List<UpgradeStatusElement> _upgradeElements = new List<UpgradeStatusElement>();

	public UnpackerOutletBehaviour()
		: base(PropPrototypeId.UnpackerOutlet)
	{
	}

	protected override bool showVerbose => true;

	PropHandle IAmMovable.GetHandle() => propHandle;

	GameObject IAmMovable.GetGameObject() => gameObject;

	public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
	{
		List<VisualElement> list = base.createTooltips(requestedTags);
		if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
		{
			return list;
		}

		addFluidOnlyNeedTooltip(propHandle, _propTooltip, true);

		Label content = new Label { name = "node-disconnected",
			text = "Not accepting new items because it is disconnected" };
		content.AddToClassList("hudtext");
		content.AddToClassList("tooltip-warning-pill");
		// Hidden at first. updateTooltips shows it when node 0 exists but is not satisfied.
		content.style.display = DisplayStyle.None;
		_propTooltip.Add(content);

		Label storedLabel = new Label
		{
			name = "stored"
		};
		storedLabel.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(storedLabel);

		VisualElement visualElement = new VisualElement();
		visualElement.AddToClassList("tooltip-rule");
		_propTooltip.extraContent.Add(visualElement);

		Label upgradesHeader = new Label { text = "Upgrades:" };
		upgradesHeader.AddToClassList("hudtext");
		upgradesHeader.AddToClassList("tooltip-section-header");
		_propTooltip.extraContent.Add(upgradesHeader);

		_upgradeElements.Clear();
		List<UpgradeSlotPrototype> upgradeSlots = PropPrototypes.instance[PropPrototypeId.UnpackerOutlet].upgradeSlots;
		foreach (UpgradeSlotPrototype upgradeSlotPrototype in upgradeSlots)
		{
			UpgradeStatusElement upgradeStatusElement = new UpgradeStatusElement();
			upgradeStatusElement.upgradeName = upgradeSlotPrototype.upgradeName;
			upgradeStatusElement.upgradeDesc = upgradeSlotPrototype.desc;
			upgradeStatusElement.SetItem(upgradeSlotPrototype.itemType);
			upgradeStatusElement.SetActive(false);
			_upgradeElements.Add(upgradeStatusElement);
			_propTooltip.extraContent.Add(upgradeStatusElement);
		}

		return list;
	}

	public unsafe override void updateTooltips(TooltipRequestTags requestedTags)
	{
		base.updateTooltips(requestedTags);
		if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
		{
			return;
		}

		updateFluidOnlyNeedTooltip(propHandle, _propTooltip);

		Prop* prop = propHandle.p;

		// A prop with no nodes counts as correct, so the warning stays hidden for it.
		bool correct = prop->nodeCount == 0 || prop->getNode(0).p->satisfied;
		_propTooltip.Q<Label>("node-disconnected")!.style.display = (correct ? DisplayStyle.None : DisplayStyle.Flex);

		UnpackerOutletExtraData unpackerOutlet = prop->data.unpackerOutlet;
		_propTooltip.Q<Label>("stored")!.text = $"Stored: {unpackerOutlet.currentStored} / {unpackerOutlet.maxStored}";

		List<UpgradeSlotPrototype> upgradeSlots = PropPrototypes.instance[PropPrototypeId.UnpackerOutlet].upgradeSlots;
		int upgradeIndex = 0;
		foreach (UpgradeSlotPrototype upgradeSlotPrototype in upgradeSlots)
		{
			// Each element's flag is read by the slot's group, while the list is indexed by
			// position. The slot list must therefore have as many entries as createTooltips built.
			_upgradeElements[upgradeIndex].SetActive(prop->getUpgraded(upgradeSlotPrototype.group));
			upgradeIndex++;
		}
	}

	public unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
	{
		int currentStored = propHandle.p->data.unpackerOutlet.currentStored;
		// The plural is dropped only for exactly one: 1 gives "Collect 1 Cluster", 0 gives
		// "Collect 0 Clusters".
		text = $"Collect {currentStored} Cluster{((currentStored != 1) ? "s" : "")}";
		actionEnabled = currentStored > 0;
		errorMessage = ((currentStored > 0) ? "" : "Nothing stored");
	}

	public void Interact(InteractionMode interactionMode)
	{
		PiperMain.p.game.inputActionManager.add(new CollectUnpackerOutletData
		{
			prop = new PropNetworkIdentifier(this)
		});
	}

	public unsafe bool IsInteractable(InteractionMode interactionMode)
	{
		// Uses the same rule as actionEnabled in GetPrimaryVerb: the outlet is interactable only
		// when currentStored is above zero.
		return propHandle.p->data.unpackerOutlet.currentStored > 0;
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}
}
