/*
 * Maps a continuous state onto the particle system's emission rate, and stops the system when the
 * state is not positive.
 */
using UnityEngine;

public class ParticleEmissionCountIndicator : BaseContinuousIndicator
{
	private ParticleSystem _system;
	public float minEmission = 1f;
	public float maxEmission = 4f;
	private float _variableEmission;

	protected override void Initialize()
	{
		_system = GetComponent<ParticleSystem>();
		_variableEmission = maxEmission - minEmission;
		Debug.Assert(_variableEmission > 0f, "ParticleEmissionCountIndicator: maximum emission needs to be higher than minimum emission on " + gameObject.name);
	}

	protected override void ApplyState()
	{
		ParticleSystem.EmissionModule emission = _system.emission;
		if (state > 0f)
		{
			// With min 1, max 4 and state 0.5, the rate is 0.5 × 3 + 1 = 2.5.
			emission.rateOverTime = state * _variableEmission + minEmission;
			if (!_system.isPlaying)
			{
				_system.Play();
			}
		}
		else
		{
			_system.Stop();
			// Clear removes particles that are already alive, so the effect vanishes at once.
			_system.Clear();
		}
	}
}
