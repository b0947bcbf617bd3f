/*
 * Sets every indicator under indicatorTransform from whether the prop's first node is satisfied.
 * resetVisualisation collects the indicators, and updateVisualisation iterates that cached array,
 * so reset must run first.
 */
using UnityEngine;

public class PipePuzzleBehaviour : PropBehaviour {
    public PipePuzzleBehaviour() : base(PropPrototypeId.PipePuzzle) {
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer) {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        // Re-collected on each reset; by default this includes indicators on indicatorTransform
        // itself but skips inactive children.
        this.indicators = this.indicatorTransform.GetComponentsInChildren<BaseIndicator>();
        foreach (BaseIndicator baseIndicator in this.indicators) {
            // The true argument is passed only here; per-frame updates pass false.
            baseIndicator.SetState((*this.myNodeBodies[0].getNode()).satisfied, true);
        }
    }

    public override unsafe void updateVisualisation() {
        base.updateVisualisation();
        foreach (BaseIndicator baseIndicator in this.indicators) {
            baseIndicator.SetState((*this.myNodeBodies[0].getNode()).satisfied, false);
        }
    }

    public Transform indicatorTransform;

    private BaseIndicator[] indicators;
}
