/*
 * Deconstructable single-item prop bound to CollectableCanisterLong, adding nothing else.
 */
using UnityEngine;

public class CollectableCanisterLongBehavior : DeconstructableSingleItemBehavior
{
	public CollectableCanisterLongBehavior () : base(PropPrototypeId.CollectableCanisterLong) { }
}
