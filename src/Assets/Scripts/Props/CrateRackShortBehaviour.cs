/*
 * Multi-part collectable CrateRackShort that, on each visual reset, hands its slot transforms and
 * the arguments 1 and 7 to placePartsInRandomSlots.
 */
using UnityEngine;

public class CrateRackShortBehaviour : MultiPartCollectable
{
	public Transform[] slotTransforms = new Transform[16];

	public CrateRackShortBehaviour () : base(PropPrototypeId.CrateRackShort) { }

	public override void resetVisualisation(bool isNewlyPlacedByPlayer) {
		base.resetVisualisation(isNewlyPlacedByPlayer);
		placePartsInRandomSlots(slotTransforms, 1, 7);
	}
}
