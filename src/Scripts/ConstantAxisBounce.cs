/*
 * Bounces the object along its own up direction by bounceAmount with an endlessly looping yoyo
 * tween, restarted from the same base position on each enable and killed on disable.
 */
using DG.Tweening;
using UnityEngine;

public class ConstantAxisBounce : MonoBehaviour
{
    public float duration = .5f;
    public float bounceAmount;
    Tween bounceTween;
    public Ease bounceEase = Ease.InBounce;
    Vector3 startingPosition;

    void Awake()
    {
        // Captured once, so repeated enable/disable cycles always bounce around the same point.
        startingPosition = transform.localPosition;
    }

    private void OnEnable() 
    {
        var xform = transform;
        xform.localPosition = startingPosition;

        // Rotating the offset by localRotation makes the bounce follow the object's tilted up axis
        // in parent space.
        bounceTween = xform.DOLocalMove(startingPosition + xform.localRotation*(Vector3.up*bounceAmount), duration)
            .SetLoops(-1, LoopType.Yoyo)
            .SetEase(bounceEase);

        bounceTween.Play();
    }
    private void OnDisable()
    {
        bounceTween.Kill();
    }
}
