/*
 * Collectable item prop tied to CollectableGreenSlate, inheriting its interaction logic unchanged.
 */
using UnityEngine;

public class CollectableGreenSlateBehavior : CollectableItemBehavior
{
	public CollectableGreenSlateBehavior () : base(PropPrototypeId.CollectableGreenSlate) { }
}
