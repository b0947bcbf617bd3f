/// <summary>
/// Per-prop state for an access server: its sector, last effort and cycle length, next level-up
/// tick, and collected flags for up to eight parts.
/// </summary>
public struct AccessServerExtraData
{
    public SectorId sector;
    public int lastEffort;
    public int lastCycleLength;
    public ulong nextLevelUpTick;
    private byte _partFlags;
    public bool getCollected(int i) => Bit.get(_partFlags, i);
    public void setCollected(int i, bool val) => Bit.set(ref _partFlags, i, val);
}

/// <summary>
/// Holds only the per-part collected flags, one bit each, so part indices run 0 to 7.
/// </summary>
public struct MultiPartCollectableExtraData
{
    private byte _partFlags;
    public bool getCollected(int i) => Bit.get(_partFlags, i);
    public void setCollected(int i, bool val) => Bit.set(ref _partFlags, i, val);
}
