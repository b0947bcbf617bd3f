/*
 * Scales the target from baseScale by scaleMod times (endScale-startScale)*state; e.g. scaleMod
 * (1,1,1), 0 to 2, state 0.5 adds 1 per axis.
 */
using UnityEngine;

public class ContinuousToScale : BaseContinuousIndicator
{
    public Vector3 baseScale;
    public float startScale;
    public float endScale;
    public Vector3 scaleMod;
    public Transform target;

    protected override void ApplyState()
    {
        target.localScale = baseScale + scaleMod * ((endScale-startScale) * state);
    }
}
