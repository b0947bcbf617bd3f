/*
 * Multi-part collectable bound to the CollectableControlDeskLong prototype, nothing added.
 */
using UnityEngine;

public class CollectableControlDeskLongBehaviour : MultiPartCollectable
{
	public CollectableControlDeskLongBehaviour () : base(PropPrototypeId.CollectableControlDeskLong) { }
}
