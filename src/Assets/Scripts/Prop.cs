/*
 * A placed prop in slab memory: prototype, transform, per-kind extra data, eight upgrade bits,
 * eight lock bits, and up to six node handles, each stored as two uints. Nodes are appended with
 * addNode and read back by index as typed handles.
 */
using System.Runtime.CompilerServices;

public unsafe struct Prop
{
    public SlabHeader slabHeader;
    public PropPrototypeId prototypeId;
    private byte _upgradeFlags;
    private byte _lockedFlags;
    private sbyte _nodeCount;
    /// <summary>
    /// Publicly settable; save migration resets it to 0 before rebuilding nodes.
    /// </summary>
    public int nodeCount { readonly get => _nodeCount; set => _nodeCount = (sbyte)value; }
    public Vec3f position;
    public Vec3f eulerRotation;
    public const int MAX_NODE_COUNT = 6;
    private fixed uint _nodeIds[MAX_NODE_COUNT * 2];
    public PropExtraData data;

    public bool getUpgraded(int i)
    {
        return Bit.get(_upgradeFlags, i);
    }

    public void setUpgraded(int i, bool val)
    {
        Bit.set(ref _upgradeFlags, i, val);
    }

    public bool getLocked(int i)
    {
        return Bit.get(_lockedFlags, i);
    }

    public void setLocked(int i, bool val)
    {
        Bit.set(ref _lockedFlags, i, val);
    }

    public NodeHandle getNode(int i)
    {
        // Checks against the capacity MAX_NODE_COUNT, not against nodeCount.
        SUtil.ReleaseAssert(i >= 0 && i < MAX_NODE_COUNT, "node index out of range");
        return NodeAllocator.convertHandle(new SlabHandle { v = (int)_nodeIds[i * 2], _playerIndexAndGeneration = _nodeIds[i * 2 + 1] });
    }

    public void addNode(NodeHandle node)
    {
        // Appends at nodeCount; a seventh add throws.
        SUtil.ReleaseAssert(nodeCount < MAX_NODE_COUNT, "too many nodes");
        _nodeIds[nodeCount * 2] = (uint)node.real.v;
        _nodeIds[nodeCount * 2 + 1] = node.real._playerIndexAndGeneration;
        nodeCount++;
    }

    public PropHandle getHandleToSelf()
    {
        return PropAllocator.convertHandle(PropAllocator.fabricateHandleFromHeader(slabHeader));
    }
}
