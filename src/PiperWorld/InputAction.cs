/*
 * Each player input is packed into one fixed-size value. InputAction carries the type tag, a
 * sequence number and allocator data, and InputActionData holds the payload as a union whose
 * members all start at byte 0. The tag selects which union member is meaningful. Writing one
 * member overwrites the bytes of all the others, so a reader must switch on type before touching
 * data.
 */
using System.Runtime.InteropServices;

// The order is part of the replay format: append new types at the end.
public enum InputActionType : byte
{
    /// <summary>
    /// Nil is value 0, so a zeroed or default InputAction reads as Nil with no payload.
    /// </summary>
    Nil,
    PlaceProp,
    PlacePropUsingItem,
    PlacePropWithCost,
    PlaceResearchNode,
    RemovePropWithCraftCostRefund,
    DeleteProp,
    MoveProp,
    SlotCrafterChangeRecipe,
    SlotCrafterSlotInteraction,
    SlotCrafterSuperSlotInteraction,
    PlacePipe,
    DisconnectPipe,
    PlacePlatform,
    DeletePlatform,
    SetPropUpgradeSlot,
    CollectMakerOutput,
    InsertMakerInput,
    BuyItem,
    CollectCollectable,
    CollectPart,
    Disintegrate,
    CollectSubstrate,
    CycleGoalSinkInput,
    RequestFish,
    OpenDoor,
    PropToStack,
    PropFromStack,
    StackToStack,
    CollectUnpackerOutlet,
    Respawn,
}

// Written raw (80 bytes) into replays and client packets: type@0, sequenceNumber@4, allocatorData@8, data@24.
public struct InputAction
{
    /// <summary>
    /// Stored in a single byte, since InputActionType is declared with a byte base type.
    /// </summary>
    public InputActionType type;
    public int sequenceNumber;
    public AllocatorContextData allocatorData;
    public InputActionData data;
}

/// <summary>
/// With every field at offset 0, this struct is as large as its biggest payload type. Adding a
/// payload larger than the current largest therefore grows InputActionData, and InputAction with
/// it.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
public struct InputActionData
{
    /// <summary>
    /// Each member is named after the InputActionType value whose payload it holds. A new action
    /// type needs its enum value appended and a matching member added here.
    /// </summary>
    [FieldOffset(0)] public PlacePropData placeProp;
    [FieldOffset(0)] public PlacePropUsingItemData placePropUsingItem;
    [FieldOffset(0)] public PlacePropWithCostData placePropWithCost;
    [FieldOffset(0)] public PlaceResearchNodeData placeResearchNode;
    [FieldOffset(0)] public RemovePropWithCraftCostRefundData removePropWithCraftCostRefund;
    [FieldOffset(0)] public DeletePropData deleteProp;
    [FieldOffset(0)] public MovePropData moveProp;
    [FieldOffset(0)] public SlotCrafterChangeRecipeData slotCrafterChangeRecipe;
    [FieldOffset(0)] public SlotCrafterSlotInteractionData slotCrafterSlotInteraction;
    [FieldOffset(0)] public SlotCrafterSuperSlotInteractionData slotCrafterSuperSlotInteraction;
    [FieldOffset(0)] public PlacePipeData placePipe;
    [FieldOffset(0)] public DisconnectPipeData disconnectPipe;
    [FieldOffset(0)] public PlacePlatformData placePlatform;
    [FieldOffset(0)] public DeletePlatformData deletePlatform;
    [FieldOffset(0)] public SetPropUpgradeSlotData setPropUpgradeSlot;
    [FieldOffset(0)] public CollectMakerOutputData collectMakerOutput;
    [FieldOffset(0)] public InsertMakerInputData insertMakerInput;
    [FieldOffset(0)] public BuyItemData buyItem;
    [FieldOffset(0)] public CollectCollectableData collectCollectable;
    [FieldOffset(0)] public CollectPartData collectPart;
    [FieldOffset(0)] public DisintegrateData disintegrate;
    [FieldOffset(0)] public CollectSubstrateData collectSubstrate;
    [FieldOffset(0)] public CycleGoalSinkInputData cycleGoalSinkInput;
    [FieldOffset(0)] public RequestFishData requestFish;
    [FieldOffset(0)] public OpenDoorData openDoor;
    [FieldOffset(0)] public PropToStackData propToStack;
    [FieldOffset(0)] public PropFromStackData propFromStack;
    [FieldOffset(0)] public StackToStackData stackToStack;
    [FieldOffset(0)] public CollectUnpackerOutletData collectUnpackerOutlet;
    [FieldOffset(0)] public RespawnData respawn;
}
