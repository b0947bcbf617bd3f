/*
 * Rebuilds the nodes and connection points of props from their current prototypes while keeping
 * pipe links where possible. Links are first snapshotted as keys that survive the rebuild: prop
 * handle, node index and point index. The old nodes are then freed and new ones built, using one
 * allocator context per player. Each saved link is then resolved to the new handles and
 * reconnected if both ends still fit. IntermediatePipeSphere props are never rebuilt, and
 * migration covers either every prop or only those whose shape has drifted from their prototype.
 */
using System.Collections.Generic;

public static class SaveMigration
{
    /// <summary>
    /// Prop handles survive a rebuild but node and point handles do not, so each link end is
    /// remembered by its prop and its indices within that prop.
    /// </summary>
    private readonly struct ConnectionPointKey
    {
        public readonly PropHandle prop;
        public readonly int nodeIndex;
        public readonly int connectionPointIndex;

        public ConnectionPointKey(PropHandle prop, int nodeIndex, int connectionPointIndex)
        {
            this.prop = prop;
            this.nodeIndex = nodeIndex;
            this.connectionPointIndex = connectionPointIndex;
        }
    }

    /// <summary>
    /// Migrates every allocated prop except IntermediatePipeSphere ones, whether or not its shape
    /// has drifted.
    /// </summary>
    public static unsafe void RebuildAllNodesAndConnections(World world)
    {
        HashSet<PropHandle> allProps = new HashSet<PropHandle>();
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            Prop* prop = world.props.slabs.get(i);
            if (prop->slabHeader.allocated && !IsPerInstancePipeType(prop))
            {
                allProps.Add(prop->getHandleToSelf());
            }
        }
        MigrateProps(world, allProps);
    }

    /// <summary>
    /// Props of this prototype are left out of both migration paths.
    /// </summary>
    private static unsafe bool IsPerInstancePipeType(Prop* prop)
    {
        return prop->prototypeId == PropPrototypeId.IntermediatePipeSphere;
    }

    /// <summary>
    /// Does nothing when every prop still matches its prototype.
    /// </summary>
    public static void MigrateDriftedProps(World world)
    {
        HashSet<PropHandle> drifted = FindDriftedProps(world);
        if (drifted.Count > 0)
        {
            MigrateProps(world, drifted);
        }
    }

    private static unsafe HashSet<PropHandle> FindDriftedProps(World world)
    {
        HashSet<PropHandle> drifted = new HashSet<PropHandle>();
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            Prop* prop = world.props.slabs.get(i);
            if (prop->slabHeader.allocated && !IsPerInstancePipeType(prop) && !PropShapeMatches(world, prop))
            {
                drifted.Add(prop->getHandleToSelf());
            }
        }
        return drifted;
    }

    /// <summary>
    /// A prop matches when its node count equals the prototype's and, position by position, each
    /// node exists with the same connection count and dependsOnNode0, and each point exists with
    /// the same pipe type and connection type. A missing node or point counts as a mismatch.
    /// </summary>
    private static unsafe bool PropShapeMatches(World world, Prop* prop)
    {
        PropPrototype propProto = PropPrototypes.instance[prop->prototypeId];
        if (prop->nodeCount != propProto.nodes.Count)
        {
            return false;
        }
        for (int n = 0; n < prop->nodeCount; n++)
        {
            Node* node = world.tryGet(prop->getNode(n));
            NodePrototype nodeProto = propProto.nodes[n];
            if (node == null || node->connectionPointCount != nodeProto.connections.Count || node->dependsOnNode0 != nodeProto.dependsOnNode0)
            {
                return false;
            }
            for (int c = 0; c < node->connectionPointCount; c++)
            {
                ConnectionPoint* cpPtr = world.tryGet(node->getConnectionPoint(c));
                ConnectionPointPrototype cpProto = nodeProto.connections[c];
                if (cpPtr == null || cpPtr->pipeType != cpProto.pipeType || cpPtr->connectionType != cpProto.connectionType)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Scans every allocated prop, not just the scope, so links with only one end in scope are
    /// still found. A link is kept if either end's prop is in scope, and a null scope keeps all
    /// links.
    /// </summary>
    private static unsafe System.Collections.Generic.List<(ConnectionPointKey, ConnectionPointKey)> SnapshotConnections(World world, HashSet<PropHandle> scope)
    {
        List<(ConnectionPointKey, ConnectionPointKey)> pairs = new List<(ConnectionPointKey, ConnectionPointKey)>();
        // Slot indices of points already seen. Both ends are added before the scope test, so each
        // link is handled once, from whichever end comes first.
        HashSet<int> recorded = new HashSet<int>();
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            Prop* prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated)
            {
                continue;
            }
            PropHandle propHandle = prop->getHandleToSelf();
            for (int n = 0; n < prop->nodeCount; n++)
            {
                Node* node = world.tryGet(prop->getNode(n));
                if (node == null)
                {
                    continue;
                }
                for (int c = 0; c < node->connectionPointCount; c++)
                {
                    ConnectionPointHandle cp = node->getConnectionPoint(c);
                    ConnectionPoint* cpPtr = world.tryGet(cp);
                    if (cpPtr == null || cpPtr->connectedTo == ConnectionPointHandle.Null || recorded.Contains(cp.real.v))
                    {
                        continue;
                    }
                    ConnectionPoint* otherPtr = world.tryGet(cpPtr->connectedTo);
                    if (otherPtr == null)
                    {
                        continue;
                    }
                    Node* otherNode = world.tryGet(otherPtr->owner);
                    if (otherNode == null)
                    {
                        continue;
                    }
                    Prop* otherPropPtr = world.tryGet(otherNode->owner);
                    if (otherPropPtr == null)
                    {
                        continue;
                    }
                    PropHandle otherPropHandle = otherPropPtr->getHandleToSelf();
                    recorded.Add(cp.real.v);
                    recorded.Add(cpPtr->connectedTo.real.v);
                    if (scope != null && !scope.Contains(propHandle) && !scope.Contains(otherPropHandle))
                    {
                        continue;
                    }
                    // Takes the indices from the stored indexInOwner fields, which TryResolve
                    // later checks against the rebuilt prop.
                    ConnectionPointKey keyA = new ConnectionPointKey(propHandle, node->indexInOwner, cpPtr->indexInOwner);
                    ConnectionPointKey keyB = new ConnectionPointKey(otherPropHandle, otherNode->indexInOwner, otherPtr->indexInOwner);
                    pairs.Add((keyA, keyB));
                }
            }
        }
        return pairs;
    }

    /// <summary>
    /// Removes every live node of each scoped prop and sets the prop's count to 0, so rebuilding
    /// starts at slot 0; returns how many props were cleared.
    /// </summary>
    private static unsafe int FreeScopedNodes(World world, HashSet<PropHandle> scope)
    {
        int count = 0;
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            Prop* prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated || scope != null && !scope.Contains(prop->getHandleToSelf()))
            {
                continue;
            }
            for (int n = 0; n < prop->nodeCount; n++)
            {
                NodeHandle nodeHandle = prop->getNode(n);
                if (world.tryGet(nodeHandle) != null)
                {
                    NodeLogic.removeNode(world, nodeHandle);
                }
            }
            prop->nodeCount = 0;
            count++;
        }
        return count;
    }

    /// <summary>
    /// Expects nodeCount to be 0, as FreeScopedNodes leaves it, because addNode appends and throws
    /// past six nodes. Builds one node per prototype node in prototype order, so node n sits at
    /// index n.
    /// </summary>
    private static unsafe void RebuildNodesForProp(World world, Prop* prop, AllocatorContext allocator)
    {
        PropPrototype propProto = PropPrototypes.instance[prop->prototypeId];
        for (int n = 0; n < propProto.nodes.Count; n++)
        {
            NodeHandle nodeHandle = NodeLogic.addNode(world, propProto.nodes[n].connections, allocator);
            world.get(nodeHandle)->owner = prop->getHandleToSelf();
            world.get(nodeHandle)->indexInOwner = n;
            world.get(nodeHandle)->dependsOnNode0 = propProto.nodes[n].dependsOnNode0;
            prop->addNode(nodeHandle);
        }
    }

    private static unsafe void MigrateProps(World world, HashSet<PropHandle> scope)
    {
        // Must run before FreeScopedNodes, since freeing invalidates the node and point handles
        // the snapshot walks.
        List<(ConnectionPointKey, ConnectionPointKey)> savedPairs = SnapshotConnections(world, scope);
        int rebuilt = FreeScopedNodes(world, scope);
        Dictionary<int, AllocatorContext> contextsPerPlayer = new Dictionary<int, AllocatorContext>();
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            Prop* prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated || scope != null && !scope.Contains(prop->getHandleToSelf()))
            {
                continue;
            }
            int playerIndex = prop->slabHeader.playerIndex;
            // One allocator context per player index, built on first use and reused for that
            // player's other props.
            if (!contextsPerPlayer.TryGetValue(playerIndex, out AllocatorContext allocatorContext))
            {
                allocatorContext = SystemSync.buildAllocatorContext(world, playerIndex);
                contextsPerPlayer[playerIndex] = allocatorContext;
            }
            RebuildNodesForProp(world, prop, allocatorContext);
        }

        int reconnected = 0;
        int dropped = 0;
        foreach ((ConnectionPointKey source, ConnectionPointKey dest) in savedPairs)
        {
            ConnectionPointHandle? sourceHandle = TryResolve(world, source);
            ConnectionPointHandle? destHandle = TryResolve(world, dest);
            // A key fails to resolve when its node or point index is beyond the rebuilt prop's
            // counts, e.g. nodeIndex 2 when the prop now has only two nodes.
            if (!sourceHandle.HasValue || !destHandle.HasValue)
            {
                dropped++;
                continue;
            }
            ConnectionPoint* sourcePtr = world.tryGet(sourceHandle.Value);
            ConnectionPoint* destPtr = world.tryGet(destHandle.Value);
            // A link is also dropped when either end is already linked or the two ends' pipe types
            // now differ.
            if (sourcePtr == null || destPtr == null
                || sourcePtr->connectedTo != ConnectionPointHandle.Null || destPtr->connectedTo != ConnectionPointHandle.Null
                || sourcePtr->pipeType != destPtr->pipeType)
            {
                dropped++;
                continue;
            }
            NodeLogic.connect(world, sourceHandle.Value, destHandle.Value);
            reconnected++;
        }

        UnityEngine.Debug.Log(string.Format("SaveMigration: rebuilt nodes/connections for {0} prop(s) - reconnected {1} pipe(s), dropped {2} that no longer matched.", rebuilt, reconnected, dropped));
    }

    /// <summary>
    /// Returns null if the prop is gone, the node or point index is out of range for the current
    /// counts, or the node no longer exists.
    /// </summary>
    private static unsafe ConnectionPointHandle? TryResolve(World world, ConnectionPointKey key)
    {
        Prop* prop = world.tryGet(key.prop);
        if (prop == null || key.nodeIndex < 0 || key.nodeIndex >= prop->nodeCount)
        {
            return null;
        }
        Node* node = world.tryGet(prop->getNode(key.nodeIndex));
        if (node == null || key.connectionPointIndex < 0 || key.connectionPointIndex >= node->connectionPointCount)
        {
            return null;
        }
        return node->getConnectionPoint(key.connectionPointIndex);
    }
}
