/*
 * Sets the start colour of this object's particle system to the gradient sampled at state, e.g.
 * state 0.5 samples the midpoint.
 */
using UnityEngine;

public class ParticleContinuousColorIndicator : BaseContinuousIndicator
{
	private ParticleSystem _system;
	public Gradient gradient;

	protected override void Initialize()
	{
		_system = GetComponent<ParticleSystem>();
	}

	protected override void ApplyState()
	{
		ParticleSystem.MainModule main = _system.main;
		main.startColor = gradient.Evaluate(state);
	}
}
