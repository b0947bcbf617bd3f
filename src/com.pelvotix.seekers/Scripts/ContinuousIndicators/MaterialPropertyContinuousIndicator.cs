/*
 * Each frame eases a shader float toward state and writes it to this object's MeshRenderer through
 * a property block; hardRewind makes downward changes snap instead of easing.
 */
using UnityEngine;

public class MaterialPropertyContinuousIndicator : BaseContinuousIndicator
{
	public string propertyName;
	protected float progress;
	protected float lastProgress;
	public bool hardRewind;

	protected override void Deinitialize()
	{
		progress = 0f;
		lastProgress = 0f;
	}

	protected override void ApplyState()
	{
		if (hardRewind && progress > state)
		{
			progress = state;
			lastProgress = state;
		}
	}

	void Update()
	{
		// Covers a deltaTime share of the remaining gap each frame, about 1/60 of the way at 60
		// fps.
		progress = Mathf.Lerp(lastProgress, state, Time.deltaTime);
		lastProgress = progress;
		MaterialPropertyBlock properties = new MaterialPropertyBlock();
		properties.SetFloat(propertyName, progress);
		GetComponent<MeshRenderer>().SetPropertyBlock(properties);
	}
}
