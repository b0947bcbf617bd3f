/*
 * Switches a particle system's start colour to onColor while on, and back to the colour read at
 * initialization while off.
 */
using UnityEngine;

public class ParticleColorIndicator : BaseIndicator
{
    public Color onColor = Color.red;
    public ParticleSystem system;
    private Color _offColor;

    protected override void Initialize()
    {
        _offColor = system.main.startColor.color;
    }

    protected override void SetStateOn(bool skip = false)
    {
        base.SetStateOn(skip);
        // The start colour is a struct, so it is edited as a copy and assigned back to take
        // effect.
        var main = system.main;
        var color = main.startColor;
        color.color = onColor;
        main.startColor = color;
    }

    protected override void SetStateOff(bool skip = false)
    {
        base.SetStateOff(skip);
        var main = system.main;
        var color = main.startColor;
        color.color = _offColor;
        main.startColor = color;
        
    }
}
