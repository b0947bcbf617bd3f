/*
 * Drives a research node prop's visuals and tooltip from its simulation data, which it reads
 * through the unsafe propHandle pointer. resetVisualisation hides connection magnets that carry no
 * fluid and resets the indicator. Update then refreshes the animator, the visuals and the active
 * indicator once every twelve ticks. IsConnected and IsSatisfied feed the base machine state.
 * createTooltips builds named elements that updateTooltips later finds by name, so createTooltips
 * must run for the Normal tag before updateTooltips.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class ResearchNodeBehaviour : AnimatedMachineBehaviour
{
    public BaseIndicator activeIndicator;

    public ResearchNodeBehaviour()
        : base(PropPrototypeId.ResearchNode)
    {
    }

    public override bool IsRefundable => true;

    /// <summary>
    /// Lights the indicator when the world's research data reports this node's research id as
    /// unlocked.
    /// </summary>
    private unsafe void UpdateActiveIndicator()
    {
        var active = PiperMain.p.game.world.data.researchData.getUnlocked(
            propHandle.p->data.researchNode.researchId
        );
        activeIndicator.SetState(active, false);
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        // The "substrateIn" animator flag mirrors whether upgrade slot 0 is filled; the step is
        // skipped when the object has no Animator.
        if (GetComponent<Animator>() != null)
            GetComponent<Animator>().SetBool("substrateIn", propHandle.p->getUpgraded(0));

        // Get connection point bodys
        var connectionPointBodies = GetComponentsInChildren<ConnectionPointBody>(true);

        foreach (var body in connectionPointBodies)
        {
            var connectionPoint = body.getConnectionPoint();
            var type = connectionPoint->staticItemType;
            // A connection point whose static item type is None carries no fluid, so its parent
            // object is hidden below.
            var isEmpty = type == FluidPrototypeId.None;

            // Disable the magnet
            body.transform.parent.gameObject.SetActive(!isEmpty);
        }
        // Starts the indicator in the on state; the staggered Update then sets it from the
        // research unlock state.
        if (activeIndicator != null)
            activeIndicator.SetState(true, true);
    }

    public override unsafe void Update()
    {
        // The body runs only when the entity id and the current tick are equal modulo 12, so each
        // node refreshes once every 12 ticks and different nodes fall on different ticks. For
        // example, entity id 25 gives remainder 1 and updates on ticks 1, 13, 25 and so on.
        int staggerBy = 12;
        if ((EntityId.ToULong(gameObject.GetEntityId()) % (ulong)staggerBy) != (PiperMain.p.game.world.data.currentTick % (ulong)staggerBy))
        {
            return;
        }

        updateVisualisation();

        if (GetComponent<Animator>() != null)
            GetComponent<Animator>().SetBool("substrateIn", propHandle.p->getUpgraded(0));

        if (activeIndicator != null)
            UpdateActiveIndicator();
    }

    protected override unsafe bool IsConnected()
    {
        var node = propHandle.p->getNode(0).p;
        // Only points with a static item type must be satisfied; points of type None are skipped,
        // and a node with none of them counts as connected.
        for (int i = 0; i < node->connectionPointCount; i++)
        {
            if (node->getConnectionPoint(i).p->staticItemType != FluidPrototypeId.None)
            {
                if (!node->getConnectionPoint(i).p->satisfied)
                    return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Satisfied also requires upgrade slot 0 to be filled, on top of the connection check.
    /// </summary>
    protected override unsafe bool IsSatisfied() => IsConnected() && propHandle.p->getUpgraded(0);

    public override unsafe List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        var elements = base.createTooltips(requestedTags);

        if (requestedTags != TooltipRequestTags.Normal)
        {
            return elements;
        }

        addActiveStatusTooltip(_propTooltip);

        addFluidOnlyNeedTooltip(propHandle, _propTooltip, true);

        var prop = propHandle.p;

        // Item need requirement:
        var itemNeed = PropPrototypes.instance[prop->prototypeId].upgradeSlots[0].itemType;
        var needElement = new StatusElement() { name = "itemNeed" };
        needElement.AddToClassList("tooltip_list_item");
        needElement.title = $"Item {itemNeed}";
        needElement.status = "Missing";
        needElement.SetCorrectness(false);
        _propTooltip.extraContent.Add(needElement);

        var researchIdLabel = new Label { text = propHandle.p->data.researchNode.researchId.ToString() };
        researchIdLabel.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(researchIdLabel);
        
        var researchDescription = "";
        // Falls back to an empty description when the research id has no entry.
        if (Constants.researchDescriptions.TryGetValue(prop->data.researchNode.researchId, out var researchInfo))
            researchDescription = researchInfo.description;

        var descriptionLabel = new Label { text = researchDescription };
        descriptionLabel.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(descriptionLabel);
        return elements;
    }

    public override unsafe void updateTooltips(TooltipRequestTags requestedTags)
    {
        base.updateTooltips(requestedTags);

        if (requestedTags != TooltipRequestTags.Normal)
        {
            return;
        }

        updateFluidOnlyNeedTooltip(propHandle, _propTooltip);

        var prop = propHandle.p;
        var active = PiperMain.p.game.world.data.researchData.getUnlocked(
            prop->data.researchNode.researchId
        );

        var needSatisfied = prop->getUpgraded(0);
        // Finds elements by the names "itemNeed" and "satisfied", so these lookups assume the
        // Normal-tag tooltip was built first.
        _propTooltip.Q<StatusElement>("itemNeed").SetCorrectness(needSatisfied);
        _propTooltip.Q<StatusElement>("itemNeed").status = needSatisfied ? "Present" : "Missing";

        _propTooltip.Q<StatusElement>("satisfied").status = active ? "Active" : "Inactive";
        _propTooltip.Q<StatusElement>("satisfied").SetCorrectness(active);

    }
}
