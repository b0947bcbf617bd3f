/*
 * Defines the data for inventory items and their recipes, plus a table that looks items up by item
 * id. The constructor builds each item through a private fluent Builder. It places the items in an
 * array sized by the enum's MAX_VALUE and asserts that there are no duplicate ids. It also asserts
 * that every defined id except 0 has an entry. addItemTooltip reads an item through the static
 * instance rather than through the object it is called on. It appends labels to a tooltip in a
 * fixed order: heading, then research requirement, then cost, then description.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// The tooltip shows cost as an amount of Obtainium. A requiredResearch of Base means no research
/// line is shown.
/// </summary>
public class ItemRecipePrototype
{
    public int cost;
    public ResearchId requiredResearch = ResearchId.Base;
}

/// <summary>
/// Filled in through the Builder. An item keeps stackMod 1, an empty description, white colour and
/// a null recipe unless the Builder sets otherwise.
/// </summary>
public class InventoryItemPrototype
{
    public InventoryItemPrototypeId id;
    public InventoryItemCategory category;
    public String name;
    /// <summary>
    /// Shown as " xN" after the name only when it is above 1 and the caller asks for it.
    /// </summary>
    public int stackMod = 1;
    /// <summary>
    /// The empty string means "no description". addItemTooltip compares against "" to decide
    /// whether to add a description line.
    /// </summary>
    public string description = "";
    /// <summary>
    /// No Builder method sets this, so every item built here keeps the enum's default value.
    /// </summary>
    public PropPrototypeId placedBuildingId;
    /// <summary>
    /// Null means the item has no recipe: no cost line and no research line appear in its tooltip.
    /// </summary>
    public ItemRecipePrototype recipe;
    public Color color = Color.white;
}

public class InventoryItemPrototypes
{
    /// <summary>
    /// Indexed by the numeric item id. The length is MAX_VALUE.
    /// </summary>
    private readonly InventoryItemPrototype[] itemPrototypes;

    /// <summary>
    /// Must be set before addItemTooltip runs, because that method reads through this field.
    /// </summary>
    public static InventoryItemPrototypes instance;
    /// <summary>
    /// An id at or above MAX_VALUE throws IndexOutOfRangeException. A defined id without an entry
    /// returns null.
    /// </summary>
    public InventoryItemPrototype this[InventoryItemPrototypeId id] => itemPrototypes[(int)id];

    public InventoryItemPrototypes()
    {
        // Order does not matter, since each prototype is placed by its id below. Only some items
        // get a recipe; the rest keep a null recipe.
        var protos = new InventoryItemPrototype[]
        {
            new Builder(
                InventoryItemPrototypeId.Obtainium,
                InventoryItemCategory.SpecialBuilding,
                "Obtainium")
                .description("The most useful material in the universe. Made of everything you can get.")
                .recipe(new ItemRecipePrototype{cost = 1})
                .color(new Color(0.93f, 0.75f, 0.3f))
                .build(),

            new Builder(
                InventoryItemPrototypeId.Platform,
                InventoryItemCategory.SpecialBuilding,
                "Platform")
                .color(new Color(0.65f, 0.7f, 0.75f)) // light metallic
                .build(),

            new Builder(
                InventoryItemPrototypeId.LightUnit,
                InventoryItemCategory.Building,
                "Light Unit")
                .description("A placeable and self powered emergency lighting solution.")
                .color(new Color(1f, 0.95f, 0.75f)) // warm light
                .build(),

            new Builder(
                InventoryItemPrototypeId.GreenSlate,
                InventoryItemCategory.UpgradeSlate,
                "Green upgrade slate")
                .color(new Color(0.45f, 0.85f, 0.45f)) // green
                .build(),

            new Builder(
                InventoryItemPrototypeId.Tank,
                InventoryItemCategory.Junk,
                "Tank")
                .description("Its filled with something.")
                .color(new Color(0.55f, 0.4f, 0.25f)) // rusty brown
                .build(),

            new Builder(
                InventoryItemPrototypeId.Cluster,
                InventoryItemCategory.Junk,
                "Cluster")
                .description("Generic equipment that can be recycled.")
                .color(new Color(0.6f, 0.6f, 0.6f)) // scrap gray
                .build(),

            new Builder(
                InventoryItemPrototypeId.Board,
                InventoryItemCategory.Junk,
                "Board")
                .description("A flat mass of electronics.")
                .color(new Color(0.3f, 0.6f, 0.5f)) // pcb green-teal
                .build(),

            new Builder(
                InventoryItemPrototypeId.Socket,
                InventoryItemCategory.UpgradeSlate,
                "Fluid Socket")
                .description("An upgrade for various machines to output whichever fluids are inside. Made in the Socket Station.")
                .recipe(new ItemRecipePrototype{cost = 100})
                .color(new Color(0.35f, 0.75f, 0.85f)) // blue-cyan
                .build(),

            new Builder(
                InventoryItemPrototypeId.OverrideModule,
                InventoryItemCategory.UpgradeSlate,
                "Override Module")
                .description("A hacking tool for opening high security things.")
                .recipe(new ItemRecipePrototype{cost = 100, requiredResearch = ResearchId.OverrideModules})
                .color(new Color(0.65f, 0.35f, 0.85f)) // magenta-violet
                .build(),

            new Builder(
                InventoryItemPrototypeId.HackSpike,
                InventoryItemCategory.UpgradeSlate,
                "Hack Spike")
                .description("A simple hacking tool for opening things. Made in the Keysmith.")
                .recipe(new ItemRecipePrototype{cost = 60})
                .color(new Color(0.85f, 0.3f, 0.55f)) // pink
                .build(),

            new Builder(
                InventoryItemPrototypeId.PowerCell,
                InventoryItemCategory.UpgradeSlate,
                "Power Cell")
                .description("Used to upgrade machines.")
                .recipe(new ItemRecipePrototype{cost = 100, requiredResearch = ResearchId.PowerCellManufacture})
                .color(new Color(0.95f, 0.85f, 0.25f)) // electric yellow
                .build(),

            new Builder(
                InventoryItemPrototypeId.Lance,
                InventoryItemCategory.Junk,
                "Lance")
                .description("A hardened FixFoam-tipped tool. Made in the Crimper.")
                .color(new Color(0.8f, 0.45f, 0.3f)) // copper-red
                .build(),

            new Builder(
                InventoryItemPrototypeId.DisintegratorCharge,
                InventoryItemCategory.SpecialBuilding,
                "Disintegrator Charge")
                .description("Packaged nanites which can recycle hardened objects.")
                .recipe(new ItemRecipePrototype{cost = 10, requiredResearch = ResearchId.DisintegrationTool})
                .color(new Color(0.9f, 0.35f, 0.2f)) // fiery orange
                .build(),

            new Builder(
                InventoryItemPrototypeId.PlasmaCell,
                InventoryItemCategory.UpgradeSlate,
                "Plasma Cell")
                .color(new Color(0.95f, 0.4f, 0.8f)) // plasma purple-pink
                .build(),

            new Builder(
                InventoryItemPrototypeId.Substrate,
                InventoryItemCategory.UpgradeSlate,
                "Tech Substrate")
                .description("Unlocks new capabilities when placed into a Research Node.")
                .color(new Color(0.35f, 0.65f, 0.95f)) // tech blue
                .build(),

            new Builder(
                InventoryItemPrototypeId.Kit,
                InventoryItemCategory.SpecialBuilding,
                "Machine Kit")
                .description("Used to build a single machine. Made in the Fabricator")
                .color(new Color(0.9f, 0.6f, 0.25f)) // machine orange
                .build(),

            new Builder(
                InventoryItemPrototypeId.Lattice,
                InventoryItemCategory.Junk,
                "Lattice")
                .description("A compressed framework of machine parts. Made in the Compressor.")
                .color(new Color(0.5f, 0.7f, 0.9f)) // lattice steel blue
                .build(),

            new Builder(
                InventoryItemPrototypeId.Slate,
                InventoryItemCategory.Junk,
                "Slate")
                .description("A dense sublimated wafer. Made in the Sublimator.")
                .color(new Color(0.7f, 0.75f, 0.8f)) // pale crystal gray
                .build(),

            new Builder(
                InventoryItemPrototypeId.Shard,
                InventoryItemCategory.Junk,
                "Shard")
                .description("A sharp fragment of hardened material.")
                .color(new Color(0.85f, 0.85f, 0.55f)) // sharp pale gold
                .build(),

            new Builder(
                InventoryItemPrototypeId.Illuminator,
                InventoryItemCategory.Junk,
                "Illuminator")
                .description("A self-contained light emitter salvaged from equipment.")
                .color(new Color(0.95f, 0.9f, 0.55f)) // bright yellow
                .build(),

            new Builder(
                InventoryItemPrototypeId.Orb,
                InventoryItemCategory.Junk,
                "Orb")
                .description("A sealed spherical core of unknown function.")
                .color(new Color(0.75f, 0.6f, 0.95f)) // mystery purple
                .build(),

            new Builder(
                InventoryItemPrototypeId.CarbineMagazine,
                InventoryItemCategory.Junk,
                "Carbine Magazine")
                .description("A spent magazine from a security carbine. Used to build machines.")
                .color(new Color(0.45f, 0.45f, 0.5f)) // gunmetal
                .build(),

            new Builder(
                InventoryItemPrototypeId.LeverUnlit,
                InventoryItemCategory.Junk,
                "Unlit Lever")
                .description("A control lever pulled from a dead panel. Used to build machines.")
                .color(new Color(0.6f, 0.55f, 0.45f)) // dull brass
                .build(),

            new Builder(
                InventoryItemPrototypeId.LogOfLight,
                InventoryItemCategory.Junk,
                "Log of Light")
                .description("A ship's record block about illumination systems. Used to build machines.")
                .color(new Color(1f, 0.9f, 0.6f)) // pale gold
                .build(),

            new Builder(
                InventoryItemPrototypeId.LogOfMagnetism,
                InventoryItemCategory.Junk,
                "Log of Magnetism")
                .description("A ship's record block about magnetic systems. Used to build machines.")
                .color(new Color(0.45f, 0.55f, 0.95f)) // field blue
                .build(),

            new Builder(
                InventoryItemPrototypeId.LogOfMotion,
                InventoryItemCategory.Junk,
                "Log of Motion")
                .description("A ship's record block about propulsion systems. Used to build machines.")
                .color(new Color(0.95f, 0.55f, 0.35f)) // thrust orange
                .build(),

            new Builder(
                InventoryItemPrototypeId.LogOfNature,
                InventoryItemCategory.Junk,
                "Log of Nature")
                .description("A ship's record block about biological systems. Used to build machines.")
                .color(new Color(0.45f, 0.8f, 0.4f)) // leaf green
                .build(),
        };

        // MAX_VALUE acts as a count, so valid ids run from 0 to MAX_VALUE - 1. For example,
        // MAX_VALUE 27 gives slots 0 to 26.
        var itemCount = (int)InventoryItemPrototypeId.MAX_VALUE;
        itemPrototypes = new InventoryItemPrototype[itemCount];
        foreach (var proto in protos)
        {
            // The condition fails when a second entry reuses an id that is already placed.
            SUtil.ReleaseAssert(itemPrototypes[(int)proto.id] == null, $"{proto.id} has a missing item prototype");
            itemPrototypes[(int)proto.id] = proto;
        }

        // Slot 0 is exempt, so the enum's zero value needs no prototype. Every other defined value
        // below MAX_VALUE must have one.
        for (var i = 0; i < itemCount; i++)
            if (Enum.IsDefined(typeof(InventoryItemPrototypeId), (byte)i) && i != 0)
                SUtil.ReleaseAssert(itemPrototypes[i] != null, "");
    }

    /// <summary>
    /// Wraps a single prototype object. Each setter returns the Builder itself, so calls can be
    /// chained.
    /// </summary>
    private class Builder
    {
        private InventoryItemPrototype prototype;

        /// <summary>
        /// Id, category and name are required, so they are set at construction. All other fields
        /// keep their defaults unless a setter changes them.
        /// </summary>
        public Builder(InventoryItemPrototypeId id, InventoryItemCategory category, string name)
        {
            prototype = new InventoryItemPrototype();
            prototype.id = id;
            prototype.category = category;
            prototype.name = name;
        }

        public Builder stackMod(int stackMod)
        {
            prototype.stackMod = stackMod;
            return this;
        }

        public Builder recipe(ItemRecipePrototype recipe)
        {
            prototype.recipe = recipe;
            return this;
        }

        public Builder description(string description)
        {
            prototype.description = description;
            return this;
        }

        public Builder color(Color color)
        {
            prototype.color = color;
            return this;
        }

        /// <summary>
        /// Returns the same object the Builder has been changing, not a copy. Using the Builder
        /// after build would alter the item already in the table.
        /// </summary>
        public InventoryItemPrototype build()
        {
            return prototype;
        }
    }
    
    /// <summary>
    /// Appends labels to the given tooltip. The flags choose which optional lines appear.
    /// </summary>
    public void addItemTooltip(TooltipElement tooltip, InventoryItemPrototypeId itemId, bool includeRecipe = false, bool includeMod = false, bool includeDescription = true)
    {
        // Reads through the static instance, so the result comes from that table even when called
        // on another InventoryItemPrototypes object.
        var itemProto = instance[itemId];

        var headingText = itemProto.name;

        // For example, an item with stackMod 5 called with includeMod gets the heading "Name x5".
        if (itemProto.stackMod > 1 && includeMod)
        {
            headingText += $" x{itemProto.stackMod}";
        }
        
        var heading = new Label { name = "heading", text = headingText };
        heading.AddToClassList("hudtext-large");
        tooltip.Add(heading);

        // Reached only for an item with a recipe whose research is not Base and when includeRecipe
        // is set. Because && short-circuits, the live research state is queried only after those
        // checks pass. For example, an Override Module shown before OverrideModules is unlocked
        // gets "Requires research OverrideModules" with the "incorrect" style.
        if (itemProto.recipe != null && itemProto.recipe.requiredResearch != ResearchId.Base && includeRecipe && !PiperMain.p.game.world.data.researchData.getUnlocked(itemProto.recipe.requiredResearch))
        {
            var requiredResearch = new Label { name = "description", text = $"Requires research {itemProto.recipe.requiredResearch}" };
            requiredResearch.AddToClassList("hudtext");
            requiredResearch.AddToClassList("incorrect");
            tooltip.Add(requiredResearch);
        }

        // The cost line still appears while the research is locked, placed under the requirement
        // line.
        if (itemProto.recipe != null && includeRecipe)
        {
            var cost = new Label { name = "description", text = $"Costs {itemProto.recipe.cost} Obtainium" };
            cost.AddToClassList("hudtext");
            tooltip.Add(cost);
        }
        
        // Omitted when includeDescription is false or the item's description is the empty default.
        if (itemProto.description != "" && includeDescription)
        {
            var description = new Label { name = "description", text = $"{itemProto.description}" };
            description.AddToClassList("hudtext");
            tooltip.Add(description);
        }
    }
}
