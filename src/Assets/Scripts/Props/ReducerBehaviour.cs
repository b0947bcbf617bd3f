/*
 * Refundable, movable animated machine for the Reducer prototype. Its connected and satisfied
 * hooks and its extra tooltip rows come from node 0 and from the fluid tooltip helpers in
 * PropBehaviour.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class ReducerBehaviour : AnimatedMachineBehaviour, IAmMovable
{
    public ReducerBehaviour() : base(PropPrototypeId.Reducer)
    {
    }
    
    public override bool IsRefundable => true;
    
    public PropHandle GetHandle() {
        return propHandle;
    }

    public GameObject GetGameObject() {
        return gameObject;
    }
    
    /// <summary>
    /// Reports node 0's satisfied flag; other nodes are not checked.
    /// </summary>
    protected override unsafe bool IsConnected() {
        return propHandle.p->getNode(0).p->satisfied;
    }

    /// <summary>
    /// True as soon as any connection point of node 0 is consuming, whatever its direction; false
    /// for a node with no points.
    /// </summary>
    protected override unsafe bool IsSatisfied() {
        var node = propHandle.p->getNode(0).p;
        
        for (var i = 0; i < node->connectionPointCount; i++) {
            var point = PiperMain.p.game.world.get(node->getConnectionPoint(i));
            if (point->consuming) return true;
        }

        return false;
    }


    public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags) {
        var inherited = base.createTooltips(requestedTags);
        
        // Status and fluid rows are added only for Normal requests, where the base class adds no
        // status row itself.
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) {
            return inherited;
        }
        
        addActiveStatusTooltip(_propTooltip);
        addFluidOnlyNeedTooltip(propHandle, _propTooltip);
        
        return inherited;
    }

    public override unsafe void updateTooltips(TooltipRequestTags requestedTags) {
        base.updateTooltips(requestedTags);

        // The base returns early for Normal requests, so this override refreshes the fluid rows
        // and the satisfied row for those requests.
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) {
            return;
        }
        
        updateFluidOnlyNeedTooltip(propHandle, _propTooltip);
        
        var node = propHandle.p->getNode(0).p;
        _propTooltip.Q<StatusElement>("satisfied").status = node->satisfied ? "Active" : "Inactive";
        _propTooltip.Q<StatusElement>("satisfied").SetCorrectness(node->satisfied);
    }
}
