/*
 * Scales particle start size linearly with state, from zero up to the multiplier read at
 * initialization; state 0.5 halves it.
 */
using UnityEngine;

public class ParticleStartSizeIndicator : BaseContinuousIndicator
{
	private ParticleSystem _system;
	private float _baseStartSize;

	protected override void Initialize()
	{
		_system = GetComponent<ParticleSystem>();
		_baseStartSize = _system.main.startSizeMultiplier;
	}

	protected override void ApplyState()
	{
		ParticleSystem.MainModule main = _system.main;
		main.startSizeMultiplier = state * _baseStartSize;
	}
}
