/*
 * Multi-part collectable bound to the CollectableSlideRack prototype, with nothing added.
 */
using UnityEngine;

public class CollectableSlideRackBehaviour : MultiPartCollectable
{
	public CollectableSlideRackBehaviour () : base(PropPrototypeId.CollectableSlideRack) { }
}
