/*
 * Refundable slot-crafter Compressor that implements IAmMovable by exposing its prop handle and
 * game object.
 */
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.UIElements;

public class CompressorBehavior : SlotCrafterBehavior, IAmMovable
{
	public override bool IsRefundable => true;
	public CompressorBehavior () : base (PropPrototypeId.Compressor) { }

	public PropHandle GetHandle()
	{
		return propHandle;
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}
}
