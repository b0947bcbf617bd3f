/*
 * A pipe node inside a prop. It keeps up to ten connection point handles in a fixed buffer, each
 * split into two uints, plus fluid bucket state and flags. Handles go in with addConnectionPoint
 * and come back out, rebuilt as typed handles, through getConnectionPoint.
 */
using UnityEngine;

public unsafe partial struct Node
{
    public SlabHeader slabHeader;
    public PropHandle owner;
    private sbyte _indexInOwner;
    /// <summary>
    /// Kept as sbyte, so only -128..127 round-trips.
    /// </summary>
    public int indexInOwner { readonly get => _indexInOwner; set => _indexInOwner = (sbyte)value; }
    private sbyte _connectionPointCount;
    public const int MAX_CONNECTION_POINT_COUNT = 10;
    /// <summary>
    /// Slot i holds handle v at i*2 and the player/generation word at i*2+1.
    /// </summary>
    private fixed uint _connectionPoints[MAX_CONNECTION_POINT_COUNT * 2];
    public int connectionPointCount { readonly get => _connectionPointCount; private set => _connectionPointCount = (sbyte)value; }

    public FluidPrototypeId bucketItem;
    public int bucketAmount;
    public bool bucketFilling;
    public bool bucketDraining;
    public bool dependsOnNode0;
    public bool satisfied;

    public ConnectionPointHandle getConnectionPoint(int i)
    {
        // Checks i against the buffer capacity, not against connectionPointCount.
        SUtil.ReleaseAssert(i >= 0 && i < MAX_CONNECTION_POINT_COUNT, "connection point index out of range");
        return ConnectionPointAllocator.convertHandle(new SlabHandle { v = (int)_connectionPoints[i * 2], _playerIndexAndGeneration = _connectionPoints[i * 2 + 1] });
    }

    public void addConnectionPoint(ConnectionPointHandle connectionPoint)
    {
        // There is no removal; an eleventh add throws.
        SUtil.ReleaseAssert(connectionPointCount < MAX_CONNECTION_POINT_COUNT, "too many connection points");
        _connectionPoints[connectionPointCount * 2] = (uint)connectionPoint.real.v;
        _connectionPoints[connectionPointCount * 2 + 1] = connectionPoint.real._playerIndexAndGeneration;
        connectionPointCount++;
    }

    public unsafe bool isIntermediateNode(World world)
    {
        // Decided by the type of the node's first connection point.
        return world.get(getConnectionPoint(0))->connectionType == ConnectionPointType.IntermediateConnection;
    }

    public NodeHandle getHandleToSelf()
    {
        return NodeAllocator.convertHandle(NodeAllocator.fabricateHandleFromHeader(slabHeader));
    }

    public NodeBody body()
    {
        return PiperMain.p.game.syncer.propSyncer.tryGet(getHandleToSelf());
    }
}
