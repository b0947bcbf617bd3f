/*
 * Gathers the game's fixed tuning data in one static class: tick-based timings, per-fluid node
 * values, research definitions, crafting recipes, placement rules, salvage tables, physics layer
 * masks and profile folder paths. Other systems read these tables directly. The computed members
 * are GetResearchThatUnlocks, which scans the research table for a prop; GetSubstrateBuildData,
 * which clamps a level into the substrate table; makeDefaultAccessServerLevelConfigs, which fills
 * an 8 by 8 grid; the LINQ arrays that sort fluid dictionaries by order; and the folder properties
 * built on profileFolder. Static field initializers run top to bottom, so each derived field must
 * stay below the fields it reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;

/// <summary>
/// Const members are inlined into callers at compile time. Static fields are set once, in
/// declaration order, the first time the class is used. If any static initializer throws, for
/// example on a duplicate key in one of the dictionary initializers, the whole type fails to
/// initialize and every later access to its static fields raises TypeInitializationException.
/// </summary>
public static class Constants
{
    /// <summary>
    /// Tick counts in this class are written as int literals, either seconds times 60 or minutes
    /// times 3600, rather than as multiples of this constant, so changing the rate here would not
    /// rescale them. At 60 ticks per second, 45 * 60 = 2700 ticks is 45 seconds and 10 * 3600 =
    /// 36000 ticks is 10 minutes.
    /// </summary>
    public const ulong TICKS_PER_SECOND = 60;

    /// <summary>
    /// Held as double consts, like the trip and cryo values after it, so arithmetic with them stays
    /// in double precision without casts.
    /// </summary>
    public const double timeAlreadyUnderway = 3.405997728e+9 - 0;
    public const double originalTripDistance = 163;
    public const double cryoFailureDuration = 1.4096592000000002e+9;
    /// <summary>
    /// Acceleration is bounded from 0.005 to 0.045, and speed, two lines below, from 0.5 to 0.8.
    /// Each minimum sits below its maximum, so a range built from either pair is non-empty.
    /// </summary>
    public const double minAcceleration = 0.005;
    public const double maxAcceleration = 0.045;
    public const double minSpeed = 0.5;
    public const double maxSpeed = 0.8f;
    /// <summary>
    /// Maps each fluid a goal sink accepts to a FluidNodeValue. goalSinkNodeFluidTypes, further
    /// down, sorts these entries on the value's order field and keeps only the keys, so that field
    /// fixes each fluid's position in the array. The collection initializer calls Add for each
    /// pair, so listing a fluid twice would throw during static initialization. A fluid absent
    /// here, such as Sludge or Flux, makes the indexer throw KeyNotFoundException, while
    /// TryGetValue returns false.
    /// </summary>
    public static Dictionary<FluidPrototypeId, FluidNodeValue> goalSinkNodeValues = new Dictionary<FluidPrototypeId, FluidNodeValue>
    {
        { FluidPrototypeId.Boost, new FluidNodeValue(20, 0) },
        { FluidPrototypeId.Matter, new FluidNodeValue(0x0F, 1) }, // 0x0F = 15
        { FluidPrototypeId.Quark,  new FluidNodeValue(0x1E, 2) }, // 0x1E = 30
        { FluidPrototypeId.Aether,   new FluidNodeValue(0x96, 3) }, // 0x96 = 150
        { FluidPrototypeId.Spark,   new FluidNodeValue(0xC8, 4) }, // 0xC8 = 200
        { FluidPrototypeId.Gluon,   new FluidNodeValue(0x12C, 5) }, // 0x12C = 300
        { FluidPrototypeId.Endo,   new FluidNodeValue(0xE1, 6) }, // 0xE1 = 225
        { FluidPrototypeId.Exo,    new FluidNodeValue(0x12C, 7) }  // 0x12C = 300
    };
    /// <summary>
    /// Booster values for the unpacker; only Sludge, Aether, Endo and Exo appear, and
    /// unpackerBoosterNodeFluidTypes further down lists them sorted by order. Aether carries 400
    /// here but 150 in the goal sink table, so a fluid's first FluidNodeValue argument depends on
    /// which table it is read from.
    /// </summary>
    public static Dictionary<FluidPrototypeId, FluidNodeValue> unpackerBoosterNodeValues = new Dictionary<FluidPrototypeId, FluidNodeValue>
    {
        { FluidPrototypeId.Sludge,  new FluidNodeValue(0x32, 0) }, // 0x32 = 50
        { FluidPrototypeId.Aether,   new FluidNodeValue(0x190, 1) }, // 0x190 = 400
        { FluidPrototypeId.Endo,   new FluidNodeValue(0x12C, 2) }, // 0x12C = 300
        { FluidPrototypeId.Exo,   new FluidNodeValue(0x258, 3) }  // 0x258 = 600
    };

    /// <summary>
    /// Decrypter values, read while the class initializes to build decrypterNodeFluidTypes just
    /// below. That array has to stay after this declaration; otherwise OrderBy would receive null
    /// and throw ArgumentNullException. Flux and Drift appear in this table but in neither the goal
    /// sink nor the booster table.
    /// </summary>
    public static Dictionary<FluidPrototypeId, FluidNodeValue> decrypterNodeValues = new Dictionary<FluidPrototypeId, FluidNodeValue>
    {
        { FluidPrototypeId.Matter,  new FluidNodeValue(3,   1) }, // 3
        { FluidPrototypeId.Sludge,  new FluidNodeValue(5,   2) }, // 5
        { FluidPrototypeId.Flux,    new FluidNodeValue(400, 3) }, // 400
        { FluidPrototypeId.Drift,   new FluidNodeValue(200, 4) }, // 200
        { FluidPrototypeId.Endo,    new FluidNodeValue(300, 5) }, // 300
        { FluidPrototypeId.Exo,     new FluidNodeValue(600, 6) }  // 600
    };

    /// <summary>
    /// Decrypter accepted fluids configuration
    /// </summary>
    public static FluidPrototypeId[] decrypterNodeFluidTypes = decrypterNodeValues
        .OrderBy(kv => kv.Value.order)
        .Select(kv => kv.Key)
        .ToArray();

    /// <summary>
    /// Cycle bounds in ticks: 900 * 60 is 900 seconds (15 minutes) and 120 * 60 is 120 seconds (2
    /// minutes) at 60 ticks per second. makeDefaultAccessServerLevelConfigs repeats the literals
    /// 7200 and 54000 without referencing these names, so editing these does not change those
    /// defaults.
    /// </summary>
    public const int UNPACKER_CYCLE_LENGTH_MAX = 900 * 60;    // 54000
    public const int UNPACKER_CYCLE_LENGTH_MIN = 120 * 60;    // 7200
    /// <summary>
    /// 40 * 60 = 2400 ticks, or 40 seconds at 60 ticks per second. Being an int, it truncates when
    /// divided by other ints.
    /// </summary>
    public const int UNPACKER_EFFORT_TO_REACH_50_PERCENT = 40 * 60; // 2400
    /// <summary>
    /// 120 ticks is 2 seconds. ACCESS_SERVER_RECHECK_TICKS below has the same value but is a
    /// separate constant, so the two intervals can change independently.
    /// </summary>
    public const int UNPACKER_RECHECK_CYCLE_LENGTH = 120;
    /// <summary>
    /// propPlacementSettings reads this as the BoosterPipe's anchorMaxDistance to an
    /// UnpackerPlatform. It stays below the 30.0 anchorDetectionRange set for that prop.
    /// </summary>
    public const float UNPACKER_BOOSTER_MAX_DISTANCE = 20.0f;
    /// <summary>
    /// Same 20.0 as the booster limit but a separate constant, used as the OutletPipe's
    /// anchorMaxDistance, so the two placement limits can diverge.
    /// </summary>
    public const float UNPACKER_OUTLET_MAX_DISTANCE = 20.0f;
    public const int RESOURCES_PER_CRATE = 100;       // 0x64
    /// <summary>
    /// Vector3 is a struct, which a C# const cannot hold, so this is a static field. It is not
    /// readonly, so an assignment anywhere replaces the value for every later reader.
    /// </summary>
    public static Vector3 UNPACKER_PLATFORM_BOUNDING_BOX = new Vector3(10.0f, 2.5f, 10.0f); // x = 10, y = 2.5, z = 10

    /// <summary>juice contributed to the substrate until the next level</summary>
    public const int juicePerSubstrate = 1000;

    /// <summary>factor for how much juice is needed for each consecutive level</summary>
    public const float substrateIncrementalIncreaseFactor = 2.5f;

    /// <summary>the last level of substrate</summary>
    public const int FINAL_SUBSTRATE = 7;

    /// <summary>how many shards it's at now.</summary>
    public const int shardsPerFinalSubstrate = 20;

    /// <summary>
    /// Radius per PipeType. Only Large, Small and Medium have entries, and the indexer throws
    /// KeyNotFoundException for any other PipeType, so a new pipe type needs a radius here before
    /// it is looked up.
    /// </summary>
    public static Dictionary<PipeType, float> pipeTypeRadii = new Dictionary<PipeType, float>
    {
        { PipeType.Large,  0.25f },
        { PipeType.Small, 0.1f },
        { PipeType.Medium, 0.7f },
    };

    /// <summary>
    /// the arrays are in the order of: [startingFluid, layer1, layer2, layer3, orb]
    /// Roughly order of unlock
    /// </summary>
    private static readonly FluidPrototypeId[] SludgeFluid = { FluidPrototypeId.Sludge, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None };
    /// <summary>
    /// These shared input arrays sit above researchDescriptions because static initializers run in
    /// textual order: moved below it, each inputFluids assignment would capture null. Each array
    /// has five slots in the layout given by the summary above, with None in the unused ones.
    /// Several research entries reference the same instance, and readonly only fixes the reference.
    /// Writing an element at runtime would therefore change every entry that shares the array; this
    /// one, for example, is shared by CanisterRecycling and OrbProcessing.
    /// </summary>
    private static readonly FluidPrototypeId[] ExoFluid = { FluidPrototypeId.Exo, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None };
    /// <summary>
    /// Shared by SparkHacking and ElectronicsRecycling.
    /// </summary>
    private static readonly FluidPrototypeId[] EndoFluid = { FluidPrototypeId.Endo, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None };
    /// <summary>
    /// Shared by VentDeconstruction and FixtureDeconstruction, the chain of prerequisites that
    /// ConsoleDeconstruction, FixFoamHarvesting and CanisterRecycling depend on.
    /// </summary>
    private static readonly FluidPrototypeId[] FluxNodeFluids = { FluidPrototypeId.Flux, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None };
    /// <summary>
    /// Flux in the starting slot and the first two layers; only Keysmith uses this array.
    /// </summary>
    private static readonly FluidPrototypeId[] TripleFlux = { FluidPrototypeId.Flux, FluidPrototypeId.Flux, FluidPrototypeId.Flux, FluidPrototypeId.None, FluidPrototypeId.None };
    /// <summary>
    /// Leaves the starting slot as None and puts Flux and Matter in layers one and two;
    /// TemperatureSplitting and OrganicSynthesis both point at this one instance.
    /// </summary>
    private static readonly FluidPrototypeId[] FluxAndMatter = { FluidPrototypeId.None, FluidPrototypeId.Flux, FluidPrototypeId.Matter, FluidPrototypeId.None, FluidPrototypeId.None };
    /// <summary>
    /// Shared by MachineModification and ConsoleDeconstruction.
    /// </summary>
    private static readonly FluidPrototypeId[] MatterNodeFluids = { FluidPrototypeId.Matter, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None };
    /// <summary>
    /// The most widely shared array: OverrideModules, DisintegrationTool, PowerCellManufacture,
    /// Lights, Platforms and Nanites all reference this one instance.
    /// </summary>
    private static readonly FluidPrototypeId[] SparkNodeFluids = { FluidPrototypeId.Spark, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None };
    private static readonly FluidPrototypeId[] AetherNodeFluids = { FluidPrototypeId.Aether, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None };

    /// <summary>
    /// initial game state is that no research of this type has been completed yet.
    /// </summary>
    public static Dictionary<ResearchId, ResearchInfo> researchDescriptions = new Dictionary<ResearchId, ResearchInfo>
    {
        {
            ResearchId.Keysmith,
            new ResearchInfo
            {
                name = "Keysmith",
                description = "A machine that creates Hack Spikes. Can be built from any Access Server.",
                accessLevels = new List<string> { "Access server upgrade" },
                unlockedProps = new List<PropPrototypeId> { PropPrototypeId.MachineKit },
                requiredResearch = ResearchId.MachineModification,
                inputFluids = TripleFlux,
            }
        },
        {
            ResearchId.OverrideModules,
            new ResearchInfo
            {
                name = "Override Modules",
                description = "Fabricators can now produce Override Modules, which bypass the security on special restricted doors.",
                inputFluids = SparkNodeFluids,
            }
        },
        {
            ResearchId.DisintegrationTool,
            new ResearchInfo
            {
                name = "Disintegration Tool",
                description = "Unlocks a handheld tool that breaks down large objects directly into your inventory, bypassing manual deconstruction.",
                inputFluids = SparkNodeFluids,
            }
        },
        {
            ResearchId.PipeEnlargement,
            new ResearchInfo
            {
                name = "Pipe Enlargement",
                description = "Unlocks the Big Pipe Splitter, which splits big pipes into multiple medium pipes.",
                unlockedProps = new List<PropPrototypeId> { PropPrototypeId.BigPipeSplitter },
                requiredResearch = ResearchId.MachineModification,
                inputFluids = new FluidPrototypeId[] { FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.Drift, FluidPrototypeId.Drift },
            }
        },
        {
            ResearchId.LogisticsHacking,
            new ResearchInfo
            {
                name = "Logistics Hacking",
                description = "Allows hacking into logistics systems to reroute deliveries.",
                requiredResearch = ResearchId.Keysmith,
                inputFluids = new FluidPrototypeId[] { FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.Drift, FluidPrototypeId.Drift },
            }
        },
        {
            ResearchId.PowerCellManufacture,
            new ResearchInfo
            {
                name = "Power Cell Manufacture",
                description = "Fabricators can now produce Power Cells. Power Cells are required to install upgrades into machines.",
                inputFluids = SparkNodeFluids
            }
        },
        {
            ResearchId.LatticeUpgrades,
            new ResearchInfo
            {
                name = "Lattice Upgrades",
                description = "Unlocks upgrades made from Lattice.",
                accessLevels = { "Cauldron Upgrades", "BioVat Upgrades" },
                inputFluids = new FluidPrototypeId[] { FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.Boost, FluidPrototypeId.Boost },
            }
        },
        {
            ResearchId.BoostGeneration,
            new ResearchInfo
            {
                name = "Boost Generation",
                description = "Unlocks the Replicator, which converts Glimmer into Boost.",
                unlockedProps = new List<PropPrototypeId> { PropPrototypeId.DecayRing },
                requiredResearch = ResearchId.LatticeUpgrades,
                inputFluids = new FluidPrototypeId[] { FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.None, FluidPrototypeId.Boost, FluidPrototypeId.Boost },
            }
        },
        {
            ResearchId.Lights,
            new ResearchInfo
            {
                name = "Light Placement",
                description = "Fabricators can now produce Light Units. These can be installed anywhere on a surface to illuminate dark areas.",
                unlockedProps = new List<PropPrototypeId> { PropPrototypeId.LightUnit },
                inputFluids = SparkNodeFluids,
            }
        },
        {
            ResearchId.Platforms,
            new ResearchInfo
            {
                name = "Platform Construction",
                description = "Unlocks the ability to construct walkable platforms on walls and other surfaces. Platforms are fabricated from Obtainium.",
                inputFluids = SparkNodeFluids,
            }
        },
        {
            ResearchId.OrganicsProcessing,
            new ResearchInfo
            {
                name = "Organics Processing",
                description = "Unlocks machines that process the Sludge output from the BioVat into more refined organic materials.",
                unlockedProps = new List<PropPrototypeId> { PropPrototypeId.CauldronComplex, PropPrototypeId.ChamberComplex },
                requiredResearch = ResearchId.OrganicSynthesis,
                inputFluids = SludgeFluid,
            }
        },
        {
            ResearchId.Nanites,
            new ResearchInfo
            {
                name = "Nanite Synthesis",
                description = "Unlocks the production of Nanites — a highly versatile fluid used as a catalyst in advanced manufacturing processes.",
                unlockedProps = new List<PropPrototypeId> { PropPrototypeId.NanitePump },
                requiredResearch = ResearchId.OrganicsProcessing,
                inputFluids = SparkNodeFluids,
            }
        },
        {
            ResearchId.FixFoamHarvesting,
            new ResearchInfo
            {
                name = "Fix Foam Harvesting",
                description = "Streamlines the collection of Obtainium from the ship.",
                unlockedProps = new List<PropPrototypeId> { PropPrototypeId.AreaFluidSourceFixFoamLarge, PropPrototypeId.AreaFluidSourceFixFoamSmall },
                requiredResearch = ResearchId.FixtureDeconstruction,
                inputFluids = SludgeFluid,
            }
        },
        {
            ResearchId.TemperatureSplitting,
            new ResearchInfo
            {
                name = "Temperature Splitting",
                description = "Unlocks creating Endo and Exo using the Cauldron.",
                accessLevels = new List<string> { "Endo/Exo fluids" },
                unlockedProps = new List<PropPrototypeId> { PropPrototypeId.Cauldron },
                requiredResearch = ResearchId.MachineModification,
                inputFluids = FluxAndMatter,
            }
        },
        {
            ResearchId.OrganicSynthesis,
            new ResearchInfo
            {
                name = "Organic Synthesis",
                description = "Unlocks creating Sludge using the BioVat.",
                accessLevels = new List<string> { "Sludge fluid" },
                unlockedProps = new List<PropPrototypeId> { PropPrototypeId.BioVat, PropPrototypeId.AreaFluidSourceSludge },
                requiredResearch = ResearchId.MachineModification,
                inputFluids = FluxAndMatter,
            }
        },
        {
            ResearchId.AetherHacking,
            new ResearchInfo
            {
                name = "Aether Extraction",
                description = "Allows adding more outputs to Aether sources.",
                requiredResearch = ResearchId.MachineModification,
                inputFluids = SludgeFluid,
            }
        },
        {
            ResearchId.SparkHacking,
            new ResearchInfo
            {
                name = "Spark Extraction",
                description = "Allows adding more outputs to Spark sources.",
                requiredResearch = ResearchId.MachineModification,
                inputFluids = EndoFluid,
            }
        },
        {
            ResearchId.CanisterRecycling,
            new ResearchInfo
            {
                name = "Canister Recycling",
                description = "Allows red canisters to be broken down for resources.",
                unlockedProps = new List<PropPrototypeId> { PropPrototypeId.CanisterRecycler },
                requiredResearch = ResearchId.FixtureDeconstruction,
                inputFluids = ExoFluid,
            }
        },
        {
            ResearchId.OrbProcessing,
            new ResearchInfo
            {
                name = "Orb Processing",
                description = "Allows the glowing energy orbs inside micro-reactors to be safely extracted.",
                requiredResearch = ResearchId.CanisterRecycling,
                inputFluids = ExoFluid,
            }
        },
        {
            ResearchId.ElectronicsRecycling,
            new ResearchInfo
            {
                name = "Electronics Recycling",
                description = "Allows circuit boards and wiring to be salvaged.",
                requiredResearch = ResearchId.Nanites,
                inputFluids = EndoFluid,
            }
        },
        {
            ResearchId.ConsoleDeconstruction,
            new ResearchInfo
            {
                name = "Console Deconstruction",
                description = "Allows computers, control desks, and display screens to be deconstructed into recoverable materials.",
                requiredResearch = ResearchId.FixtureDeconstruction,
                inputFluids = MatterNodeFluids,
            }
        },
        {
            ResearchId.MachineModification,
            new ResearchInfo
            {
                name = "Machine Modification",
                description = "Allows adding functionality to, and stripping parts from, machines found around the ship.",
                accessLevels = new List<string> { "Substrate Maker mods", "Part removal" },
                unlockedProps = new List<PropPrototypeId> { PropPrototypeId.Lever, PropPrototypeId.PressurePlate, PropPrototypeId.PowerConduit, PropPrototypeId.FabricatorModuleCircuits },
                inputFluids = MatterNodeFluids,
            }
        },
        {
            ResearchId.VentDeconstruction,
            new ResearchInfo
            {
                name = "Vent Deconstruction",
                description = "Allows removal of vent covers.",
                requiredResearch = ResearchId.MachineModification,
                accessLevels = new List<string> { "Substrate Maker mods", "Part removal" },
                inputFluids = FluxNodeFluids,
            }
        },
        {
            ResearchId.FixtureDeconstruction,
            new ResearchInfo
            {
                name = "Fixture Deconstruction",
                description = "Allows fixed furniture to be broken down for parts.",
                requiredResearch = ResearchId.VentDeconstruction,
                accessLevels = new List<string> { "Cluster recycling", "Fix foam access" },
                unlockedProps = new List<PropPrototypeId> { PropPrototypeId.CrateRecycler },
                inputFluids = FluxNodeFluids,
            }
        },
    };
    /// <summary>
    /// Recipes keyed by the prop that crafts them. Each value is a list, though every prop here has
    /// exactly one recipe. A recipe takes its inputs as (item, count) tuples and gives outputAmount
    /// of outputId after craftTime ticks, with slotsAvailable between 1 and 3. Recipes chain: Kit
    /// from ExpansionTerminal feeds ChamberComplex and FridgeLarge, while Socket from FridgeMedium
    /// and Lattice from ChamberComplex both feed Splicer.
    /// </summary>
    public static Dictionary<PropPrototypeId, List<SlotCrafterRecipe>> slotCrafterRecipes =
        new Dictionary<PropPrototypeId, List<SlotCrafterRecipe>>
        {
            {
                PropPrototypeId.ExpansionTerminal,
                new List<SlotCrafterRecipe>
                {
                    new SlotCrafterRecipe
                    {
                        // 40 Obtainium become 1 Kit in 18000 ticks, 300 seconds at 60 per second.
                        // FridgeLarge turns a Kit back into only 25 Obtainium, so a round trip
                        // through both loses 15.
                        outputId = InventoryItemPrototypeId.Kit,
                        outputAmount = 1,
                        inputs = new[]
                        {
                            (InventoryItemPrototypeId.Obtainium, 40)
                        },
                        craftTime = 300 * 60,   // 18000
                        slotsAvailable = 1
                    }
                }
            },
            {
                PropPrototypeId.LockerFull,
                new List<SlotCrafterRecipe>
                {
                    new SlotCrafterRecipe
                    {
                        // 3 * 3600 = 10800 ticks, which at 60 ticks per second is 180 seconds, the
                        // 3 minutes in the comment. This recipe offers three slots.
                        outputId = InventoryItemPrototypeId.HackSpike,
                        outputAmount = 1,
                        inputs = new[] { (InventoryItemPrototypeId.Obtainium, 20) },
                        craftTime = 3 * 3600, // 3 minutes
                        slotsAvailable = 3
                    }
                }
            },
            {
                PropPrototypeId.FridgeMedium,
                new List<SlotCrafterRecipe>
                {
                    new SlotCrafterRecipe
                    {
                        // A Socket costs 50 Obtainium. Splicer needs 10 Sockets, so one Substrate
                        // draws 500 Obtainium and ten runs of 36000 ticks through this recipe
                        // alone.
                        outputId = InventoryItemPrototypeId.Socket,
                        outputAmount = 1,
                        inputs = new[] { (InventoryItemPrototypeId.Obtainium, 50) },
                        craftTime = 36000, // 10 minutes
                        slotsAvailable = 2
                    }
                }
            },
            {
                PropPrototypeId.FridgeLarge,
                new List<SlotCrafterRecipe>
                {
                    new SlotCrafterRecipe
                    {
                        // Reverses part of the ExpansionTerminal recipe: 1 Kit back to 25
                        // Obtainium over the same 300 * 60 ticks.
                        outputId = InventoryItemPrototypeId.Obtainium,
                        outputAmount = 25,
                        inputs = new[] { (InventoryItemPrototypeId.Kit, 1) },
                        craftTime = 300 * 60,
                        slotsAvailable = 1
                    }
                }
            },
            {
                PropPrototypeId.TankDrainer,
                new List<SlotCrafterRecipe>
                {
                    new SlotCrafterRecipe
                    {
                        // One Lance yields 5 Cluster. Crimper is the only recipe in this table
                        // that outputs Lance, and the salvage table lists Lance only as a
                        // neededItem.
                        outputId = InventoryItemPrototypeId.Cluster,
                        outputAmount = 5,
                        inputs = new[] { (InventoryItemPrototypeId.Lance, 1) },
                        craftTime = 36000, // 10 minutes
                        slotsAvailable = 3
                    }
                }
            },
            {
                PropPrototypeId.ChamberComplex,
                new List<SlotCrafterRecipe>
                {
                    new SlotCrafterRecipe
                    {
                        // Needs one each of Cluster, Board and Kit, over 7200 ticks. Board comes
                        // from no recipe in this table; multiPartCollectableMap provides it
                        // through parts such as the FabricationSocketConsole, CauldronComplex and
                        // GoalSink "board" entries.
                        outputId = InventoryItemPrototypeId.Lattice,
                        outputAmount = 1,
                        inputs = new[]
                        {
                            (InventoryItemPrototypeId.Cluster, 1),
                            (InventoryItemPrototypeId.Board, 1),
                            (InventoryItemPrototypeId.Kit, 1),
                        },
                        craftTime = 120 * 60, // 120 seconds = 2 minutes
                        slotsAvailable = 1
                    }
                }
            },
            {
                PropPrototypeId.Splicer,
                new List<SlotCrafterRecipe>
                {
                    new SlotCrafterRecipe
                    {
                        // Combines one Lance-free set of Lattice, PowerCell and ten Sockets.
                        // PowerCell comes from no recipe here; in multiPartCollectableMap it comes
                        // from parts such as the FridgeCryo "cell" and the OrbLoader "orb".
                        outputId = InventoryItemPrototypeId.Substrate,
                        outputAmount = 1,
                        inputs = new[]
                        {
                            (InventoryItemPrototypeId.Lattice, 1),
                            (InventoryItemPrototypeId.PowerCell, 1),
                            (InventoryItemPrototypeId.Socket, 10),
                        },
                        craftTime = 36000, // 10 minutes
                        slotsAvailable = 1
                    }
                }
            },
            {
                PropPrototypeId.Crimper,
                new List<SlotCrafterRecipe>
                {
                    new SlotCrafterRecipe
                    {
                        // Consumes a Lance along with 10 Obtainium and a Tank and returns 2, a net
                        // gain of one Lance per run, so the loop cannot start without a Lance
                        // already in hand. For example, three runs turn 1 Lance into 4 and use 30
                        // Obtainium and 3 Tanks.
                        outputId = InventoryItemPrototypeId.Lance,
                        outputAmount = 2,
                        inputs = new[]
                        {
                            (InventoryItemPrototypeId.Obtainium, 10),
                            (InventoryItemPrototypeId.Tank, 1),
                            (InventoryItemPrototypeId.Lance, 1)
                        },
                        craftTime = 300 * 60, // 5 minutes
                        slotsAvailable = 3
                    }
                }
            },
        };

    /// <summary>
    /// Goal node accepted fluids configuration, ordered by level.
    /// </summary>
    public static FluidPrototypeId[] goalSinkNodeFluidTypes = goalSinkNodeValues
        .OrderBy(kv => kv.Value.order)
        .Select(kv => kv.Key)
        .ToArray();

    /// <summary>
    /// Unpacker booster accepted fluids configuration
    /// </summary>
    public static FluidPrototypeId[] unpackerBoosterNodeFluidTypes = unpackerBoosterNodeValues
        .OrderBy(kv => kv.Value.order)
        .Select(kv => kv.Key)
        .ToArray();

    /// <summary>
    /// Display names in the same sequence as the SectorId keys of sectorColors below. "Life
    /// Support" has a space where its SectorId member is LifeSupport, so these strings are not
    /// derived from the enum and are kept in step with it by hand.
    /// </summary>
    public static string[] sectorNames = {
        "Maintenance", // Yellow Sun - Maintenance & Engineering
        "Cryogenics",  // Cryo Blue - Life support & Stasis
        "Registry",    // Bio Green - Bio-Computer & Consoles
        "Fabrication", // Alert Gold - Core Fabrication
        "Storage",    // UI Ember - Storage & Logistics
        "Life Support", // UI Miasma - Life Support & Air Processing
        "Nexus",       // Nexus Enigma - Control Node & Tech Stack
        "Drives"      // Drive Indigo - Interstellar Drives & Sublimation
    };

    /// <summary>
    /// One colour per sector, each built with the three-argument Unity Color constructor, so alpha
    /// is 1 and every component lies between 0 and 1. Color and UnityEngine.Color name the same
    /// type here through the using directive. A SectorId without an entry makes the indexer throw
    /// KeyNotFoundException.
    /// </summary>
    public static Dictionary<SectorId, Color> sectorColors = new Dictionary<SectorId, Color>
    {
        {SectorId.Maintenance, new Color(0.968f, 0.682f, 0.313f)},    // Yellow Sun
        {SectorId.Cryogenics, new Color(0.227f, 0.478f, 0.741f)},    // Cryo Blue
        {SectorId.Registry, new Color(0.298f, 0.470f, 0.247f)},    // Bio Green
        {SectorId.Fabrication, new Color(0.900f, 0.750f, 0.200f)},    // Alert Gold
        {SectorId.Storage, new UnityEngine.Color(0.752f, 0.270f, 0.192f)}, // UI Ember
        {SectorId.LifeSupport, new UnityEngine.Color(0.317f, 0.247f, 0.466f)},    // UI Miasma
        {SectorId.Nexus, new Color(0.85f, 0.85f, 0.9f)}, // Nexus Enigma
        {SectorId.Drives, new Color(0.300f, 0.500f, 0.850f)},   // Drive Indigo
    };

    /// <summary>
    /// Scans researchDescriptions and returns the first research whose unlockedProps lists propId.
    /// PropPrototypeId.Lever is listed only under MachineModification, so that is returned for it.
    /// A prop listed nowhere, such as LockerFull, falls through to ResearchId.Base. No prop
    /// currently appears in two entries, so dictionary enumeration order does not affect the
    /// answer; a duplicate would make the result depend on it.
    /// </summary>
    public static ResearchId GetResearchThatUnlocks(PropPrototypeId propId)
    {
        // There is no cache, so every call walks the 24 research entries and searches each list in
        // turn.
        foreach (var kvp in researchDescriptions)
        {
            // List.Contains matches enum values by equality, so only the exact PropPrototypeId
            // counts. AreaFluidSourceFixFoamLarge and AreaFluidSourceFixFoamSmall, for instance,
            // are separate list items that both lead to FixFoamHarvesting.
            if (kvp.Value.unlockedProps.Contains(propId))
            {
                // Stops at the first hit and returns the key, not the ResearchInfo.
                return kvp.Key;
            }
        }
        // Base serves as the no-research answer. The salvage table uses the same value in
        // requiredResearchId for parts that need no research.
        return ResearchId.Base; // No research unlocks this prop
    }

    /// <summary>
    /// propPlacementSettings uses this as the Decrypter's anchorMaxDistance to an AccessServer and
    /// adds 4.0 for its detection range. The range is therefore 12.0 and moves with this value.
    /// </summary>
    public const float DECRYPTER_MAX_DISTANCE = 8.0f;

    /// <summary>
    /// 120 ticks, 2 seconds at 60 ticks per second.
    /// </summary>
    public const int ACCESS_SERVER_RECHECK_TICKS = 120;

    /// <summary>
    /// accessServerLevelConfigs[constellation][level] contains configuration for that specific access server.
    /// </summary>
    public static AccessServerLevelConfig[][] accessServerLevelConfigs = makeDefaultAccessServerLevelConfigs();

    /// <summary>
    /// Builds an 8 by 8 jagged grid indexed [constellation][level]. Every cell first gets the same
    /// default, then a few cells are replaced. Only constellations 0 and 3 get overrides, at levels
    /// 0 to 4 and 0 to 1 respectively; all other cells keep the default. Indices outside 0 to 7
    /// throw IndexOutOfRangeException.
    /// </summary>
    private static AccessServerLevelConfig[][] makeDefaultAccessServerLevelConfigs()
    {
        // Only the outer array is allocated here; each row stays null until the loop below assigns
        // it.
        AccessServerLevelConfig[][] configs = new AccessServerLevelConfig[8][];

        // Initialize all constellation rows
        for (int constellation = 0; constellation < 8; constellation++)
        {
            // Each constellation gets its own row array, so overwriting a cell in row 3 later
            // cannot affect any other row.
            configs[constellation] = new AccessServerLevelConfig[8];

            // Initialize all zero entries to default values
            for (int level = 0; level < 8; level++)
            {
                // The default arguments for every cell are 0, 7200, 54000 and 864000. The last,
                // per its comment, is 4 hours: 864000 ticks / 60 = 14400 seconds. The middle two
                // equal UNPACKER_CYCLE_LENGTH_MIN and MAX numerically but are literals, so they do
                // not follow edits to those constants.
                configs[constellation][level] = new AccessServerLevelConfig(
                    0,
                    7200,
                    54000,
                    864000 // 4 hours
                );
            }
        }

        // Override with specific values
        configs[0][0] = new AccessServerLevelConfig(5, 480 / 32, 7200, 54000);
        // Across constellation 0 the fourth argument rises by level: 54000 at levels 0 and 1, then
        // 162000, then 1296000 (21600 seconds, 6 hours), then 1728000 (28800 seconds, 8 hours) at
        // level 4. Levels 5 to 7 keep the default 864000. The level 0 entry's 480 / 32 is integer
        // division, giving 15.
        configs[0][1] = new AccessServerLevelConfig(400, 800, 18000, 54000);
        configs[0][2] = new AccessServerLevelConfig(400, 800, 54000, 162000);
        configs[0][3] = new AccessServerLevelConfig(400, 1200, 216000, 1296000);
        // The second argument jumps to 16000 here, up from 800 and 1200 at the lower levels.
        configs[0][4] = new AccessServerLevelConfig(400, 16000, 216000, 1728000);

        // Constellation 3 overrides only levels 0 and 1. Its fourth arguments are 90000 (1500
        // seconds, 25 minutes) and 648000 (10800 seconds, 3 hours).
        configs[3][0] = new AccessServerLevelConfig(400, 800, 7200, 90000);
        configs[3][1] = new AccessServerLevelConfig(400, 1200, 54000, 648000);

        // The field initializer calls this method once during static initialization, and every
        // caller then reads this one grid through accessServerLevelConfigs.
        return configs;
    }

    /// <summary>
    /// Fifteen entries, indices 0 to 14, read through GetSubstrateBuildData. The first two
    /// arguments grow from 0 and 20 up to 3000 and 6000. The last two are written as seconds times
    /// 60 or minutes times 3600, for example 240 * 60 = 14400 and 40 * 3600 = 144000, except in the
    /// first entry, whose 1 and 2 are bare values.
    /// </summary>
    public static SubstrateBuildData[] substrateBuildData = new SubstrateBuildData[]
    {
        new SubstrateBuildData(0, 20, 1, 2),
        new SubstrateBuildData(10, 45, 120, 10 * 3600),
        new SubstrateBuildData(50, 80, 20 * 60, 10 * 3600),
        new SubstrateBuildData(50, 150, 60 * 60, 15 * 3600),
        new SubstrateBuildData(100, 300, 60 * 60, 20 * 3600),
        new SubstrateBuildData(100, 600, 60 * 60, 20 * 3600),
        new SubstrateBuildData(210, 600, 240 * 60, 40 * 3600),
        new SubstrateBuildData(210, 1200, 240 * 60, 40 * 3600),
        new SubstrateBuildData(210, 1500, 300 * 60, 120 * 3600),
        new SubstrateBuildData(600, 1800, 300 * 60, 120 * 3600),
        new SubstrateBuildData(600, 2100, 300 * 60, 120 * 3600),
        new SubstrateBuildData(1200, 2400, 900 * 60, 120 * 3600),
        new SubstrateBuildData(1200, 2700, 900 * 60, 120 * 3600),
        new SubstrateBuildData(1200, 3000, 900 * 60, 120 * 3600),
        new SubstrateBuildData(3000, 6000, 3600 * 60, 600 * 3600),
    };

    /// <summary>
    /// Clamps rather than rejecting bad input. A negative level reads entry 0, and any level of 14
    /// or more reads the last entry, so level 20 returns the same data as level 14.
    /// </summary>
    public static SubstrateBuildData GetSubstrateBuildData(int level)
    {
        // Math.Clamp throws ArgumentException when its maximum is below its minimum, so the table
        // must keep at least one entry or every call fails.
        int index = Math.Clamp(level, 0, substrateBuildData.Length - 1);
        return substrateBuildData[index];
    }

    /// <summary>
    /// Per-prop placement rules. Anchored props name the prop they must be near (anchorId), the
    /// allowed distance (anchorMaxDistance) and a detection range; in every anchored entry the
    /// range exceeds the distance, e.g. 5.0 against 4.0 for the taps. Cold-dependent machines set
    /// needsCold instead, and ChamberComplex also clears usesColdCapacity.
    /// AreaFluidSourceFixFoamLarge and AreaFluidSourceSludge anchor to AreaFluidSourceFixFoamSmall.
    /// </summary>
    public static Dictionary<PropPrototypeId, PropPlacementSettings> propPlacementSettings = new Dictionary<PropPrototypeId, PropPlacementSettings>
    {
        { PropPrototypeId.CriticalDataPanel, new PropPlacementSettings
        {
            anchorId = PropPrototypeId.SubstrateMaker,
            anchorMaxDistance = 25.0f,
            anchorDetectionRange = 30.0f
        } },
        { PropPrototypeId.OutletPipe, new PropPlacementSettings
        {
            anchorId = PropPrototypeId.UnpackerPlatform,
            anchorMaxDistance = Constants.UNPACKER_OUTLET_MAX_DISTANCE,
            anchorDetectionRange = 30.0f
        } },
        { PropPrototypeId.BoosterPipe, new PropPlacementSettings
        {
            anchorId = PropPrototypeId.UnpackerPlatform,
            anchorMaxDistance = Constants.UNPACKER_BOOSTER_MAX_DISTANCE,
            anchorDetectionRange = 30.0f
        } },
        { PropPrototypeId.Decrypter, new PropPlacementSettings
        {
            anchorId = PropPrototypeId.AccessServer,
            anchorMaxDistance = Constants.DECRYPTER_MAX_DISTANCE,
            anchorDetectionRange = Constants.DECRYPTER_MAX_DISTANCE + 4.0f
        } },
        { PropPrototypeId.CauldronComplex, new PropPlacementSettings
        {
            needsCold = true
        } },
        { PropPrototypeId.ChamberComplex, new PropPlacementSettings
        {
            needsCold = true,
            usesColdCapacity = false
        } },
        { PropPrototypeId.BioVat, new PropPlacementSettings
        {
            needsCold = true
        } },
        { PropPrototypeId.AetherTap, new PropPlacementSettings
        {
            anchorId = PropPrototypeId.AreaFluidSourceAether,
            anchorMaxDistance = 4.0f,
            anchorDetectionRange = 5.0f,
            anchorUsesCapacity = true
        } },
        { PropPrototypeId.SparkTap, new PropPlacementSettings
        {
            anchorId = PropPrototypeId.AreaFluidSourceSpark,
            anchorMaxDistance = 4.0f,
            anchorDetectionRange = 5.0f,
            anchorUsesCapacity = true
        } },
        { PropPrototypeId.FixFoamTap, new PropPlacementSettings
        {
            anchorId = PropPrototypeId.AreaFluidSourceFixFoamSmall,
            anchorMaxDistance = 6.0f,
            anchorDetectionRange = 7.0f,
            anchorUsesCapacity = true
        } },
        { PropPrototypeId.AreaFluidSourceFixFoamLarge, new PropPlacementSettings
        {
            anchorId = PropPrototypeId.AreaFluidSourceFixFoamSmall,
            anchorMaxDistance = 4.0f,
            anchorDetectionRange = 5.0f,
            anchorUsesCapacity = true
        } },
        { PropPrototypeId.AreaFluidSourceSludge, new PropPlacementSettings
        {
            anchorId = PropPrototypeId.AreaFluidSourceFixFoamSmall,
            anchorMaxDistance = 4.0f,
            anchorDetectionRange = 5.0f,
            anchorUsesCapacity = true
        } }
    };

    public const int fridgeZoneBaseCapacity = 2;
    public const int fridgeZoneColdBoosterCapacityBonus = 3;

    /// <summary>
    /// Keyed by an area fluid source, each list pairs a research with the extra capacity it grants;
    /// both current lists hold a single +1. AetherTap and SparkTap in propPlacementSettings anchor
    /// to these two sources with anchorUsesCapacity set. For any source not listed here, the
    /// indexer throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<PropPrototypeId, List<(ResearchId researchId, int capacityBonus)>> areaFluidSourceCapacityBonuses = new Dictionary<PropPrototypeId, List<(ResearchId, int)>>
    {
        { PropPrototypeId.AreaFluidSourceAether, new List<(ResearchId, int)> { (ResearchId.AetherHacking, 1) } },
        { PropPrototypeId.AreaFluidSourceSpark, new List<(ResearchId, int)> { (ResearchId.SparkHacking, 1)} },
    };

    /// <summary>
    /// Maps ambient fluid source types to the props that connect as their consumer,
    /// together with the capacity that consumer takes from the source.
    /// </summary>
    public static Dictionary<PropPrototypeId, (PropPrototypeId consumerId, float capacity)> areaFluidSourceFixedConsumers = new Dictionary<PropPrototypeId, (PropPrototypeId, float)>
    {
        { PropPrototypeId.AreaFluidSourceFixFoamSmall, (PropPrototypeId.Locker, 4) },
        { PropPrototypeId.AreaFluidSourceFixFoamLarge, (PropPrototypeId.Locker, 4) },
        { PropPrototypeId.AreaFluidSourceSludge, (PropPrototypeId.Locker, 4) },
        { PropPrototypeId.AreaFluidSourceGlimmer, (PropPrototypeId.Locker, 4) },
        { PropPrototypeId.AreaFluidSourceSocketStation, (PropPrototypeId.Locker, 4) }
    };

    /// <summary>
    /// A float, unlike the integer tick counts elsewhere in this class. The value after it is a
    /// multiplier, not a duration.
    /// </summary>
    public const float coldVignetteRampUpTime = 120.0f;
    public const float coldVignetteRampDownMultiplier = 5.0f;

    /// <summary>
    /// The storage upgrade modifier below is an int while the speed modifier after it is a float,
    /// so arithmetic with the storage modifier stays integral.
    /// </summary>
    public const int consolidatorStorage = 100;
    public const int consolidatorStorageUpgradeMod = 3;

    public const float consolidatorSpeedUpgradeMod = 0.8f;

    /// <summary>
    /// 30 * 60 = 1800 ticks, 30 seconds at 60 ticks per second.
    /// </summary>
    public const int respawnTicksPerScrap = 30 * 60; // 30 seconds

    public const float socketStationBoostSpeedMod = 0.5f;

    /// <summary>
    /// 10 * 3600 = 36000 ticks is 600 seconds, 10 minutes. With sublimatorMaxStored at 5, producing
    /// one slate per interval from empty would reach the cap after 180000 ticks, 50 minutes.
    /// </summary>
    public const int sublimatorTicksPerSlate = 10 * 3600;
    public const int sublimatorMaxStored = 5;

    /// <summary>
    /// 60 * 60 = 3600 ticks is the 60 seconds of the comment, not 60 minutes, even though 3600
    /// serves elsewhere in this class as the per-minute factor.
    /// </summary>
    public const int refreshableAutoCloseTime = 60 * 60; // 60 seconds

    /// <summary>
    /// 2700 ticks at 60 ticks per second.
    /// </summary>
    public const int fabricatorCycleTime = 45 * 60; // 45 seconds

    /// <summary>
    /// Salvage table: for each prop, an ordered array of parts. Each part gives obtainedAmount of
    /// obtainedItem, requires requiredResearchId, and where neededItem is set it names an extra
    /// requirement, always Lance in these entries. Names repeat within a prop, as with
    /// CrateRecycler's six "canister" parts, so array position, not name, tells parts apart.
    /// Summing gives totals: HabPanel3 yields 25 Obtainium from five parts of 5, and CrateRecycler
    /// yields 2 Cluster and 6 Tank.
    /// </summary>
    public static Dictionary<PropPrototypeId, CollectablePartData[]> multiPartCollectableMap = new() {
        {
          PropPrototypeId.ExpansionTerminal, new CollectablePartData[] { //112
            new CollectablePartData {
              // Both ExpansionTerminal parts need MachineModification and together give 10
              // Obtainium and 2 Cluster. The multi-line layout holds the same fields as the
              // one-line entries below.
              name = "top cover",
              obtainedItem = InventoryItemPrototypeId.Obtainium,
              obtainedAmount = 10,
              requiredResearchId = ResearchId.MachineModification
            },
            new CollectablePartData {
              name = "mid cover",
              obtainedItem = InventoryItemPrototypeId.Cluster,
              obtainedAmount = 2,
              requiredResearchId = ResearchId.MachineModification
            }
          }
        },
        { PropPrototypeId.HabPanel1, new CollectablePartData[] { //99
            new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
            new CollectablePartData { name = "terminal", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.Base },
            new CollectablePartData { name = "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }} },
        { PropPrototypeId.PipeIntake, new CollectablePartData[] { //100
            new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
            new CollectablePartData { name = "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }} },
        { PropPrototypeId.HabPanel3, new CollectablePartData[] { //101
            new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
            new CollectablePartData { name = "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
            new CollectablePartData { name = "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
            new CollectablePartData { name = "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
            new CollectablePartData { name = "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }} },
        { PropPrototypeId.FilingComputer, new CollectablePartData[] { //102
            new CollectablePartData { name = "table", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.Base },
            new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
            new CollectablePartData { name = "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }} },
        { PropPrototypeId.FridgeKnob, new CollectablePartData[] { //103
            new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
            new CollectablePartData { name = "broken cell", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Base }} },
        { PropPrototypeId.FridgeCryo, new CollectablePartData[] { //98
            new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
            new CollectablePartData { name = "lock", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
            new CollectablePartData { name = "cell", obtainedItem = InventoryItemPrototypeId.PowerCell, obtainedAmount = 1, requiredResearchId = ResearchId.Base }}  },
        { PropPrototypeId.FridgeDifferential, new CollectablePartData[] { //105
            new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
            new CollectablePartData { name = "pipe cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base }} },
        { PropPrototypeId.BigVat, new CollectablePartData[] { //97
            new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 3, requiredResearchId = ResearchId.Base },
            new CollectablePartData { name = "contents", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 200, requiredResearchId = ResearchId.Base }}  },
        { PropPrototypeId.MorselContainer, new CollectablePartData[] { //94
            new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 5, requiredResearchId = ResearchId.FixtureDeconstruction},
            new CollectablePartData { name = "door", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "suit", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "drill", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "canister", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 1, requiredResearchId = ResearchId.Base }}  },
        { PropPrototypeId.CrateRecycler, new CollectablePartData[] { //93
            new CollectablePartData { name = "crate", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 2, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "canister", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 1, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "canister", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 1, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "canister", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 1, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "canister", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 1, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "canister", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 1, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "canister", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 1, requiredResearchId = ResearchId.Base}} },
        { PropPrototypeId.AutoclavePanel, new CollectablePartData[] { //89
            new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, neededItem = InventoryItemPrototypeId.Lance, requiredResearchId = ResearchId.FixtureDeconstruction},
            new CollectablePartData { name = "panel", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.ConsoleDeconstruction},
            new CollectablePartData { name = "blades", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 2, requiredResearchId = ResearchId.ConsoleDeconstruction}} },
        { PropPrototypeId.ClosedCircuit, new CollectablePartData[] { //90
            new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, neededItem = InventoryItemPrototypeId.Lance, requiredResearchId = ResearchId.FixtureDeconstruction},
            new CollectablePartData { name = "panel", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.ConsoleDeconstruction},
            new CollectablePartData { name = "panel", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.ConsoleDeconstruction},
            new CollectablePartData { name = "blades", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 3, requiredResearchId = ResearchId.ConsoleDeconstruction},
            new CollectablePartData { name = "blades", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 2, requiredResearchId = ResearchId.ConsoleDeconstruction}} },
        { PropPrototypeId.OrbLoader, new CollectablePartData[] { //88
            new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, neededItem = InventoryItemPrototypeId.Lance, requiredResearchId = ResearchId.FixtureDeconstruction},
            new CollectablePartData { name = "orb", obtainedItem = InventoryItemPrototypeId.PowerCell, obtainedAmount = 1, requiredResearchId = ResearchId.OrbProcessing},
            new CollectablePartData { name = "container", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.OrbProcessing},
            new CollectablePartData { name = "controls", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.ConsoleDeconstruction}} },
        { PropPrototypeId.AccessServer, new CollectablePartData[] { //87
            new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 25, neededItem = InventoryItemPrototypeId.Lance, requiredResearchId = ResearchId.FixtureDeconstruction},
            new CollectablePartData { name = "head", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "panel", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.ConsoleDeconstruction},
            new CollectablePartData { name = "cables", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 15, requiredResearchId = ResearchId.ConsoleDeconstruction},
            new CollectablePartData { name = "tank1", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 1, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "tank2", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 1, requiredResearchId = ResearchId.Base}} },
        { PropPrototypeId.CollectableWorkshopTable, new CollectablePartData[] { //86
            new CollectablePartData { name = "table", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "drill", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "drill", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "drill", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "controller", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "canister", obtainedItem = InventoryItemPrototypeId.Tank, obtainedAmount = 2, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "carbine", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 3, requiredResearchId = ResearchId.Base }} },
        { PropPrototypeId.RepairPlatformConsole, new CollectablePartData[] { //76
            new CollectablePartData { name = "body", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 2, requiredResearchId = ResearchId.Nanites}} },
        { PropPrototypeId.RepairPlatformUpgradeBay, new CollectablePartData[] { //75
            new CollectablePartData { name = "body", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 3, requiredResearchId = ResearchId.Nanites}} },
        { PropPrototypeId.SuitRepairStation, new CollectablePartData[] { //77
            new CollectablePartData { name = "body", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 8, requiredResearchId = ResearchId.Nanites},
            new CollectablePartData { name = "power cell", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "chassis", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Nanites},
            new CollectablePartData { name = "engine", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "engine", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "optics", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Base}} },
        { PropPrototypeId.FabricationFortuneCircuits, new CollectablePartData[] { //79
            new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 30, requiredResearchId = ResearchId.MachineModification},
            new CollectablePartData { name = "plate", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.MachineModification},
            new CollectablePartData {
              name = "inner plate",
              obtainedItem = InventoryItemPrototypeId.Obtainium,
              obtainedAmount = 10,
              requiredResearchId = ResearchId.AetherHacking
            },
          }
        },
        { PropPrototypeId.SparkRelay, new CollectablePartData[] { //19
            new CollectablePartData { name = "top cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "bottom cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.SparkHacking}} },
        { PropPrototypeId.FabricationSocketConsole, new CollectablePartData[] { //132
            new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "shard", obtainedItem = InventoryItemPrototypeId.Shard, obtainedAmount = 1, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "board", obtainedItem = InventoryItemPrototypeId.Board, obtainedAmount = 1, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "cluster", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "frame", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, neededItem = InventoryItemPrototypeId.Lance, requiredResearchId = ResearchId.FixtureDeconstruction}} },
        { PropPrototypeId.LightUnit, new CollectablePartData[] { //133
            new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, neededItem = InventoryItemPrototypeId.Lance, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 10, requiredResearchId = ResearchId.FixtureDeconstruction},
            new CollectablePartData { name = "illuminator", obtainedItem = InventoryItemPrototypeId.Illuminator, obtainedAmount = 1, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "illuminator", obtainedItem = InventoryItemPrototypeId.Illuminator, obtainedAmount = 1, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "illuminator", obtainedItem = InventoryItemPrototypeId.Illuminator, obtainedAmount = 1, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "illuminator", obtainedItem = InventoryItemPrototypeId.Illuminator, obtainedAmount = 1, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "illuminator", obtainedItem = InventoryItemPrototypeId.Illuminator, obtainedAmount = 1, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "illuminator", obtainedItem = InventoryItemPrototypeId.Illuminator, obtainedAmount = 1, requiredResearchId = ResearchId.Base}} },
        {PropPrototypeId.CauldronComplex, new CollectablePartData[] { //134
            new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, neededItem = InventoryItemPrototypeId.Lance, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "stock", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 20, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "cluster", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "board", obtainedItem = InventoryItemPrototypeId.Board, obtainedAmount = 1, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "kit", obtainedItem = InventoryItemPrototypeId.Kit, obtainedAmount = 1, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "hull", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.FixtureDeconstruction}} },
        {PropPrototypeId.ChamberComplex, new CollectablePartData[] { //135
            new CollectablePartData { name = "illuminator", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "illuminator", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "board", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "board", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "cluster", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 5, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "cluster", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 5, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "kit", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "frame", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 10, neededItem = InventoryItemPrototypeId.Lance, requiredResearchId = ResearchId.FixtureDeconstruction}} },
        {PropPrototypeId.BioVat, new CollectablePartData[] { //136
            new CollectablePartData { name = "illuminator", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "illuminator", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "board", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "board", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "cluster", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 5, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "cluster", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 5, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "kit", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "frame", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 10, neededItem = InventoryItemPrototypeId.Lance, requiredResearchId = ResearchId.FixtureDeconstruction}} },
        {PropPrototypeId.GoalSink, new CollectablePartData[] { //137
            new CollectablePartData { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, neededItem = InventoryItemPrototypeId.Lance, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "board", obtainedItem = InventoryItemPrototypeId.Board, obtainedAmount = 1, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "illuminator", obtainedItem = InventoryItemPrototypeId.Illuminator, obtainedAmount = 1, requiredResearchId = ResearchId.Base},
            new CollectablePartData { name = "base", obtainedItem = InventoryItemPrototypeId.Cluster, obtainedAmount = 1, requiredResearchId = ResearchId.FixtureDeconstruction}
          }
        }

    };

    /// <summary>
    /// 695569e9-7f9e-4df8-b6c1-2da4ae7d20c8
    /// 0x695569E97f9e4df8B61C2Da4AE7D20C8
    /// This was randomly generated and can differentiate spectators from actual players
    /// </summary>
    public static NetUid spectatorGuid = new NetUid(System.Guid.Parse("695569e9-7f9e-4df8-b6c1-2da4ae7d20c8"));
    /// <summary>
    /// an arbitrary value that is put in place to satisfy the assumption that substratemaker's index is 0.
    /// this player index has no other purpose.
    /// </summary>
    public static int SPECTATOR_PLAYER_INDEX = 31;

    public const long lifeSupportMaxRequiredGoalJuice = 2000000; //no point in getting more than this
    /// <summary>
    /// The three time values are ordered initial &lt; first threshold &lt; maximum: 2.592e+6 &lt;
    /// 3.1536e+9 &lt; 1.26144e+10. The maximum is exactly four times the first threshold.
    /// </summary>
    public const double lifeSupportMaxPossibleTime = 1.26144e+10;
    public const double lifeSupportInitialTimeRemaining = 2.592e+6;
    public const double lifeSupportFirstThresholdTime = 3.1536e+9;

    /// <summary>
    /// These are bit masks, not layer indices: each is 1 shifted by the Unity layer number, ready
    /// for the layerMask parameter of Physics queries. GameObject.layer takes the index instead, so
    /// passing LAYER_PLAYER (value 8) there would select layer 8, not layer 3.
    /// </summary>
    public const int LAYER_DEFAULT        = 1 << 0;
    public const int LAYER_TRANSPARENT_FX = 1 << 1;
    public const int LAYER_IGNORE_RAYCAST = 1 << 2;
    public const int LAYER_PLAYER         = 1 << 3;
    public const int LAYER_WATER          = 1 << 4;
    public const int LAYER_UI             = 1 << 5;
    public const int LAYER_TERRAIN        = 1 << 6;
    public const int LAYER_ATTACHSURFACE  = 1 << 7;
    public const int LAYER_PIPE_END       = 1 << 8;
    public const int LAYER_HOLOGRAM       = 1 << 9;
    public const int LAYER_FURNITURE      = 1 << 10;
    public const int LAYER_PIPE_ATTACH_ONLY = 1 << 11;
    public const int LAYER_PLAYER_BLOCKING_ONLY = 1 << 12;
    public const int LAYER_UNUSED = 1 << 13;
    public const int LAYER_INTERACTION_ONLY    = 1 << 14;
    /// <summary>
    /// The highest named flag is bit 15. Layers 16 to 31 have no named mask here but are still set
    /// in LAYER_ALL and in the two exclusion masks below.
    /// </summary>
    public const int LAYER_LEVEL_CHUNK       = 1 << 15;

    /// <summary>
    /// -1 has all 32 bits set in two's complement, so this mask selects every layer.
    /// </summary>
    public const int LAYER_ALL            = -1;
    /// <summary>
    /// Every layer except Default, PlayerBlockingOnly and InteractionOnly: -1 &amp; ~(1 | 4096 |
    /// 16384) = ~20481 = -20482. Bits 0, 12 and 14 are clear, and all others, including layers 16
    /// to 31, stay set.
    /// </summary>
    public const int LAYER_NORMAL_COLLISION = -1 & ~(LAYER_DEFAULT | LAYER_PLAYER_BLOCKING_ONLY | LAYER_INTERACTION_ONLY);
    /// <summary>
    /// Clears only Default and IgnoreRaycast: ~(1 | 4) = -6. Every other layer stays selected,
    /// including InteractionOnly, which LAYER_NORMAL_COLLISION excludes.
    /// </summary>
    public const int LAYER_INTERACTION_RAYCAST = -1 & ~(LAYER_DEFAULT | LAYER_IGNORE_RAYCAST);

    // Player Name Validation Constants
    public const int MAX_PLAYER_NAME_LENGTH_UTF8_BYTES = 63;

    // Maximum number of players allowed in a multiplayer session (local + remote combined)
    public const int MAX_PLAYER_COUNT = 32;

    // Player Height Constants
    public const float PLAYER_STAND_HEIGHT = 2.2f;
    /// <summary>
    /// Exactly half of PLAYER_STAND_HEIGHT: 2.2 / 2 = 1.1.
    /// </summary>
    public const float PLAYER_CROUCH_HEIGHT = 1.1f;

    // Save File Version - increment when PlayerHandle or Snapshot structure changes
    public const int saveVersion = 5;
    /// <summary>
    /// One below saveVersion. The two are separate constants, so raising saveVersion leaves this
    /// value unchanged unless it is edited too.
    /// </summary>
    public const int migratableSaveVersion = 4;

    // Multiplayer authentication key length (in bytes)
    public const int MULTIPLAYER_AUTH_KEY_LENGTH = 32;

    // Path Helper Methods
    public static string profileFolder => Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Application.isEditor ? "PipeGameInEditor" : "PipeGame");
    /// <summary>
    /// Expression-bodied, so each read rebuilds the path from profileFolder, which queries
    /// MyDocuments and Application.isEditor again; the editor and a built player therefore get
    /// separate profile folders. Path.Join only combines strings and creates no directory, so
    /// callers must create it before writing into it.
    /// </summary>
    public static string saveGameFolder => Path.Join(profileFolder, "Saves");
    /// <summary>
    /// Same pattern as saveGameFolder: recomputed on each read, with a Replays subfolder under the
    /// current profile folder.
    /// </summary>
    public static string replaysFolder => Path.Join(profileFolder, "Replays");
    /// <summary>
    /// Screenshots go under the same per-run profile folder, so editor and player screenshots stay
    /// apart.
    /// </summary>
    public static string screenshotsFolder => Path.Join(profileFolder, "Screenshots");
}
