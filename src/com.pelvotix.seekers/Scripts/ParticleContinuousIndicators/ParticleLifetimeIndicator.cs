/*
 * Scales the start lifetime from zero up to the system's initial constant lifetime, e.g. a base of
 * 4 s at state 0.25 gives 1 s.
 */
using UnityEngine;

public class ParticleLifetimeIndicator : BaseContinuousIndicator
{
	private ParticleSystem _system;
	private float _baseLifetime;

	protected override void Initialize()
	{
		_system = GetComponent<ParticleSystem>();
		_baseLifetime = _system.main.startLifetime.constant;
	}

	protected override void ApplyState()
	{
		ParticleSystem.MainModule main = _system.main;
		main.startLifetimeMultiplier = state * _baseLifetime;
	}
}
