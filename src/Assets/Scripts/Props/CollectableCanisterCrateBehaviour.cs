/*
 * Multi-part collectable bound to the CollectableCanisterCrate prototype, with nothing added.
 */
using UnityEngine;

public class CollectableCanisterCrateBehaviour : MultiPartCollectable
{
	public CollectableCanisterCrateBehaviour () : base(PropPrototypeId.CollectableCanisterCrate) { }
}
