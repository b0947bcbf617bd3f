/*
 * Multi-part collectable bound to the CollectableOrbReactor prototype, nothing added.
 */
using UnityEngine;

public class CollectableOrbReactorBehaviour : MultiPartCollectable
{
	public CollectableOrbReactorBehaviour () : base(PropPrototypeId.CollectableOrbReactor) { }
}
