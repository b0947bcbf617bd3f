/*
 * Marks a grab point on a stack prop. Highlighting opens or closes it through the Animator's
 * "open" flag. Handle and tooltip requests go to the nearest PropBehaviour on this object or above
 * it. index sets the grab index it reports, 1 unless changed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class StackGrabZone : MonoBehaviour, IAmStackGrabZone, IAmMovable, IGetHighlighted, TooltipProvider
{
	public int index = 1;

	public void HighlightOn()
	{
		GetComponent<Animator>().SetBool("open", true);
	}

	public void HighlightOff()
	{
		GetComponent<Animator>().SetBool("open", false);
	}

	public GameObject GetGameObject()
	{
		return this.gameObject;
	}

	public PropHandle GetHandle()
	{
		return GetComponentInParent<PropBehaviour>().propHandle;
	}

	/// <summary>
	/// Gives the same prop handle as GetHandle, so the zone's own handle and its stack's handle
	/// never differ.
	/// </summary>
	public PropHandle GetStackHandle()
	{
		return GetComponentInParent<PropBehaviour>().propHandle;
	}

	public int GetGrabIndex()
	{
		return index;
	}

	public bool isSuperAccessable()
	{
		return true;
	}

	public bool CanBeDeletedViaMove()
	{
		return false;
	}

	public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
	{
		return GetComponentInParent<PropBehaviour>().createTooltips(requestedTags);
	}

	public void updateTooltips(TooltipRequestTags requestedTags)
	{
		GetComponentInParent<PropBehaviour>().updateTooltips(requestedTags);
	}
}
