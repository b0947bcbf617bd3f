/*
 * Shows a chosen window of a stackable crate's stack visuals on a hologram copy.
 */
using UnityEngine;

public class HologramStack : HologramProp
{
	private GameObject[] _stackVisuals;

	protected override void OnBeforeComponentsDestroyed(GameObject instance)
	{
		StackableCrateBehaviour stackable = instance.GetComponentInChildren<StackableCrateBehaviour>();
		// The visuals array is read here because the crate component is not available once the
		// components are gone.
		_stackVisuals = stackable != null ? stackable.stackVisuals : null;
	}

	public void SetVisibleRange(int startIndex, int count)
	{
		if (_stackVisuals == null)
		{
			return;
		}
		for (int i = 0; i < _stackVisuals.Length; i++)
		{
			if (_stackVisuals[i] != null)
			{
				// With startIndex 2 and count 3, only entries 2, 3 and 4 stay active.
				_stackVisuals[i].SetActive(i >= startIndex && i < startIndex + count);
			}
		}
	}
}
