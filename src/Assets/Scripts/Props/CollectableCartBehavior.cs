/*
 * Deconstructable single-item prop bound to CollectableCart, adding nothing else.
 */
using UnityEngine;

public class CollectableCartBehavior : DeconstructableSingleItemBehavior
{
	public CollectableCartBehavior () : base(PropPrototypeId.CollectableCart) { }
}
