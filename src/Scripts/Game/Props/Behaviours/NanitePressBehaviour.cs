/*
 * Machine behaviour whose connected and satisfied checks both read the prop's first network node.
 * It also exposes its handle and game object for moving and adds an active status line and a fluid
 * need line to the normal tooltip.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class NanitePressBehaviour : AnimatedMachineBehaviour, IAmMovable {
    public NanitePressBehaviour() : base(PropPrototypeId.NanitePress) {
    }

    public override bool IsRefundable { get; } = true;

    public PropHandle GetHandle() {
        return this.propHandle;
    }

    public GameObject GetGameObject() {
        return this.gameObject;
    }

    protected override unsafe bool IsConnected() {
        // Returns the node's satisfied flag.
        return (*(*this.propHandle.p).getNode(0).p).satisfied;
    }

    protected override unsafe bool IsSatisfied() {
        // True as soon as any connection point of node 0 is consuming; a node with no connection
        // points gives false.
        Node* node = (*this.propHandle.p).getNode(0).p;
        for (int i = 0; i < (*node).connectionPointCount; i++) {
            if ((*PiperMain.p.game.world.get((*node).getConnectionPoint(i))).consuming) {
                return true;
            }
        }
        return false;
    }

    public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags) {
        List<VisualElement> result = base.createTooltips(requestedTags);
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) {
            return result;
        }
        PropBehaviour.addActiveStatusTooltip(this._propTooltip);
        PropBehaviour.addFluidOnlyNeedTooltip(this.propHandle, this._propTooltip);
        return result;
    }

    public override unsafe void updateTooltips(TooltipRequestTags requestedTags) {
        base.updateTooltips(requestedTags);
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) {
            return;
        }
        PropBehaviour.updateFluidOnlyNeedTooltip(this.propHandle, this._propTooltip);
        Node* node = (*this.propHandle.p).getNode(0).p;
        // The same node flag drives both the Active/Inactive text and its correctness styling.
        this._propTooltip.Q<StatusElement>("satisfied", null).status = ((*node).satisfied ? "Active" : "Inactive");
        this._propTooltip.Q<StatusElement>("satisfied", null).SetCorrectness((*node).satisfied);
    }
}
