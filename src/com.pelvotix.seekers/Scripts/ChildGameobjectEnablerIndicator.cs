/*
 * Turns the indicator's state into activation of this object's direct children, activating every
 * immediate child when on and deactivating them when off.
 */
using UnityEngine;

public class ChildGameobjectEnablerIndicator : BaseIndicator
{
	protected override void SetStateOn(bool skip = false)
	{
		base.SetStateOn(skip);
		for (int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).gameObject.SetActive(true);
		}
	}

	protected override void SetStateOff(bool skip = false)
	{
		base.SetStateOff(skip);
		for (int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).gameObject.SetActive(false);
		}
	}
}
