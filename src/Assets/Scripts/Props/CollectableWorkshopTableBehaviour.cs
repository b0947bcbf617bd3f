/*
 * Multi-part collectable bound to the CollectableWorkshopTable prototype, nothing added.
 */
using UnityEngine;

public class CollectableWorkshopTableBehaviour : MultiPartCollectable
{
	public CollectableWorkshopTableBehaviour () : base(PropPrototypeId.CollectableWorkshopTable) { }
}
