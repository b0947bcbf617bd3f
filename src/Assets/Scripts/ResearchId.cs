/// <summary>
/// Every research. None means "no research"; Base is the research every game starts with (always unlocked).
/// Stored as a bitset in ResearchData, so every value is below 64. MAX_VALUE is a sentinel.
/// </summary>
public enum ResearchId : byte
{
    /// <summary>
    /// Zero is None, so a zeroed or default value means no research.
    /// </summary>
    None = 0,
    Base,
    Keysmith,
    OverrideModules,
    DisintegrationTool,
    PipeEnlargement,
    LogisticsHacking,
    PowerCellManufacture,
    LatticeUpgrades,
    BoostGeneration,
    Lights,
    Platforms,
    OrganicsProcessing,
    Nanites,
    FixFoamHarvesting,
    TemperatureSplitting,
    OrganicSynthesis,
    AetherHacking,
    SparkHacking,
    CanisterRecycling,
    OrbProcessing,
    ElectronicsRecycling,
    ConsoleDeconstruction,
    MachineModification,
    VentDeconstruction,
    FixtureDeconstruction,

    /// <summary>
    /// Values are implicit, so inserting one mid-list renumbers every later value and moves its bit
    /// in the stored set. MAX_VALUE stays last and must stay below 64.
    /// </summary>
    MAX_VALUE,
}
