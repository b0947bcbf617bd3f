/// <summary> The ship's sectors, in the order of <c>Constants.sectorNames</c>. None = no sector. </summary>
public enum SectorId : sbyte
{
    /// <summary>
    /// 0 is Maintenance, so a zeroed or default SectorId means Maintenance, not None.
    /// </summary>
    None = -1,
    Maintenance = 0,
    Cryogenics = 1,
    Registry = 2,
    Fabrication = 3,
    Storage = 4,
    LifeSupport = 5,
    Nexus = 6,
    Drives = 7,
}
