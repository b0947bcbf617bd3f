/*
 * Defines the payload structs for player input actions. Each one converts implicitly to an
 * InputAction by setting the InputActionType and the InputActionData field that share its name.
 * Props are referred to by a PropNetworkIdentifier rather than by pointer: a prototype id plus a
 * position, which tryGet matches against the world's allocated props. NodeNetworkIdentifier and
 * ConnectionPointNetworkIdentifier stack an index within the owner on top of that. They resolve
 * outward-in: first the prop, then the node, then the connection point. Pipe and platform
 * endpoints use explicit-layout unions, so one field holds either a reference to an existing
 * object or a free position, and a bool says which one is meaningful.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public struct CollectPartData
{
    /// <summary>
    /// Every payload struct below repeats this pattern. The action type and the InputActionData
    /// field must name the same action, so adding a new action means adding both an enum value and
    /// a data field.
    /// </summary>
    public static implicit operator InputAction(CollectPartData data)
    {
        return new InputAction { type = InputActionType.CollectPart, data = new InputActionData { collectPart = data } };
    }

    /// <summary>
    /// Identifies the target prop by prototype and position, not by pointer, so it has to be
    /// resolved with tryGet against the world before use.
    /// </summary>
    public PropNetworkIdentifier prop;
    public int partIndex;
}
/// <summary>
/// Has no fields, so converting it carries only the RequestFish type. The data member is set to an
/// otherwise default value.
/// </summary>
public struct RequestFishData
{
    public static implicit operator InputAction(RequestFishData data)
    {
        return new InputAction { type = InputActionType.RequestFish, data = new InputActionData { requestFish = data } };
    }
}

public struct SlotCrafterChangeRecipeData
{
    public static implicit operator InputAction(SlotCrafterChangeRecipeData data)
    {
        return new InputAction
        {
            type = InputActionType.SlotCrafterChangeRecipe,
            data = new InputActionData { slotCrafterChangeRecipe = data }
        };
    }

    public PropNetworkIdentifier prop;
    public int recipe;
}

public struct SlotCrafterSlotInteractionData
{
    public static implicit operator InputAction(SlotCrafterSlotInteractionData data)
    {
        return new InputAction
        {
            type = InputActionType.SlotCrafterSlotInteraction,
            data = new InputActionData { slotCrafterSlotInteraction = data }
        };
    }

    public PropNetworkIdentifier prop;
    public int slotIndex;
}

public struct SlotCrafterSuperSlotInteractionData
{
    public static implicit operator InputAction(SlotCrafterSuperSlotInteractionData data)
    {
        return new InputAction
        {
            type = InputActionType.SlotCrafterSuperSlotInteraction,
            data = new InputActionData { slotCrafterSuperSlotInteraction = data }
        };
    }

    public PropNetworkIdentifier prop;
}


/// <summary>
/// PlacePropData, PlacePropUsingItemData and PlacePropWithCostData have identical fields. Only the
/// action type they convert to tells their handling apart.
/// </summary>
public struct PlacePropData
{
    public static implicit operator InputAction(PlacePropData data)
    {
        return new InputAction { type = InputActionType.PlaceProp, data = new InputActionData { placeProp = data } };
    }

    public PropPrototypeId propPrototypeId;
    public Vec3f position;
    public Vec3f eulerRotation;
}

public struct PlacePropUsingItemData
{
    public static implicit operator InputAction(PlacePropUsingItemData data)
    {
        return new InputAction
            { type = InputActionType.PlacePropUsingItem, data = new InputActionData { placePropUsingItem = data } };
    }

    public PropPrototypeId propPrototypeId;
    public Vec3f position;
    public Vec3f eulerRotation;
}

public struct BuyItemData
{
    public static implicit operator InputAction(BuyItemData data)
    {
        return new InputAction { type = InputActionType.BuyItem, data = new InputActionData { buyItem = data } };
    }

    public InventoryItemPrototypeId itemToBuy;
}

public struct PlacePropWithCostData
{
    public static implicit operator InputAction(PlacePropWithCostData data)
    {
        return new InputAction
            { type = InputActionType.PlacePropWithCost, data = new InputActionData { placePropWithCost = data } };
    }

    public PropPrototypeId propPrototypeId;
    public Vec3f position;
    public Vec3f eulerRotation;
}

public struct RemovePropWithCraftCostRefundData
{
    public static implicit operator InputAction(RemovePropWithCraftCostRefundData data)
    {
        return new InputAction
        {
            type = InputActionType.RemovePropWithCraftCostRefund,
            data = new InputActionData { removePropWithCraftCostRefund = data }
        };
    }

    public PropNetworkIdentifier prop;
}


/// <summary>
/// The maker and collectable payloads each carry just the target prop. The action type decides what
/// is done with it.
/// </summary>
public struct CollectMakerOutputData
{
    public static implicit operator InputAction(CollectMakerOutputData data)
    {
        return new InputAction
            { type = InputActionType.CollectMakerOutput, data = new InputActionData { collectMakerOutput = data } };
    }

    public PropNetworkIdentifier prop;
}

public struct InsertMakerInputData
{
    public static implicit operator InputAction(InsertMakerInputData data)
    {
        return new InputAction
            { type = InputActionType.InsertMakerInput, data = new InputActionData { insertMakerInput = data } };
    }

    public PropNetworkIdentifier prop;
}
public struct CollectCollectableData
{
    public static implicit operator InputAction(CollectCollectableData data)
    {
        return new InputAction
            { type = InputActionType.CollectCollectable, data = new InputActionData { collectCollectable = data } };
    }

    public PropNetworkIdentifier prop;
}

/// <summary>
/// Stores enough to find the same prop again without a pointer: its prototype id and its exact
/// position. Two props of the same prototype at the same position cannot be told apart.
/// </summary>
public unsafe struct PropNetworkIdentifier
{
    public PropNetworkIdentifier(Prop* prop)
    {
        // A null prop becomes a sentinel pair: PropPrototypeId.None with Vec3f.INVALID. This lets
        // callers build an identifier even when nothing is selected.
        if (prop == null)
        {
            propPrototypeId = PropPrototypeId.None;
            position = Vec3f.INVALID;
            return;
        }

        propPrototypeId = prop->prototypeId;
        position = prop->position;
    }

    public PropNetworkIdentifier(PropBehaviour prop)
    {
        if (prop == null)
        {
            propPrototypeId = PropPrototypeId.None;
            position = Vec3f.INVALID;
            return;
        }

        propPrototypeId = prop.PropPrototypeId;
        // The transform position is converted to Vec3f here. tryGet compares positions with
        // Equals, so this only resolves if the conversion yields exactly the prop's stored
        // position.
        position = (Vec3f)prop.transform.position;
    }

    /// <summary>
    /// Scans every slab slot linearly and returns the first allocated prop whose prototype and
    /// position both match, or null if none does. Cost grows with the slab size. If a prop's
    /// position changes, any identifier taken earlier stops matching it.
    /// </summary>
    public readonly Prop* tryGet(World world)
    {
        for (var i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);

            // The allocated check comes first, so freed slots whose leftover data still holds a
            // matching prototype and position are skipped.
            if (prop->slabHeader.allocated && prop->prototypeId == propPrototypeId &&
                prop->position.Equals(position))
            {
                return prop;
            }
        }

        return null;
    }

    public PropPrototypeId propPrototypeId;
    public Vec3f position;
}

/// <summary>
/// Names a node as its owner prop's identifier plus the node's indexInOwner within that prop.
/// </summary>
public unsafe struct NodeNetworkIdentifier
{
    public NodeNetworkIdentifier(World world, Node* node)
    {
        // A null node yields a null-prop identifier and nodeIndex -1.
        if (node == null)
        {
            propNetworkIdentifier = new PropNetworkIdentifier((Prop*)null);
            nodeIndex = -1;
            return;
        }

        // Gets the owning prop through world.get, so the stored identity is the prop's. The node
        // is found again later through its index.
        var owner = world.get(node->owner);
        propNetworkIdentifier = new PropNetworkIdentifier(owner);
        nodeIndex = node->indexInOwner;
    }

    /// <summary>
    /// Resolves the prop first and returns null if it is gone. Otherwise it fetches the node at
    /// nodeIndex through world.tryGet.
    /// </summary>
    public Node* tryGet(World world)
    {
        var propData = propNetworkIdentifier.tryGet(world);
        if (propData == null)
        {
            return null;
        }

        return world.tryGet(propData->getNode(nodeIndex));
    }

    public PropNetworkIdentifier propNetworkIdentifier;
    public int nodeIndex;
}

public struct PlacePipeData
{
    public static implicit operator InputAction(PlacePipeData data)
    {
        return new InputAction { type = InputActionType.PlacePipe, data = new InputActionData { placePipe = data } };
    }

    /// <summary>
    /// Each end is either an existing connection point or a free position; see
    /// PipeTargetNetworkIdentifier.
    /// </summary>
    public PipeTargetNetworkIdentifier from;
    public PipeTargetNetworkIdentifier to;
}

public struct DisconnectPipeData
{
    public static implicit operator InputAction(DisconnectPipeData data)
    {
        return new InputAction
            { type = InputActionType.DisconnectPipe, data = new InputActionData { disconnectPipe = data } };
    }

    public ConnectionPointNetworkIdentifier point;
}

public struct DeletePropData
{
    public static implicit operator InputAction(DeletePropData data)
    {
        return new InputAction { type = InputActionType.DeleteProp, data = new InputActionData { deleteProp = data } };
    }

    public PropNetworkIdentifier prop;
}

public struct MovePropData
{
    public static implicit operator InputAction(MovePropData data)
    {
        return new InputAction { type = InputActionType.MoveProp, data = new InputActionData { moveProp = data } };
    }

    public PropNetworkIdentifier prop;
    public Vec3f position;
    public Vec3f eulerRotation;
}

public struct PlaceResearchNodeData
{
    public static implicit operator InputAction(PlaceResearchNodeData data)
    {
        return new InputAction
            { type = InputActionType.PlaceResearchNode, data = new InputActionData { placeResearchNode = data } };
    }

    public PropPrototypeId propPrototypeId;
    public Vec3f position;
    public Vec3f eulerRotation;
    /// <summary>
    /// Besides the placement fields shared with PlacePropData, this carries the research the node
    /// is tied to.
    /// </summary>
    public ResearchId researchId;
}

public struct PlacePlatformData
{
    public static implicit operator InputAction(PlacePlatformData data)
    {
        return new InputAction
            { type = InputActionType.PlacePlatform, data = new InputActionData { placePlatform = data } };
    }

    /// <summary>
    /// Each end is either an existing platform prop or a free position, with a grounded flag.
    /// </summary>
    public PlatformPointNetworkIdentifier source;
    public PlatformPointNetworkIdentifier destination;
}

public struct DeletePlatformData
{
    public static implicit operator InputAction(DeletePlatformData data)
    {
        return new InputAction
            { type = InputActionType.DeletePlatform, data = new InputActionData { deletePlatform = data } };
    }

    public PropNetworkIdentifier platform;
}

public struct SetPropUpgradeSlotData
{
    public static implicit operator InputAction(SetPropUpgradeSlotData data)
    {
        return new InputAction
            { type = InputActionType.SetPropUpgradeSlot, data = new InputActionData { setPropUpgradeSlot = data } };
    }

    public PropNetworkIdentifier prop;
    /// <summary>
    /// index picks the upgrade slot on the prop, and upgraded is the state it is set to.
    /// </summary>
    public int index;
    public bool upgraded;
}

public struct DisintegrateData
{
    public static implicit operator InputAction(DisintegrateData data)
    {
        return new InputAction
            { type = InputActionType.Disintegrate, data = new InputActionData { disintegrate = data } };
    }

    public PropNetworkIdentifier prop;
}

public struct CollectSubstrateData
{
    public static implicit operator InputAction(CollectSubstrateData data)
    {
        return new InputAction
            { type = InputActionType.CollectSubstrate, data = new InputActionData { collectSubstrate = data } };
    }
}

public struct CycleGoalSinkInputData
{
    public static implicit operator InputAction(CycleGoalSinkInputData data)
    {
        return new InputAction
            { type = InputActionType.CycleGoalSinkInput, data = new InputActionData { cycleGoalSinkInput = data } };
    }

    public PropNetworkIdentifier goalSink;
}

public struct OpenDoorData
{
    public static implicit operator InputAction(OpenDoorData data)
    {
        return new InputAction { type = InputActionType.OpenDoor, data = new InputActionData { openDoor = data } };
    }

    public PropNetworkIdentifier prop;
}

public struct PropToStackData
{
    public static implicit operator InputAction(PropToStackData data)
    {
        return new InputAction
            { type = InputActionType.PropToStack, data = new InputActionData { propToStack = data } };
    }

    public PropNetworkIdentifier sourceProp;
    public PropNetworkIdentifier targetStack;
}

public struct PropFromStackData
{
    public static implicit operator InputAction(PropFromStackData data)
    {
        return new InputAction
            { type = InputActionType.PropFromStack, data = new InputActionData { propFromStack = data } };
    }

    public PropNetworkIdentifier sourceStack;
    /// <summary>
    /// A byte, so a single request moves between 0 and 255 items. It also carries the pose for the
    /// prop taken from the stack.
    /// </summary>
    public byte amount;
    public Vec3f position;
    public Vec3f eulerRotation;
}

public struct StackToStackData
{
    public static implicit operator InputAction(StackToStackData data)
    {
        return new InputAction
            { type = InputActionType.StackToStack, data = new InputActionData { stackToStack = data } };
    }

    public PropNetworkIdentifier sourceStack;
    public PropNetworkIdentifier targetStack;
    /// <summary>
    /// Same byte range as in PropFromStackData, from 0 to 255 per request.
    /// </summary>
    public byte amount;
}

public struct CollectUnpackerOutletData
{
    public static implicit operator InputAction(CollectUnpackerOutletData data)
    {
        return new InputAction
        {
            type = InputActionType.CollectUnpackerOutlet,
            data = new InputActionData { collectUnpackerOutlet = data }
        };
    }

    public PropNetworkIdentifier prop;
}

public struct RespawnData
{
    public static implicit operator InputAction(RespawnData data)
    {
        return new InputAction { type = InputActionType.Respawn, data = new InputActionData { respawn = data } };
    }

    /// <summary>
    /// The position and rotation are sent with the respawn. wasted is a flag passed along to
    /// whatever handles the action.
    /// </summary>
    public Vec3f respawnPosition;
    public Vec3f respawnRotation;
    public bool wasted;
}

/// <summary>
/// Adds a connection index to a node identifier. This yields a chain of prop, then node, then
/// connection point, each located by index within its owner.
/// </summary>
public unsafe struct ConnectionPointNetworkIdentifier
{
    public ConnectionPointNetworkIdentifier(World world, ConnectionPoint* connectionPoint)
    {
        // With a null point, the node identifier is built from a null node and connectionIndex is
        // -1. tryGet then rejects it through the range check.
        if (connectionPoint == null)
        {
            nodeNetworkIdentifier = new NodeNetworkIdentifier(world, null);
            connectionIndex = -1;
            return;
        }

        // Looks up the owning node through the world, then records the point's indexInOwner on
        // that node.
        nodeNetworkIdentifier = new NodeNetworkIdentifier(world, world.get(connectionPoint->owner));
        connectionIndex = connectionPoint->indexInOwner;
    }

    public ConnectionPoint* tryGet(World world)
    {
        var node = nodeNetworkIdentifier.tryGet(world);
        // Returns null if the node is gone or the index falls outside 0 to connectionPointCount -
        // 1. This covers the -1 sentinel and nodes that now have fewer points.
        if (node == null || connectionIndex < 0 || connectionIndex >= node->connectionPointCount)
        {
            return null;
        }

        return world.tryGet(node->getConnectionPoint(connectionIndex));
    }

    public NodeNetworkIdentifier nodeNetworkIdentifier;
    public int connectionIndex;
}

/// <summary>
/// Both fields start at offset 0, so they overlap. Writing one overwrites the other's bytes, and
/// only the one the owning struct's flag selects is meaningful.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
public struct PipeTargetNetworkIdentifierUnion
{
    [FieldOffset(0)] public ConnectionPointNetworkIdentifier connectionPoint;
    [FieldOffset(0)] public Vec3f position;
}

// A pipe end: an existing connection point, or a free position where an intermediate pipe sphere gets placed.
public unsafe struct PipeTargetNetworkIdentifier
{
    /// <summary>
    /// Builds the identifier against the global PiperMain.p.game.world, so that world must already
    /// exist when a ConnectionPoint* is converted.
    /// </summary>
    public static implicit operator PipeTargetNetworkIdentifier(ConnectionPoint* connectionPoint)
    {
        return new PipeTargetNetworkIdentifier
        {
            isExistingPoint = true,
            u = new PipeTargetNetworkIdentifierUnion
            {
                connectionPoint = new ConnectionPointNetworkIdentifier(PiperMain.p.game.world, connectionPoint)
            }
        };
    }

    public static implicit operator PipeTargetNetworkIdentifier(Vec3f position)
    {
        return new PipeTargetNetworkIdentifier
        {
            isExistingPoint = false,
            u = new PipeTargetNetworkIdentifierUnion { position = position }
        };
    }

    /// <summary>
    /// Converts to Vec3f first and then reuses the Vec3f conversion, so a Unity Vector3 becomes a
    /// free-position target.
    /// </summary>
    public static implicit operator PipeTargetNetworkIdentifier(Vector3 position)
    {
        return (Vec3f)position;
    }

    /// <summary>
    /// Selects the live union member: true means u.connectionPoint, false means u.position.
    /// </summary>
    public bool isExistingPoint;
    public PipeTargetNetworkIdentifierUnion u;
}

/// <summary>
/// Same overlapping layout as the pipe union: the platform identifier and the position share offset
/// 0.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
public struct PlatformPointNetworkIdentifierUnion
{
    [FieldOffset(0)] public PropNetworkIdentifier platform;
    [FieldOffset(0)] public Vec3f position;
}

// A platform end: an existing platform prop, or a free position (on the ground or floating) where one gets placed.
public unsafe struct PlatformPointNetworkIdentifier
{
    /// <summary>
    /// A free position at Vec3f.INVALID. isInvalid recognizes exactly this form.
    /// </summary>
    public static readonly PlatformPointNetworkIdentifier INVALID = new PlatformPointNetworkIdentifier(Vec3f.INVALID, false);

    public PlatformPointNetworkIdentifier(Prop* platform)
    {
        isPlatform = true;
        // grounded is read from the platform's own data. A null platform gives false, while
        // isPlatform is still set to true.
        grounded = platform != null && platform->data.platform.grounded;
        // A null pointer stores the sentinel prop identifier. isInvalid still returns false for it
        // because isPlatform is true, so getPosition tries to resolve it through tryGet.
        u = new PlatformPointNetworkIdentifierUnion { platform = new PropNetworkIdentifier(platform) };
    }

    public PlatformPointNetworkIdentifier(Vec3f position, bool grounded)
    {
        isPlatform = false;
        this.grounded = grounded;
        u = new PlatformPointNetworkIdentifierUnion { position = position };
    }

    /// <summary>
    /// Only a free-position identifier can count as invalid. A platform identifier is judged by
    /// whether it resolves.
    /// </summary>
    public bool isInvalid()
    {
        return !isPlatform && u.position.Equals(Vec3f.INVALID);
    }

    /// <summary>
    /// For a platform, resolves the prop and returns its position, or Utils.INVALID_VECTOR3 if the
    /// prop no longer exists. For a free position, returns that position unless it is the INVALID
    /// sentinel.
    /// </summary>
    public Vector3 getPosition(World world)
    {
        if (isPlatform)
        {
            var platform = u.platform.tryGet(world);
            return platform != null ? (Vector3)platform->position : Utils.INVALID_VECTOR3;
        }

        return isInvalid() ? Utils.INVALID_VECTOR3 : (Vector3)u.position;
    }

    public bool isPlatform;
    public bool grounded;
    public PlatformPointNetworkIdentifierUnion u;
}
