/*
 * Deconstructable single-item prop bound to CollectableKeyboard, adding nothing else.
 */
using UnityEngine;

public class CollectableKeyboardBehavior : DeconstructableSingleItemBehavior
{
	public CollectableKeyboardBehavior () : base(PropPrototypeId.CollectableKeyboard) { }
}
