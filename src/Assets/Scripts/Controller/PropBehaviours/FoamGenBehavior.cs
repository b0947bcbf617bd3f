/*
 * Drives the foam generator's active state, animation speed and tooltip from its single node.
 * IsConnected reads node 0's satisfied flag, while IsSatisfied is true once any of node 0's
 * connection points is consuming. Update sets the Animator speed from the number of consuming
 * input points. createTooltips adds the active-status and fluid-need entries that updateTooltips
 * refreshes, so it must run first for the Normal tag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class FoamGenBehavior : AnimatedMachineBehaviour
{
    public FoamGenBehavior() : base(PropPrototypeId.FoamGen)
    {
    }

    public override bool IsRefundable => true;

    public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        var tooltips = base.createTooltips(requestedTags);
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
            return tooltips;
        
        PropBehaviour.addActiveStatusTooltip(_propTooltip);
        PropBehaviour.addFluidOnlyNeedTooltip(propHandle, _propTooltip, true);
        return tooltips;
    }

    public override unsafe void updateTooltips(TooltipRequestTags requestedTags)
    {
        base.updateTooltips(requestedTags);
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
            return;
        
        PropBehaviour.updateFluidOnlyNeedTooltip(propHandle, _propTooltip);
        // The status line reads node 0's satisfied flag rather than the consuming check used by
        // IsSatisfied.
        Node* node = propHandle.p->getNode(0).p;
        
        _propTooltip.Q<StatusElement>("satisfied").status = node->satisfied
            ? "Active"
            : "Inactive";
        _propTooltip.Q<StatusElement>("satisfied").SetCorrectness(node->satisfied);
    }
    
    protected override unsafe bool IsConnected()
    {
        return propHandle.p->getNode(0).p->satisfied;
    }

    protected override unsafe bool IsSatisfied()
    {
        Node* node = propHandle.p->getNode(0).p;
        // Returns on the first consuming point; a node with no connection points gives false.
        for (int i = 0; i < node->connectionPointCount; i++)
        {
            if (PiperMain.p.game.world.get(node->getConnectionPoint(i))->consuming)
            {
                return true;
            }
        }
        
        return false;
    }

    public override unsafe void Update()
    {
        base.Update();
        Node* node = propHandle.p->getNode(0).p;
        int connectedPoints = 0;
        for (int i = 0; i < node->connectionPointCount; i++)
        {
            ConnectionPoint* cp = PiperMain.p.game.world.get(node->getConnectionPoint(i));
            if (cp->connectionType == ConnectionPointType.Input && cp->consuming)
            {
                connectedPoints++;
            }
        }

        // Base speed 0.9 plus 0.25 per consuming input point, so two give 1.4; consuming points of
        // other types don't count here, although IsSatisfied counts them.
        GetComponent<Animator>().SetFloat("workspeed", 0.9f + (connectedPoints * 0.25f));
    }
}
