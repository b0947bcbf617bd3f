/*
 * Builds a table of fluid prototypes that can be looked up by fluid id. The constructor creates
 * each prototype with its colours, HUD colour and optional texture and glow settings. It then
 * places each one in an array at the slot equal to the numeric value of its id. Two release
 * assertions check the table: no id may appear twice, and every defined id must have an entry.
 * Lookups go through the indexer, which casts the id to an int. This constructor never assigns the
 * static instance field.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Table of all fluid prototypes, indexed by their id.
/// </summary>
public class FluidPrototypes
{
    /// <summary>
    /// Indexed by the numeric id value. Slots for numbers the enum does not define stay null.
    /// </summary>
    private readonly FluidPrototype[] fluidPrototypes;

    /// <summary>
    /// Not assigned in this file, so code that reads it depends on something else setting it first.
    /// </summary>
    public static FluidPrototypes instance;
    /// <summary>
    /// Returns null for an undefined value inside the range. A value above the largest defined id
    /// throws IndexOutOfRangeException.
    /// </summary>
    public FluidPrototype this[FluidPrototypeId id] => fluidPrototypes[(int)id];

    public FluidPrototypes()
    {
        // Entries may be listed in any order, because the loop below places each one by its id.
        // The textures are loaded with Resources.Load while this constructor runs, so it must be
        // called where Unity's Resources API is available.
        var protos = new FluidPrototype[]
        {
            new FluidPrototype(FluidPrototypeId.None, new Vec3f(0f, 0f, 0f), new Vec3f(0.7f, 0.7f, 0.7f), 0.05f)
            {
                // The None id gets a real entry, shown as "Empty" with a grey HUD colour. The
                // completeness check below requires it.
                englishName = "Empty",
                hudColor = new Color(0.5f, 0.5f, 0.5f),
                
            },
            new FluidPrototype(FluidPrototypeId.Aether, new Vec3f(1f, 1f, 1f), null, 0.05f)
            {
                englishName = "Aether",
                glassWidth = 0.04f,
                fluidTexture = Resources.Load<Texture>("FluidTextures/sludge"),
                hudColor = new Color(0.85f, 0.9f, 0.95f), // blue gray
            },
            new FluidPrototype(FluidPrototypeId.Drift, new Vec3f(1f, 1f, 1f), null, 0.05f)
            {
                englishName = "Drift",
                hudColor = new Color(0.55f, 0.75f, 0.95f), // stormy blue
            },
            new FluidPrototype(FluidPrototypeId.Echo, new Vec3f(0.55f, 0.35f, 1f), null, 0.05f)
            {
                englishName = "Echo",
                hudColor = new Color(0.75f, 0.65f, 0.95f), // ghostly purple
            },
            new FluidPrototype(FluidPrototypeId.Flux, new Vec3f(0.8f, 0.165f, 0.843f), null, 0.05f)
            {
                englishName = "Flux",
                glassWidth = 0.04f,
                emissionMod = 1.5f,
                fluidTexture = Resources.Load<Texture>("FluidTextures/sludge"),
                hudColor = new Color(0.8f, 0.165f, 0.843f), // magenta
            },
            new FluidPrototype(FluidPrototypeId.Glimmer, new Vec3f(1f, 0.843f, 0f), null, 0.05f)
            {
                englishName = "Glimmer",
                hudColor = new Color(0.95f, 0.85f, 0.55f), // soft yellow
            },
            new FluidPrototype(FluidPrototypeId.Neurogel, new Vec3f(1f, 1f, 1f), null, 0.05f)
            {
                englishName = "Neurogel",
                hudColor = new Color(0.85f, 0.45f, 0.95f), // vivid magenta
            },
            new FluidPrototype(FluidPrototypeId.Spark, new Vec3f(0.153f, 0.831f, 0.737f), null, 0.05f)
            {
                englishName = "Spark",
                glassWidth = 0.04f,
                emissionMod = 3,
                hudColor = new Color(0.153f, 0.831f, 0.737f), // cyan/teal
            },
            new FluidPrototype(FluidPrototypeId.Void, new Vec3f(1f, 1f, 1f), null, 0.05f)
            {
                englishName = "Void",
                hudColor = new Color(0.25f, 0.15f, 0.35f), // deep purple
            },
            new FluidPrototype(FluidPrototypeId.MatterStock, new Vec3f(0.827f, 0.973f, 0f), null, 0.05f)
            {
                englishName = "Matter",
                glassWidth = 0.04f,
                fluidTexture = Resources.Load<Texture>("FluidTextures/matter"),
                hudColor = new Color(0.827f, 0.973f, 0f),
            },
            new FluidPrototype(FluidPrototypeId.Sludge, new Vec3f(0.647f, 0.345f, 0f), null, 0.05f)
            {
                englishName = "Sludge",
                hudColor = new Color(0.647f, 0.345f, 0f),
            },
            new FluidPrototype(FluidPrototypeId.Chunks, new Vec3f(1f, 0.537f, 0f), null, 0.05f)
            {
                englishName = "Chunks",
                hudColor = new Color(1f, 0.537f, 0f),
            },
            new FluidPrototype(FluidPrototypeId.Gel, new Vec3f(1f, 0.655f, 0f), null, 0.05f)
            {
                englishName = "Gel",
                hudColor = new Color(1f, 0.655f, 0f),
            },
            new FluidPrototype(FluidPrototypeId.Filament, new Vec3f(1f, 0.718f, 0.184f), null, 0.05f)
            {
                englishName = "Filament",
                hudColor = new Color(1f, 0.718f, 0.184f),
            },
            new FluidPrototype(FluidPrototypeId.Nanites, new Vec3f(0f, 0.82f, 0.05f), null, 0.05f)
            {
                englishName = "Nanites",
                hudColor = new Color(0f, 0.82f, 0.05f),
            },
            new FluidPrototype(FluidPrototypeId.Endo, new Vec3f(0.039f, 0.07f, 0.741f), null, 0.05f)
            {
                englishName = "Endo",
                hudColor = new Color(0.039f, 0.07f, 0.741f),
            },
            new FluidPrototype(FluidPrototypeId.Exo, new Vec3f(1f, 0.027f, 0f), null, 0.05f)
            {
                englishName = "Exo",
                hudColor = new Color(1f, 0.027f, 0f),
            },
            new FluidPrototype(FluidPrototypeId.Data, new Vec3f(0.5f, 0.9f, 1f), null, 0.05f)
            {
                englishName = "Data",
                hudColor = new Color(0.5f, 0.9f, 1f),
            },
            new FluidPrototype(FluidPrototypeId.Cascade, new Vec3f(1f, 0.5f, 0.9f), null, 0.05f)
            {
                englishName = "Cascade",
                hudColor = new Color(1f, 0.5f, 0.9f),
            },
            new FluidPrototype(FluidPrototypeId.Rife, new Vec3f(1f, 0.9f, 0.5f), null, 0.05f)
            {
                englishName = "Rife",
                hudColor = new Color(1f, 0.9f, 0.5f),
            },
            new FluidPrototype(FluidPrototypeId.Vessel, new Vec3f(1f, 1f, 1f), null, 0.05f)
            {
                englishName = "Vessel",
                hudColor = new Color(0.6f, 0.6f, 1),
            },
            new FluidPrototype(FluidPrototypeId.Boost, new Vec3f(1f, 0.35f, 0.35f), null, 0.05f)
            {
                englishName = "Boost",
                hudColor = new Color(1f, 0.6f, 0.6f),
            },
            new FluidPrototype(FluidPrototypeId.FixFoam, new Vec3f(1f, 1f, 1f), null, 0.05f)
            {
                englishName = "FixFoam",
                hudColor = new Color(0.95f, 0.95f, 0.85f), // off-white
            },
            new FluidPrototype(FluidPrototypeId.Quark, new Vec3f(0.4f, 0.9f, 0.9f), null, 0.05f)
            {
                englishName = "Quark",
                hudColor = new Color(0.55f, 0.9f, 0.9f), // pale cyan
            },
            new FluidPrototype(FluidPrototypeId.Gluon, new Vec3f(0.9f, 0.4f, 0.7f), null, 0.05f)
            {
                englishName = "Gluon",
                hudColor = new Color(0.9f, 0.55f, 0.75f), // rose
            },
        };

        // Sizes the table by the largest enum value rather than by the number of entries, so gaps
        // in the enum are tolerated. For example, if the highest value is 24, the array gets 25
        // slots.
        var maxProtoValue = Enum.GetValues(typeof(FluidPrototypeId)).Cast<FluidPrototypeId>().Select(x => (int)x).Max();
        fluidPrototypes = new FluidPrototype[maxProtoValue + 1];
        foreach (var proto in protos)
        {
            // Catches two entries that share an id. Without this check the later entry would
            // silently overwrite the earlier one.
            SUtil.ReleaseAssert(fluidPrototypes[(int)proto.id] == null, "");
            fluidPrototypes[(int)proto.id] = proto;
        }


        // Every value the enum defines, including None, must have an entry. The (byte) cast must
        // match the enum's underlying type, because Enum.IsDefined throws ArgumentException when
        // the types differ.
        for (var i = 0; i <= maxProtoValue; i++)
            if (Enum.IsDefined(typeof(FluidPrototypeId), (byte)i))
                SUtil.ReleaseAssert(fluidPrototypes[i] != null, "");
    }
}
