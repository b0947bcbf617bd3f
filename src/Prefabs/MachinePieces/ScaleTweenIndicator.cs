/*
 * Animates a transform between its starting scale and that scale times onScale with a DOTween
 * sequence. Once the tween finishes, it passes the same on/off state to the child indicators.
 */
using DG.Tweening;
using UnityEngine;

public class ScaleTweenIndicator : BaseSequenceIndicator
{
  public Transform controlledTransform;
  public float     onScale;
  public float     scaleTime;
  public Ease      ease;

  /// <summary>
  /// Captured in Initialize. Both directions scale relative to it, and Deinitialize restores it.
  /// </summary>
  private Vector3 _startLocalScale;

  protected override void Initialize()
  {
    this._startLocalScale = this.controlledTransform.localScale;
  }

  protected override void Deinitialize()
  {
    this.sequence?.Kill();
    this.sequence = null;

    if (this.controlledTransform != null)
    {
      this.controlledTransform.localScale = this._startLocalScale;
    }
  }

  protected override void SetStateOn(bool skip = false)
  {
    // Any running sequence is killed first, so an earlier tween cannot finish later and override
    // this state or fire its child callback.
    this.sequence?.Kill();

    // Skip jumps straight to the final scale and sets the children at once, without a tween.
    if (skip)
    {
      this.controlledTransform.localScale = this._startLocalScale * this.onScale;
      this.SetChildrenState(true, skip: true);
      return;
    }

    this.sequence = DOTween.Sequence();
    this.sequence.Append(
      this.controlledTransform.DOScale(this._startLocalScale * this.onScale, this.scaleTime).SetEase(this.ease)
    ).AppendCallback(() =>
    {
      // Children switch only after the scale tween has completed.
      this.SetChildrenState(true, skip: false);
    }).Play();
  }

  protected override void SetStateOff(bool skip = false)
  {
    this.sequence?.Kill();

    if (skip)
    {
      this.controlledTransform.localScale = this._startLocalScale;
      this.SetChildrenState(false, skip: true);
      return;
    }

    this.sequence = DOTween.Sequence();
    this.sequence.Append(
      this.controlledTransform.DOScale(this._startLocalScale, this.scaleTime).SetEase(this.ease)
    ).AppendCallback(() =>
    {
      this.SetChildrenState(false, skip: false);
    }).Play();
  }
}
