/*
 * Deconstructable single-item prop bound to CollectableCanisterShort, adding nothing else.
 */
using UnityEngine;

public class CollectableCanisterShortBehavior : DeconstructableSingleItemBehavior
{
	public CollectableCanisterShortBehavior () : base(PropPrototypeId.CollectableCanisterShort) { }
}
