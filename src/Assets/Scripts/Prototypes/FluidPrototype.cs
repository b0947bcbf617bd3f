/*
 * Describes one fluid type; the constructor derives a lowercase name from the id, lets the
 * pipe-view color default to the main color, and loads a shared default texture and a per-fluid
 * icon from Resources.
 */
using UnityEngine;

public class FluidPrototype
{
    public FluidPrototypeId id;
    public string englishName;
    public Vec3f color;
    public Vec3f pipeViewColor;
    public float emissionMod;
    public Texture fluidTexture;
    public Sprite sprite;
    public float glassWidth;

    public Color hudColor = Color.white;

    public FluidPrototype(FluidPrototypeId id, Vec3f color, Vec3f? pipeViewColor = null, float glassWidth = 0.05f)
    {
        this.id = id;
        this.englishName = id.ToString().ToLower();
        this.color = color;
        this.pipeViewColor = (pipeViewColor != null) ? pipeViewColor.Value : color;
        this.glassWidth = glassWidth;
        emissionMod = 1.0f;

        fluidTexture = Resources.Load<Texture>("FluidTextures/default");
        // An id named Abc looks up Sprites/icon-abc; a missing sprite fails the release assert
        // below, so every fluid id needs a matching icon.
        sprite = Resources.Load<Sprite>("Sprites/icon-" + this.id.ToString().ToLower());

        SUtil.ReleaseAssert(sprite != null, "Can't find icon-" + this.id.ToString().ToLower());
    }
}
