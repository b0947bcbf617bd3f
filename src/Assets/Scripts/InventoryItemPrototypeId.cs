/// <summary>
/// Every inventory item; <c>InventoryItemPrototypes</c> is indexed by it (ids below 34).
/// MAX_VALUE is a sentinel past the table, skipped by whoever lists the values.
/// </summary>
public enum InventoryItemPrototypeId : byte
{
    None = 0,
    Obtainium,
    Platform,
    LightUnit,
    GreenSlate,
    Tank,
    Cluster,
    Board,
    Socket,
    OverrideModule,
    HackSpike,
    PowerCell,
    Lance,
    DisintegratorCharge,
    PlasmaCell,
    Substrate,
    Kit,
    Lattice,
    Slate,
    Shard,
    Illuminator,
    Orb,
    CarbineMagazine,
    LeverUnlit,
    LogOfLight,
    LogOfMagnetism,
    LogOfMotion,
    LogOfNature,

    /// <summary>
    /// Pinned at 34 rather than following LogOfNature (27), so ids 28 to 33 have no name. The byte
    /// base caps any value at 255.
    /// </summary>
    MAX_VALUE = 34,
}
