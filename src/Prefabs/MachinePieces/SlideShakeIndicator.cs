/*
 * Builds a reusable position shake on target for the base class to play. The tween is delayed by
 * firstTimeDelay, kept alive after it completes, tied to the target GameObject's lifetime and left
 * paused.
 */
using DG.Tweening;
using UnityEngine;

public class SlideShakeIndicator : BaseTweenIndicator
{
  public Transform target;

  public Vector3            shakeStrength = Vector3.one;
  public int                vibrato       = 1;
  public float              randomness    = 1f;
  public bool               fadeOut       = true;
  public ShakeRandomnessMode mode;

  protected override void SetupTween()
  {
    tween = target.DOShakePosition(duration, shakeStrength, vibrato, randomness, snapping: false, fadeOut, mode);
    tween.SetDelay(firstTimeDelay);
    tween.SetAutoKill(false);
    tween.SetLink(target.gameObject);
    tween.Pause();
  }
}
