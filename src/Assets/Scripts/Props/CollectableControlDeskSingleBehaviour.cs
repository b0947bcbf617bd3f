/*
 * Multi-part collectable bound to the CollectableControlDeskSingle prototype, nothing added.
 */
using UnityEngine;

public class CollectableControlDeskSingleBehaviour : MultiPartCollectable
{
	public CollectableControlDeskSingleBehaviour () : base(PropPrototypeId.CollectableControlDeskSingle) { }
}
