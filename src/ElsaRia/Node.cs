using UnityEngine;

public unsafe partial struct Node
{
    public SlabHeader slabHeader;
    public PropHandle owner;
    private sbyte _indexInOwner;
    public int indexInOwner { readonly get => _indexInOwner; set => _indexInOwner = (sbyte)value; }
    private sbyte _connectionPointCount;
    public const int MAX_CONNECTION_POINT_COUNT = 10;
    private fixed uint _connectionPoints[MAX_CONNECTION_POINT_COUNT * 2];
    public int connectionPointCount { readonly get => _connectionPointCount; private set => _connectionPointCount = (sbyte)value; }

    public FluidPrototypeId bucketItem;
    public int bucketAmount;
    public bool bucketFilling;
    public bool bucketDraining;
    public bool dependsOnNode0;
    public bool satisfied;

    public unsafe bool isIntermediateNode(World world)
    {
        return world.get(getConnectionPoint(0))->connectionType == ConnectionPointType.IntermediateConnection;
    }

    public NodeHandle getHandleToSelf()
    {
        return NodeAllocator.convertHandle(ConnectionPointAllocator.fabricateHandleFromHeader(slabHeader));
    }

    public NodeBody body()
    {
        return PiperMain.p.game.syncer.propSyncer.tryGet(getHandleToSelf());
    }
}
