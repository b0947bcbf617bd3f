/*
 * Plays this object's particle system when on. When off it stops the system only if
 * loopingParticles is set and clears live particles only if killOnStop is set. It also offers
 * setters for burst count, emission rate and start colour.
 */
using UnityEngine;

public class ParticleSystemIndicator : BaseIndicator
{
	public bool loopingParticles = true;
	public bool killOnStop = false;
	private ParticleSystem _particleSystem;

	protected override void Initialize()
	{
		_particleSystem = GetComponent<ParticleSystem>();
	}

	protected override void SetStateOn(bool skip = false)
	{
		_particleSystem.Play();
		base.SetStateOn(skip);
	}

	protected override void SetStateOff(bool skip = false)
	{
		// When loopingParticles is off, the system is not stopped and is left to finish on its
		// own.
		if (loopingParticles)
		{
			_particleSystem.Stop();
		}
		if (killOnStop)
		{
			_particleSystem.Clear();
		}
		base.SetStateOff(skip);
	}

	public void SetBurstAmount(int amount)
	{
		var emission = _particleSystem.emission;
		// Replaces burst slot 0 with a burst at time 0 that emits amount particles.
		emission.SetBurst(0, new ParticleSystem.Burst(0, amount));
	}

	public void SetEmissionRate(float amount)
	{
		var emission = _particleSystem.emission;
		emission.rateOverTime = amount;
	}
	
	public void SetColor(Color color)
	{
		var main = _particleSystem.main;
		main.startColor = color;
	}
}
