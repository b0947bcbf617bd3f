/*
 * Multi-part collectable BladeUnit that, on each visual reset, passes its slot transforms and the
 * arguments 2 and 6 to placePartsInRandomSlots.
 */
using UnityEngine;

public class BladeUnitBehaviour : MultiPartCollectable
{
	public Transform[] slotTransforms = new Transform[8];

	public BladeUnitBehaviour () : base(PropPrototypeId.BladeUnit) { }

	public override void resetVisualisation(bool isNewlyPlacedByPlayer) {
		base.resetVisualisation(isNewlyPlacedByPlayer);
		placePartsInRandomSlots(slotTransforms, 2, 6);
	}
}
