/*
 * Shows a consolidator machine that accumulates made items in its itemMaker store. Update mirrors
 * the stored count into the output slot and drives the working indicator, but only on one tick in
 * twelve. IsConnected needs any satisfied node, and IsSatisfied needs room left in the store.
 * createTooltips adds four named labels that updateTooltips later finds by those same names, so
 * renaming one side breaks the other.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class ConsolidatorBehaviour : AnimatedMachineBehaviour, IAmMovable
{
	public StackOutputSlotContinuous outputSlot;
	public BaseIndicator workingIndicator;

	public ConsolidatorBehaviour () : base(PropPrototypeId.Consolidator) { }
	public override bool IsRefundable => true;

	public PropHandle GetHandle()
	{
		return propHandle;
	}

    public override unsafe void Update() {
        base.Update();
		ulong frequency = 12u;
		// Staggers refreshes by entity id: an object whose id mod 12 is 5 refreshes on ticks 5,
		// 17, 29 and so on.
		if(EntityId.ToULong(gameObject.GetEntityId()) % frequency != PiperMain.p.game.world.data.currentTick % frequency) {
			return;
		}

		var prop = PiperMain.p.game.world.tryGet(propHandle, PropPrototypeId.Consolidator);
		// Stops when the handle no longer resolves to a Consolidator prop.
		if(prop == null) { return; }

		int satisfiedNodeCount = 0;
		for(int i = 0; i < prop->nodeCount; ++i)
		{
			if(PiperMain.p.game.world.get(prop->getNode(i))->satisfied)
			{
				++satisfiedNodeCount;
			}
		}

		// The slot's maximum is fixed at 300 here rather than read from maxStored.
		int outputCount = 300;

		outputSlot.SetAmount(prop->data.itemMaker.storedCount);
		outputSlot.maxAmount = outputCount;

		// The indicator is on while at least one node is satisfied.
		if(workingIndicator != null) { workingIndicator.SetState(satisfiedNodeCount > 0, false); }
    }
	public override void resetVisualisation(bool isNewlyPlacedByPlayer) {
		base.resetVisualisation(isNewlyPlacedByPlayer);
		workingIndicator?.SetState(false, true);
	}

	protected override unsafe bool IsConnected() {
		for(int n = 0; n < propHandle.ptr->nodeCount; ++n)
		{
			var node = propHandle.ptr->getNode(n).ptr;
			if(node->satisfied)
			{
				return true;
			}
		}
		return false;
	}

    protected override unsafe bool IsSatisfied() => propHandle.ptr->data.itemMaker.storedCount < propHandle.ptr->data.itemMaker.maxStored;

	public GameObject GetGameObject()
	{
		return gameObject;
	}

	public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags) {
        var list = base.createTooltips(requestedTags);
        if(!requestedTags.HasFlag(TooltipRequestTags.Normal)) { return list; }

		var count = new Label {name = "count"};
		count.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(count);

		var stored = new Label {name = "stored"};
		stored.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(stored);

		var full = new Label {name = "full"};
		full.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(full);

		var next = new Label {name = "next"};
		next.AddToClassList("hudtext");
		_propTooltip.extraContent.Add(next);
		return list;
	}

    public override unsafe void updateTooltips(TooltipRequestTags requestedTags) {
        base.updateTooltips(requestedTags);
        if(!requestedTags.HasFlag(TooltipRequestTags.Normal)) { return; }

		var game = PiperMain.p.game;
		var world = game.world;
		var prop = propHandle.ptr;

		int connections = prop->data.itemMaker.connectionCount;
		_propTooltip.Q<Label>("count").text = $"Connected: {connections} / {prop->nodeCount}";
		_propTooltip.Q<Label>("stored").text = $"Stored: {prop->data.itemMaker.storedCount} / {prop->data.itemMaker.maxStored}";

		bool willBeMore = prop->data.itemMaker.storedCount < prop->data.itemMaker.maxStored && connections > 0;
		string timeMessage = "Time until full: Never";
		if(connections > 0) {
			int needed = prop->data.itemMaker.maxStored - prop->data.itemMaker.storedCount;
			int waitingForCurrent = (int)(prop->data.itemMaker.nextMakeTick - world.data.currentTick);
			// 1800 / connections is integer division before the 0.8 factor: with 3 connections,
			// 600 * 0.8 gives 480 ticks per item.
			int baseTicks = (int)(1800 / connections * 0.8f);
			if(prop->getUpgraded(0)) {
				baseTicks = (int)(baseTicks * Constants.consolidatorSpeedUpgradeMod);
			}
			// The current item lands at nextMakeTick, and each remaining needed item takes
			// baseTicks. With maxStored 10, stored 7, 480 base ticks and 100 ticks waiting, left
			// is 480 * 2 + 100 = 1060.
			int left = baseTicks * (needed - 1) + waitingForCurrent;
			timeMessage = prop->data.itemMaker.storedCount == prop->data.itemMaker.maxStored ? "Output Full" : "Time until full: " + Utils.formatSecondsAsTime((ulong)left / Constants.TICKS_PER_SECOND);
		}
		_propTooltip.Q<Label>("full").text = timeMessage;
		var nextLabel = _propTooltip.Q<Label>("next");
		nextLabel.style.display = willBeMore ? DisplayStyle.Flex : DisplayStyle.None;

		// With no connections or a full store, the next-item label is hidden and its text left
		// unchanged.
		if(!willBeMore){ return; }
		nextLabel.text = "Time until next: " + Utils.formatSecondsAsTime((prop->data.itemMaker.nextMakeTick - world.data.currentTick) / Constants.TICKS_PER_SECOND);
    }
}
