using System.Runtime.InteropServices;

/// <summary>
/// All of the world's state that isn't in the allocators. Unmanaged and stored raw in saves and world snapshots
/// (LoadGamePanel reads <c>currentTick</c> and <c>pipeMetres</c> straight from the bytes), so a layout change is a
/// save version bump. currentTick sits at offset 8.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct WorldData
{
    /// <summary> The node graph changed; NodeLogic.updateIfNeeded clears it. </summary>
    public bool dirty;
    /// <summary>
    /// The three flags fill bytes 0..2, and padding aligns the ulong, putting currentTick at 8.
    /// Fields added here must stay within those 8 bytes.
    /// </summary>
    public bool unpackerDirty;
    public bool decrypterDirty;
    /// <summary> 60 per second. </summary>
    public ulong currentTick;
    /// <summary> Written before each save, for the load panel. </summary>
    public int pipeMetres;
    public ulong humansWasted;
    public GoalData goalData;
    public Inventory inventory;
    public ResearchData researchData;
    public ResearchNodesBuilt researchNodesBuilt;
    public const int SECTOR_COUNT = 8;
    /// <summary>
    /// One byte per sector, so a level must fit in 0..255; the setter holds access levels to 0..7.
    /// </summary>
    private fixed byte _sectorAccessLevels[SECTOR_COUNT];
    private fixed byte _highestOpenedDoorAccessLevels[SECTOR_COUNT];
    public PlayerDataList players;

    /// <summary>
    /// Out-of-range sectors read as 0, while the setters assert instead.
    /// </summary>
    public int getSectorAccessLevel(SectorId sector)
    {
        if (sector < 0 || (int)sector >= SECTOR_COUNT) return 0;
        return _sectorAccessLevels[(int)sector];
    }

    public void setSectorAccessLevel(SectorId sector, int level)
    {
        SUtil.ReleaseAssert(sector >= 0 && (int)sector < SECTOR_COUNT && level >= 0 && level <= 7, "bad sector access level");
        _sectorAccessLevels[(int)sector] = (byte)level;
    }

    public int getHighestOpenedDoorAccessLevel(SectorId sector)
    {
        if (sector < 0 || (int)sector >= SECTOR_COUNT) return 0;
        return _highestOpenedDoorAccessLevels[(int)sector];
    }

    public void setHighestOpenedDoorAccessLevel(SectorId sector, int level)
    {
        SUtil.ReleaseAssert(sector >= 0 && (int)sector < SECTOR_COUNT && level >= 0 && level <= 255, "bad door access level");
        _highestOpenedDoorAccessLevels[(int)sector] = (byte)level;
    }
}

/// <summary> Progress of the game's goals (substrate research points, life support, quest stage) and the debug cheats. </summary>
[StructLayout(LayoutKind.Sequential)]
public struct GoalData
{
    /// <summary> 0..1000; a substrate can be claimed at 1000. </summary>
    public float researchPointsProduced;
    public int substratesClaimed;
    public int mainQuestStage;
    public double lifeSupportPointsRemaining;
    public bool debugAccessCheat;
    public bool debugTechCheat;
    public bool decontaminationOverridden;
    public bool hasBeenToOverlook;
    public bool hasBeenToSubstrateMaker;
}

/// <summary>
/// The shared inventory: a count and a "seen" flag per item. An item is seen once the players have held it;
/// the HUD lists only seen items.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct Inventory
{
    public const int SIZE = 34;
    private fixed int _counts[SIZE];
    /// <summary>
    /// One bit per item id; ids are below SIZE (34), so they fit in a ulong.
    /// </summary>
    private ulong _seen;

    private static bool valid(InventoryItemPrototypeId id) => id != InventoryItemPrototypeId.None && (int)id < SIZE;

    public int getCount(InventoryItemPrototypeId id)
    {
        return valid(id) ? _counts[(int)id] : 0;
    }

    /// <summary>
    /// A positive count marks the item seen; dropping back to 0 leaves it seen.
    /// </summary>
    public void setCount(InventoryItemPrototypeId id, int count)
    {
        if (!valid(id)) return;
        _counts[(int)id] = count;
        if (count > 0) setSeen(id, true);
    }

    /// <summary>
    /// delta may be negative. It goes through setCount, so seen follows the same rule.
    /// </summary>
    public void adjustCount(InventoryItemPrototypeId id, int delta)
    {
        if (!valid(id)) return;
        setCount(id, _counts[(int)id] + delta);
    }

    public bool getSeen(InventoryItemPrototypeId id)
    {
        return valid(id) && (_seen & (1ul << (int)id)) != 0;
    }

    public void setSeen(InventoryItemPrototypeId id, bool seen)
    {
        if (!valid(id)) return;
        if (seen) _seen |= 1ul << (int)id;
        else _seen &= ~(1ul << (int)id);
    }
}

/// <summary>
/// Which research is unlocked, as a bitset. Base and None (no research needed) are always unlocked; with the tech
/// cheat on (copied from GoalData by World.update) everything is.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ResearchData
{
    /// <summary>
    /// One bit per id. 1ul &lt;&lt; id only uses the low 6 bits of id, so ResearchId.MAX_VALUE has
    /// to stay at or below 64.
    /// </summary>
    private ulong _unlocked;
    /// <summary>
    /// Saved with the rest, but World.update and World.load overwrite it from
    /// GoalData.debugTechCheat.
    /// </summary>
    private bool _allUnlockedCheat;

    public bool getUnlocked(ResearchId id)
    {
        if (id == ResearchId.Base || id == ResearchId.None) return true; // None: no research needed
        if (id >= ResearchId.MAX_VALUE) return false;
        return _allUnlockedCheat || (_unlocked & (1ul << (int)id)) != 0;
    }

    public void setUnlocked(ResearchId id, bool unlocked)
    {
        SUtil.ReleaseAssert(id < ResearchId.MAX_VALUE, "bad research id");
        if (unlocked) _unlocked |= 1ul << (int)id;
        else _unlocked &= ~(1ul << (int)id);
    }

    public void setAllUnlockedCheat(bool on)
    {
        _allUnlockedCheat = on;
    }
}

/// <summary> Which research has a Research Node built for it (one node per research). </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ResearchNodesBuilt
{
    private ulong _built;

    public bool getNodeBuilt(ResearchId id)
    {
        // Ids at or past MAX_VALUE read as not built.
        return id < ResearchId.MAX_VALUE && (_built & (1ul << (int)id)) != 0;
    }

    public void setNodeBuilt(ResearchId id, bool built)
    {
        SUtil.ReleaseAssert(id < ResearchId.MAX_VALUE, "bad research id");
        if (built) _built |= 1ul << (int)id;
        else _built &= ~(1ul << (int)id);
    }
}
