/*
 * Collectable item prop tied to CollectableComponent, inheriting its interaction logic unchanged.
 */
using UnityEngine;

public class CollectableComponentBehavior : CollectableItemBehavior
{
	public CollectableComponentBehavior () : base(PropPrototypeId.CollectableComponent) { }
}
