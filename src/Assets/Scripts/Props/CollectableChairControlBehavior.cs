/*
 * Deconstructable single-item prop bound to CollectableChairControl, adding nothing else.
 */
using UnityEngine;

public class CollectableChairControlBehavior : DeconstructableSingleItemBehavior
{
	public CollectableChairControlBehavior () : base(PropPrototypeId.CollectableChairControl) { }
}
