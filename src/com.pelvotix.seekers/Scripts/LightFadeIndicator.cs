/*
 * Fades a Light's intensity between the two values as the base tween runs.
 */
using UnityEngine;

public class LightFadeIndicator : BaseTweenIndicator
{
    public float onIntensity = 1f;
    public float offIntensity = 0f;
    
    protected override void Initialize()
    {
        Debug.Assert(GetComponent<Light>() != null, "LightFadeIndicator on " + gameObject.name + " needs a Light component", gameObject);
        
        base.Initialize();
    }

    void Update()
    {
        if (tween != null)
        {
            // With on 1, off 0 and progress 0.5, intensity becomes 0.5.
            GetComponent<Light>().intensity = (onIntensity - offIntensity) * progress + offIntensity;
        }
    }
}
