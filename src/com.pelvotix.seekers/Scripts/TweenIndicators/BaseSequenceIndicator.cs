using DG.Tweening;
using UnityEngine;

public class BaseSequenceIndicator : BaseIndicator
{
	protected Sequence sequence;
	
	protected override void Deinitialize()
	{
		sequence?.Kill();
		sequence = null;
	}
	
	/// <summary>
	/// base is not called. Each switch builds a new sequence, and Deinitialize kills only the
	/// latest.
	/// </summary>
	protected override void SetStateOn(bool skip = false)
	{
		BuildToSequence();
		sequence.PlayForward();
	}
	
	protected override void SetStateOff(bool skip = false)
	{
		BuildFromSequence();
		sequence.PlayForward();
	}
	
	/// <summary>
	/// Overrides must assign sequence, because it is played right after this returns.
	/// </summary>
	protected virtual void BuildToSequence()
	{
		sequence = DOTween.Sequence();
		
		// This is a terrible habit, but will serve as a placeholder
		sequence.AppendCallback(() => Debug.Log("Sequence Indicator on " + gameObject.name + " playing its ToSequence"));
	}
	
	protected virtual void BuildFromSequence()
	{
		sequence = DOTween.Sequence();
		
		// This is a terrible habit, but will serve as a placeholder
		sequence.AppendCallback(() => Debug.Log("Sequence Indicator on " + gameObject.name + " playing its FromSequence"));
	}
}
