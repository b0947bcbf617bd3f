/*
 * Wraps a DOTween tween that moves progress from 0 to 1, which subclasses read each frame.
 */
using DG.Tweening;
using UnityEngine;

public class BaseTweenIndicator : BaseIndicator
{
	public float duration = 2.0f;
	public Ease ease = Ease.Linear;
	protected Tween tween;
	protected float progress;
	public float firstTimeDelay;

	protected override void Initialize()
	{
		SetupTween();
	}

	protected override void Reinitialize()
	{
		SetupTween();
	}

	protected override void Deinitialize()
	{
		// The tween is killed when the object is disabled, and Reinitialize builds a new one.
		tween?.Kill();
		tween = null;
	}
	
	protected virtual void SetupTween()
	{
		tween = DOTween.To(x => progress = x, 0.0f, 1.0f, duration);
		tween.SetDelay(firstTimeDelay);
		tween.SetEase(ease);
		// Without auto-kill the tween can be played forwards and backwards again and again.
		tween.SetAutoKill(false);
		tween.Pause();
	}
	
	protected override void SetStateOn(bool skip = false)
	{
		base.SetStateOn(skip);
		if (!skip)
		{
			// The tween plays on from where it is, so a reversal midway does not jump.
			tween.PlayForward();
		}
		else
		{
			// Skip jumps straight to the end.
			tween.Goto(tween.Duration());
		}
	}

	protected override void SetStateOff(bool skip = false)
	{
		base.SetStateOff(skip);
		if (!skip)
		{
			tween.PlayBackwards();
		}
		else
		{
			tween.Goto(0.0f);
		}
	}
}
