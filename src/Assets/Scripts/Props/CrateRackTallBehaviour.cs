/*
 * Multi-part collectable CrateRackTall that, on each visual reset, hands its slot transforms and
 * the arguments 1 and 7 to placePartsInRandomSlots.
 */
using UnityEngine;

public class CrateRackTallBehaviour : MultiPartCollectable
{
	public Transform[] slotTransforms = new Transform[24];

	public CrateRackTallBehaviour () : base(PropPrototypeId.CrateRackTall) { }
	public override void resetVisualisation(bool isNewlyPlacedByPlayer) {
		base.resetVisualisation(isNewlyPlacedByPlayer);
		placePartsInRandomSlots(slotTransforms, 1, 7);
	}
}
