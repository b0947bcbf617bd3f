/*
 * Deconstructable single-item prop bound to CollectableScreen, adding nothing else.
 */
using UnityEngine;

public class CollectableScreenBehavior : DeconstructableSingleItemBehavior
{
	public CollectableScreenBehavior () : base(PropPrototypeId.CollectableScreen) { }
}
