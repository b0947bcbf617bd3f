/*
 * Deconstructable single-item prop bound to CollectableChairBacked, adding nothing else.
 */
using UnityEngine;

public class CollectableChairBackedBehavior : DeconstructableSingleItemBehavior
{
	public CollectableChairBackedBehavior () : base(PropPrototypeId.CollectableChairBacked) { }
}
