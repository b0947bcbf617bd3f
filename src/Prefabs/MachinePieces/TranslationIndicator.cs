/*
 * Moves the target to its starting position plus onOffset with a DOTween tween, in local or world
 * space depending on localMovement. The start position is captured in Initialize and restored in
 * Deinitialize. The tween is built paused and kept for reuse.
 */
using DG.Tweening;
using UnityEngine;

public class TranslationIndicator : BaseTweenIndicator
{
  public  Transform target;
  private Vector3   _offPosition;

  public bool    localMovement;
  public Vector3 onOffset = Vector3.zero;

  protected override void Initialize()
  {
    // The start position is recorded in the same space the tween will use, before base.Initialize
    // runs.
    if (this.localMovement) this._offPosition = this.target.localPosition;
    else this._offPosition                    = this.target.position;

    base.Initialize();
  }

  protected override void Deinitialize()
  {
    // The target is checked for null first, and it is snapped straight back without tweening.
    if (this.target != null)
    {
      if (this.localMovement)
      {
        this.target.localPosition = this._offPosition;
      }
      else
      {
        this.target.position = this._offPosition;
      }
    }

    base.Deinitialize();
  }

  protected override void SetupTween()
  {
    if (this.localMovement)
    {
      this.tween = this.target.DOLocalMove(this._offPosition + this.onOffset, this.duration).SetEase(this.ease);
    }
    else
    {
      this.tween = this.target.DOMove(this._offPosition + this.onOffset, this.duration).SetEase(this.ease);
    }

    // The delay comes from firstTimeDelay. SetAutoKill(false) keeps the finished tween reusable,
    // SetLink ties its lifetime to the target object, and Pause stops it from playing on creation.
    this.tween.SetDelay(this.firstTimeDelay);
    this.tween.SetAutoKill(false);
    this.tween.SetLink(this.target.gameObject);
    this.tween.Pause();
  }
}
