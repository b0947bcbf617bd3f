/*
 * Shows or hides the connection points of a prop's first node according to the prop's per-index
 * upgrade flags, and extends the prop tooltip with active-status and fluid-need rows. The visual
 * pass reads the raw prop through an unsafe pointer each time it runs. Tooltip rows are added in
 * createTooltips and refreshed in updateTooltips, both only for Normal requests. The refresh
 * expects _propTooltip to contain a StatusElement named satisfied.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class MultiSourceBehaviour : PropBehaviour {
    public MultiSourceBehaviour(PropPrototypeId id) : base(id) {
    }

    public override unsafe void updateVisualisation() {
        base.updateVisualisation();
        List<ConnectionPointBody> connectionPointBodies = this.myNodeBodies[0].myConnectionPointBodies;
        for (int i = 0; i < connectionPointBodies.Count; i++) {
            // Connection point i is driven by upgrade flag i, so getUpgraded(1) returning false
            // hides the second point; the parent GameObject is toggled, so the whole holder
            // disappears.
            bool upgraded = (*this.propHandle.p).getUpgraded(i);
            connectionPointBodies[i].transform.parent.gameObject.SetActive(upgraded);
        }
    }

    public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags) {
        List<VisualElement> result = base.createTooltips(requestedTags);
        // Other request tags get the base rows unchanged.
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
        // Active status comes from node 0's satisfied flag only.
        Node* node = (*this.propHandle.p).getNode(0).p;
        this._propTooltip.Q<StatusElement>("satisfied", null).status = ((*node).satisfied ? "Active" : "Inactive");
        this._propTooltip.Q<StatusElement>("satisfied", null).SetCorrectness((*node).satisfied);
    }

    public bool editorOnly_firstSourceActive;

    public bool editorOnly_secondSourceActive;
}
