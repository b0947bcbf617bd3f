/*
 * Binds the collectable override module prop to the shared collectable item behaviour.
 */
using UnityEngine;

public class CollectableOverrideModuleBehavior : CollectableItemBehavior
{
	public CollectableOverrideModuleBehavior () : base(PropPrototypeId.CollectableOverrideModule) { }
}
