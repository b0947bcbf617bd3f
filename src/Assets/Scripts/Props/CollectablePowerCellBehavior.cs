/*
 * Collectable item prop tied to CollectablePowerCell, inheriting its interaction logic unchanged.
 */
using UnityEngine;

public class CollectablePowerCellBehavior : CollectableItemBehavior
{
	public CollectablePowerCellBehavior () : base(PropPrototypeId.CollectablePowerCell) { }
}
