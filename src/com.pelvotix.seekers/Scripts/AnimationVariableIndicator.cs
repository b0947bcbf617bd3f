/*
 * Each frame copies the inherited tween progress into the animator's "motion" float.
 */
using DG.Tweening;
using UnityEngine;

public class AnimationVariableIndicator : BaseTweenIndicator
{
    public Animator targetAnimator;

    void Update()
    {
        targetAnimator.SetFloat("motion", progress);
    }
}
