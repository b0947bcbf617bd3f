/*
 * Base for indicators driven by a value from 0 to 1. The first valid SetState runs Initialize,
 * stores the value and calls ApplyState for the subclass. Only after that first call do enable and
 * disable re-run setup, reapply the state or tear down.
 */
using DG.Tweening;
using UnityEngine;

public class BaseContinuousIndicator : MonoBehaviour
{
	public float state;
	
	private const float MaxState = 1f;

	private bool _initialized;

	protected virtual void Initialize()
	{
	}
	
	protected virtual void Reinitialize()
	{
		Initialize();
	}

	protected virtual void Deinitialize()
	{
	}

	protected virtual void ApplyState()
	{
	}

	private void OnEnable()
	{
		if (!_initialized) return;
		Reinitialize();
		ApplyState();
	}

	private void OnDisable()
	{
		if (_initialized)
		{
			Deinitialize();
		}
	}
    
	private void OnDestroy()
	{
		if (_initialized)
		{
			Deinitialize();
		}
		_initialized = false;
	}
	
	public virtual void SetState(float newState)
	{
		// Out-of-range values are ignored and leave state unchanged, e.g. 1.2 or -0.1 does
		// nothing.
		if (newState > MaxState || newState < 0f)
		{
			return;
		}
		if (!_initialized)
		{
			Initialize();
			_initialized = true;
			state = newState;
			ApplyState();
		}
		else
		{
			if (newState == state)
			{
				return;
			}
			state = newState;
			ApplyState();
		}
	}
}
