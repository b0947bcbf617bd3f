/*
 * Deconstructable single-item prop bound to CollectableStruct that shows the DeconstructHold
 * crosshair style.
 */
using UnityEngine;

public class CollectableStructBehavior : DeconstructableSingleItemBehavior
{
	public CollectableStructBehavior () : base(PropPrototypeId.CollectableStruct) { }
	public override CrosshairStyle GetCrosshairStyle() => CrosshairStyle.DeconstructHold;
}
