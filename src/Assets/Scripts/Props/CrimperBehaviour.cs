/*
 * Refundable slot-crafter Crimper that implements IAmMovable by exposing its prop handle and game
 * object.
 */
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.UIElements;

public class CrimperBehaviour : SlotCrafterBehavior, IAmMovable
{
	public override bool IsRefundable => true;
	public CrimperBehaviour () : base (PropPrototypeId.Crimper) { }

	public PropHandle GetHandle()
	{
		return propHandle;
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}
}
