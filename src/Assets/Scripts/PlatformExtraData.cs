/*
 * Extra data layouts for platforms, doors and slot crafters. Booleans are packed into bytes
 * through Bit, and a door checks access against the world's level for its sector.
 */
using UnityEngine;

public struct PlatformExtraData
{
    public PropHandle next;
    public PropHandle previous;
    private byte _flags;

    public bool grounded { get => Bit.get(_flags, 0); set => Bit.set(ref _flags, 0, value); }
    public bool nextInMiddle { get => Bit.get(_flags, 1); set => Bit.set(ref _flags, 1, value); }
}

public struct DoorExtraData
{
    public int accessLevel;
    public InventoryItemPrototypeId requiredItem;
    public SectorId sector;
    public bool doorOpen;
    public bool opensDirectly => !panel1Active && !panel2Active;
    public bool panel1Active;
    public bool panel2Active;
    public Vec3f panel1Pos;
    public Vec3f panel2Pos;
    public Vec3f panel1Rot;
    public Vec3f panel2Rot;
    public bool hasSufficientAccess(World world)
    {
        // Passes if the door has no sector, needs level 0 or less, or the sector's level reaches
        // the requirement; e.g. needing 3 fails at level 2 and passes at 3.
        return sector == SectorId.None || accessLevel <= 0 || !(world.getSectorAccessLevel(sector) < accessLevel);
    }
}

public struct SlotCrafterExtraData
{
    public ulong nextMakeTick;
    public int recipe;
    public int slotCount;
    /// <summary>
    /// One bit per slot, so slot indices run 0 to 7.
    /// </summary>
    private byte _inputFlags;
    private byte _outputFlags;

    public bool getInput(int i) => Bit.get(_inputFlags, i);
    public void setInput(int i, bool val) => Bit.set(ref _inputFlags, i, val);

    public bool getOutput(int i) => Bit.get(_outputFlags, i);
    public void setOutput(int i, bool val) => Bit.set(ref _outputFlags, i, val);
}
