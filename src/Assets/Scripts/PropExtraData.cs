/*
 * Holds a prop's extra data union and most of its per-kind structs. Callers choose the member from
 * the prop's prototype; for example, ConnectionPoint reads passthrough only for a pass-through
 * pipe. Reading any other member reinterprets the same bytes, and writing one member overwrites
 * the start of every other. The union is as large as its largest member.
 */
using System.Runtime.InteropServices;

/// <summary>
/// Per-kind data of a prop (<c>Prop.data</c>): one member per kind of prop, all over the same bytes.
/// Part of the raw save image, so a layout change here is a save version bump.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
public struct PropExtraData
{
    [FieldOffset(0)] public AccessServerExtraData accessServer;
    [FieldOffset(0)] public MultiPartCollectableExtraData multiPart;
    [FieldOffset(0)] public PlatformExtraData platform;
    [FieldOffset(0)] public DoorExtraData door;
    [FieldOffset(0)] public SlotCrafterExtraData slotCrafter;
    [FieldOffset(0)] public RefreshableItemExtraData refreshable;
    [FieldOffset(0)] public UnpackerPlatformExtraData unpackerPlatform;
    [FieldOffset(0)] public UnpackerOutletExtraData unpackerOutlet;
    [FieldOffset(0)] public ItemMakerExtraData itemMaker;
    [FieldOffset(0)] public CollectableExtraData collectable;
    [FieldOffset(0)] public JunkExtraData junk;
    [FieldOffset(0)] public ResearchNodeExtraData researchNode;
    [FieldOffset(0)] public DataPanelExtraData dataPanel;
    [FieldOffset(0)] public WorkshopExtraData workshop;
    [FieldOffset(0)] public StackableExtraData stackable;
    [FieldOffset(0)] public TelepadExtraData telepad;
    [FieldOffset(0)] public PassthroughExtraData passthrough;
    [FieldOffset(0)] public FridgeZoneExtraData fridgeZone;
    [FieldOffset(0)] public AreaFluidSourceExtraData areaFluidSource;
}

public struct UnpackerPlatformExtraData
{
    public ulong nextUnpackTick;
    public bool cycleRunning;
    public int lastEffort;
    public int lastCycleLength;
    public int resourcesStored;
    /// <summary>
    /// Two separate idle reasons, so both can be set at once.
    /// </summary>
    public bool idleNoOutlet;
    public bool idleNoCrates;
}

public struct UnpackerOutletExtraData
{
    public int maxStored;
    public int currentStored;
}

/// <summary> Consolidator and Sublimator: items made over time and stored until collected. </summary>
public struct ItemMakerExtraData
{
    public ulong nextMakeTick;
    public int maxStored;
    public int storedCount;
    public int connectionCount;
    public int inputCount;
    public int maxInput;
}

public struct CollectableExtraData
{
    public InventoryItemPrototypeId givenItem;
    public int amount;
    public ResearchId requiredId;
    public SectorId sector;
}

public struct JunkExtraData
{
    public InventoryItemPrototypeId givenItem;
    public InventoryItemPrototypeId neededItem;
    public int meshIndex;
}

public struct ResearchNodeExtraData
{
    public ResearchId researchId;
}

public struct DataPanelExtraData
{
    public ResearchId researchId1;
    public ResearchId researchId2;
    public ResearchId researchId3;
}

public struct WorkshopExtraData
{
    public PropPrototypeId builtHere1;
    public PropPrototypeId builtHere2;
}

public struct StackableExtraData
{
    /// <summary>
    /// Byte fields, so stack sizes range from 0 to 255.
    /// </summary>
    public byte stackSize;
    public byte maxStackSize;
}

public struct TelepadExtraData
{
    public int group;
}

public struct PassthroughExtraData
{
    /// <summary>
    /// The far end of a pass-through pipe; ConnectionPoint uses these for the node at index 1
    /// instead of the prototype offset and direction.
    /// </summary>
    public Vec3f farPos;
    public Vec3f farForward;
}

public struct FridgeZoneExtraData
{
    /// <summary>
    /// An oriented box: centre in world space, rotation, and half sizes, so each full side is twice
    /// its half extent.
    /// </summary>
    public Vec3f worldCenter;
    public Vec3f boxRotation;
    public Vec3f halfExtents;
    public int capacityBonus;
}

public struct AreaFluidSourceExtraData
{
    public int baseCapacity;
}
