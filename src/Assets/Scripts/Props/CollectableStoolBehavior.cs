/*
 * Makes the collectable stool a single item removed by a hold-to-deconstruct interaction lasting
 * 1.
 */
using UnityEngine;

public class CollectableStoolBehavior : DeconstructableSingleItemBehavior
{
	public CollectableStoolBehavior () : base(PropPrototypeId.CollectableStool) { }
	public override float interactionTime() => 1f;
	public override CrosshairStyle GetCrosshairStyle() => CrosshairStyle.DeconstructHold;
}
