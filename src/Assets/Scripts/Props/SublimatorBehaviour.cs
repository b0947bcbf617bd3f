/*
 * Shows a sublimator's slate output and working state from its itemMaker data, and builds its
 * tooltips. Update runs the base update every frame, then once every twelve ticks copies the
 * stored count into the output slot and sets the indicator from node 0's state. The machine counts
 * as connected when node 0 is satisfied, and as satisfied while storage is below its maximum.
 * createTooltips adds the named "stored" and "next" labels that updateTooltips looks up, so it
 * must run for the Normal tag first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class SublimatorBehaviour : AnimatedMachineBehaviour, IAmMovable
{
    public StackOutputSlot outputSlot;

    public BaseIndicator workingIndicator;

    public SublimatorBehaviour() : base(PropPrototypeId.Sublimator)
    { }

    public override bool IsRefundable => true;

    public PropHandle GetHandle() => propHandle;

    public GameObject GetGameObject() => gameObject;

    public override unsafe void Update()
    {
        base.Update();
        int staggerBy = 12;
        // Uses the same stagger as the other machines: the entity id and the tick must be equal
        // modulo 12.
        if ((EntityId.ToULong(gameObject.GetEntityId()) % (ulong)staggerBy) != (PiperMain.p.game.world.data.currentTick % (ulong)staggerBy))
        {
            return;
        }

        // Null when the handle no longer resolves to a sublimator prop, in which case this pass is
        // skipped.
        var prop = PiperMain.p.game.world.tryGet(propHandle, PropPrototypeId.Sublimator);
        if (prop == null)
            return;

        outputSlot.SetAmount(prop->data.itemMaker.storedCount);

        if (workingIndicator != null)
            workingIndicator.SetState(IsConnected(), false);
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        // The slot's cap comes from a global constant, not from the prop's maxStored that
        // IsSatisfied and the tooltip use.
        outputSlot.maxAmount = Constants.sublimatorMaxStored;

        workingIndicator?.SetState(false, true);
    }

    protected override unsafe bool IsConnected()
    {
        return propHandle.p->getNode(0).p->satisfied;
    }

    protected override unsafe bool IsSatisfied()
    {
        return propHandle.p->data.itemMaker.storedCount < propHandle.p->data.itemMaker.maxStored;
    }

    #region Tooltip


    public override unsafe List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {

        var elements = base.createTooltips(requestedTags);

        if (requestedTags != TooltipRequestTags.Normal)
        {
            return elements;
        }

        addActiveStatusTooltip(_propTooltip);

        var storedLabel = new Label { name = "stored" };
        storedLabel.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(storedLabel);

        var nextMakeLabel = new Label { name = "next" };
        nextMakeLabel.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(nextMakeLabel);

        addFluidOnlyNeedTooltip(propHandle, _propTooltip, true);

        // Adds item info for Slate, the item this machine stores.
        elements.Add(ItemInfoTooltip.Create(InventoryItemPrototypeId.Slate));
        return elements;
    }

    public override unsafe void updateTooltips(TooltipRequestTags requestedTags)
    {
        base.updateTooltips(requestedTags);

        if (requestedTags != TooltipRequestTags.Normal)
        {
            return;
        }
        var world = PiperMain.p.game.world;
        var prop = propHandle.p;
        var nodesSatisfied = IsConnected();

        var stateElement = _propTooltip?.Q<StatusElement>("satisfied");
        if (stateElement != null)
        {
            stateElement.status = nodesSatisfied ? "Active" : "Inactive";
            stateElement.SetCorrectness(nodesSatisfied);
        }

        // Unlike the status lookup above, these lookups are not null-checked and rely on
        // createTooltips having built the labels.
        var stockLabel = _propTooltip.Q<Label>("stored");
        stockLabel.text = $"Stored Slate: {prop->data.itemMaker.storedCount} / {prop->data.itemMaker.maxStored}";

        var nextMakeLabel = _propTooltip.Q<Label>("next");
        // The countdown is hidden while the machine is disconnected or full. For example, 300
        // ticks left at 60 ticks per second shows 5 seconds.
        var showMakeLabel = nodesSatisfied && prop->data.itemMaker.storedCount < prop->data.itemMaker.maxStored;
        nextMakeLabel.style.display = showMakeLabel ? DisplayStyle.Flex : DisplayStyle.None;
        if (showMakeLabel)
            nextMakeLabel.text = $"Time until next: {Utils.formatSecondsAsTime((prop->data.itemMaker.nextMakeTick - world.data.currentTick) / Constants.TICKS_PER_SECOND)}";

        updateFluidOnlyNeedTooltip(propHandle, _propTooltip);
    }

    #endregion Tooltip
}
