/*
 * A pipe connection point stored in slab memory. It records its owning node, its index there and
 * the point it is linked to, and packs three update flags into one byte. It works out its world
 * position and facing from the owning prop's transform and prototype. The pass-through pipe's
 * second node is the exception: it reads the far-end data stored on the prop instead.
 */
using UnityEngine;

public struct ConnectionPoint
{
    public SlabHeader slabHeader;
    public ConnectionPointType connectionType;
    public PipeType pipeType;
    private FluidPrototypeId _staticItemType;

    /// <summary>
    /// Only readable from outside; outside code changes the fixed fluid through setStaticItemType,
    /// which also raises the world's dirty, unpacker and decrypter flags.
    /// </summary>
    public FluidPrototypeId staticItemType
    {
        readonly get => _staticItemType;
        private set => _staticItemType = value;
    }

    public void setStaticItemType(World world, FluidPrototypeId type)
    {
        staticItemType = type;
        world.data.dirty = true;
        world.data.unpackerDirty = true;
        world.data.decrypterDirty = true;
    }

    public NodeHandle owner;
    public short distanceFromProducer;
    public byte _updateFlags; // satisfied, consuming, visited
    public sbyte _indexInOwner;
    /// <summary>
    /// Stored as sbyte, so values outside -128..127 wrap when cast.
    /// </summary>
    public int indexInOwner { readonly get => _indexInOwner; set => _indexInOwner = (sbyte)value; }
    public ConnectionPointHandle connectedTo;
    public FluidPrototypeId currentItemType;

    public bool satisfied
    {
        readonly get => Bit.get(_updateFlags, 0);
        set => Bit.set(ref _updateFlags, 0, value);
    }
    public bool consuming
    {
        readonly get => Bit.get(_updateFlags, 1);
        set => Bit.set(ref _updateFlags, 1, value);
    }
    public bool visited
    {
        readonly get => Bit.get(_updateFlags, 2);
        set => Bit.set(ref _updateFlags, 2, value);
    }

    /// <summary>
    /// Rebuilds a typed handle from this slab's own header, so it equals the handle handed out for
    /// it while the slab stays allocated in this slot.
    /// </summary>
    public ConnectionPointHandle getHandleToSelf()
    {
        return ConnectionPointAllocator.convertHandle(ConnectionPointAllocator.fabricateHandleFromHeader(slabHeader));
    }

    /// <summary>
    /// Example: a prop at (10,0,0) with euler (0,90,0) and a prototype offset of (1,0,0) gives
    /// (10,0,-1), since the 90° yaw turns +x into -z.
    /// </summary>
    public unsafe Vector3 getPosition(World world)
    {
        Node* ownerNodePtr = world.get(owner);
        Prop* ownerPropPtr = world.get(ownerNodePtr->owner);
        if (ownerPropPtr->prototypeId == PropPrototypeId.PipePassThrough && ownerNodePtr->indexInOwner == 1)
            return (Vector3)ownerPropPtr->data.passthrough.farPos;
        PropPrototype ownerPropProto = PropPrototypes.instance[ownerPropPtr->prototypeId];
        NodePrototype ownerNodeProto = ownerPropProto.nodes[ownerNodePtr->indexInOwner];
        ConnectionPointPrototype proto = ownerNodeProto.connections[indexInOwner];
        Quaternion rotation = Quaternion.Euler((Vector3)ownerPropPtr->eulerRotation);
        return (Vector3)(ownerPropPtr->position + rotation * proto.positionRelativeToProp);
    }

    /// <summary>
    /// Same lookup as getPosition, but only rotates the prototype's direction and adds no position.
    /// </summary>
    public unsafe Vector3 getForwardsDirection(World world)
    {
        Node* ownerNodePtr = world.get(owner);
        Prop* ownerPropPtr = world.get(ownerNodePtr->owner);
        if (ownerPropPtr->prototypeId == PropPrototypeId.PipePassThrough && ownerNodePtr->indexInOwner == 1)
            return (Vector3)(ownerPropPtr->data.passthrough.farForward);
        PropPrototype ownerPropProto = PropPrototypes.instance[ownerPropPtr->prototypeId];
        NodePrototype ownerNodeProto = ownerPropProto.nodes[ownerNodePtr->indexInOwner];
        ConnectionPointPrototype proto = ownerNodeProto.connections[indexInOwner];
        return Quaternion.Euler((Vector3)ownerPropPtr->eulerRotation) * proto.directionRelativeToProp;
    }

    public ConnectionPointBody body()
    {
        return PiperMain.p.game.syncer.propSyncer.tryGet(getHandleToSelf());
    }
}
