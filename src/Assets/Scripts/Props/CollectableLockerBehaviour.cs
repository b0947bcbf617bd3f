/*
 * Multi-part collectable bound to the CollectableLocker prototype, with nothing added.
 */
using UnityEngine;

public class CollectableLockerBehaviour : MultiPartCollectable
{
	public CollectableLockerBehaviour () : base(PropPrototypeId.CollectableLocker) { }
}
