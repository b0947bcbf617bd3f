/*
 * Keeps a graph of nodes whose connection points are linked in pairs, with the link stored on both
 * sides, and recomputes flow state from that graph. addNode, removeNode, connect and disconnect
 * edit the graph and set world.data.dirty. updateIfNeeded does nothing until that flag is set;
 * then it resets per-point state, spreads "satisfied" (with item type and distance from producer)
 * and then "consuming" until nothing changes, works out per-node satisfaction, and rebuilds the
 * directed connection list and pipe lines. Pass-through points (intermediate and hidden
 * intermediate) forward state between their external link and a partner point in the same node. A
 * point's owner is a node, and a node's owner is a prop.
 */
using System;
using System.Collections.Generic;

public static unsafe partial class NodeLogic
{
    /// <summary>
    /// Creates one connection point per prototype, in list order, so each point's indexInOwner
    /// equals its position in connections. passThroughOtherSide and getIntermediatePartner depend
    /// on these indices to find the partner point. An empty list throws before anything is
    /// allocated.
    /// </summary>
    public static NodeHandle addNode(World world, List<ConnectionPointPrototype> connections, AllocatorContext allocator)
    {
        if (connections.Count == 0)
        {
            throw new Exception("empty node is not allowed");
        }
        
        var nodeHandle = world.nodes.allocate(allocator);
        var node = world.get(nodeHandle);
        for (var conIndex = 0; conIndex < connections.Count; conIndex++)
        {
            var prototype = connections[conIndex];
            // The two reserved types may never be used for a real point; this release assert
            // rejects them.
            SUtil.ReleaseAssert(prototype.connectionType != ConnectionPointType.Reserved0 && prototype.connectionType != ConnectionPointType.Reserved1, "");
            var connectionHandle = world.connectionPoints.allocate(allocator);
            var connection = world.get(connectionHandle);
            connection->pipeType = prototype.pipeType;
            connection->connectionType = prototype.connectionType;
            connection->setStaticItemType(world, prototype.staticItemType);
            connection->owner = nodeHandle;
            connection->indexInOwner = conIndex;
            
            node->addConnectionPoint(connectionHandle);

            // Every point must agree with the first prototype on whether it is an
            // IntermediateConnection, so a node has either all intermediate points or none. The
            // hidden intermediate types are not covered by these two checks.
            if (connections[0].connectionType == ConnectionPointType.IntermediateConnection &&
                prototype.connectionType != ConnectionPointType.IntermediateConnection)
            {
                throw new Exception("intermediate + non intermediate connections can't be mixed");
            }
            
            if (connections[0].connectionType != ConnectionPointType.IntermediateConnection &&
                prototype.connectionType == ConnectionPointType.IntermediateConnection)
            {
                throw new Exception("intermediate + non intermediate connections can't be mixed");
            }

            // isPassThrough also covers the hidden intermediate types, so none of the three
            // pass-through kinds may have a static item type other than None. They take their item
            // type from their neighbours during propagation instead.
            if (isPassThrough(prototype.connectionType) && prototype.staticItemType != FluidPrototypeId.None)
            {
                throw new Exception("intermediate connections are not allowed to have static types");
            }
        }

        // Marks the graph as changed so the next updateIfNeeded recomputes all derived state.
        world.data.dirty = true;

        return nodeHandle;
    }

    /// <summary>
    /// Each point is disconnected before it is freed, so the far side's connectedTo no longer names
    /// a freed point. After that the node itself is freed.
    /// </summary>
    public static void removeNode(World world, NodeHandle nodeHandle)
    {
        var node = world.get(nodeHandle);
        for (var connectionIndex = 0; connectionIndex < node->connectionPointCount; connectionIndex++)
        {
            var connectionPointHandle = node->getConnectionPoint(connectionIndex);
            disconnect(world, connectionPointHandle);
            // Note: Removal from `directedConnections` is implicit because it will recreate
            // from nothing when updateIfNeeded is called
            world.free(connectionPointHandle);
        }
        
        world.free(nodeHandle);
        
        world.data.dirty = true;
    }
    
    /// <summary>
    /// Throws if either point already has a live link, and release-asserts that both share a pipe
    /// type. The link is written on both sides so either point can reach the other. Because of
    /// this, recalculateDirectedConnectionList emits each link once in each direction.
    /// </summary>
    public static void connect(World world, ConnectionPointHandle aHandle, ConnectionPointHandle bHandle)
    {
        var a = world.get(aHandle);
        var b = world.get(bHandle);

        if (world.tryGet(a->connectedTo) != null)
        {
            throw new Exception("a is already connected");
        }

        if (world.tryGet(b->connectedTo) != null)
        {
            throw new Exception("b is already connected");
        }
        
        SUtil.ReleaseAssert(a->pipeType == b->pipeType, "Trying to connect points with different pipe types");
        
        a->connectedTo = bHandle;
        b->connectedTo = aHandle;
     
        world.data.dirty = true;
    }

    /// <summary>
    /// Pointer overload that resolves both points to handles and defers to the handle version, so
    /// the same checks apply.
    /// </summary>
    public static void connect(World world, ConnectionPoint* a, ConnectionPoint* b)
    {
        connect(world, a->getHandleToSelf(), b->getHandleToSelf());
    }

    public static void disconnect(World world, ConnectionPointHandle a)
    {
        disconnect(world, world.tryGet(a));
    }

    /// <summary>
    /// Clears the far side's back-reference before its own, so neither point is left pointing at
    /// the other. Calling it on an unconnected point only sets the dirty flag.
    /// </summary>
    public static void disconnect(World world, ConnectionPoint* a)
    {
        if (world.tryGet(a->connectedTo) != null)
        {
            world.tryGet(a->connectedTo)->connectedTo = ConnectionPointHandle.Null;
        }

        a->connectedTo = ConnectionPointHandle.Null;
        
        world.data.dirty = true;
    }

    public static int BUCKET_MAX = 6;
    
    /// <summary>
    /// Returns at once when nothing has changed, so it is cheap to call repeatedly. After a change
    /// it rebuilds all derived state from scratch rather than patching it.
    /// </summary>
    public static void updateIfNeeded(World world)
    {
        if (!world.data.dirty)
        {
            return;
        }
        
        // Two scratch sets owned by world, reused on each update. They hold the slab positions of
        // points that are not yet satisfied or not yet consuming.
        var notSatisfiedConnectionPoints = world.scratchIntSet1;
        var notConsumingConnectionPoints = world.scratchIntSet2;
        notSatisfiedConnectionPoints.Clear();
        notConsumingConnectionPoints.Clear();
        for (var i = 0; i < world.nodes.slabs.size; i++)
        {
            var node = world.nodes.slabs.get(i);
            if (!node->slabHeader.allocated)
            {
                continue;
            }
            // Node satisfaction is cleared here and set again in the loop after propagation.
            node->satisfied = false;
            for (var j = 0; j < node->connectionPointCount; j++)
            {
                var connectionPointHandle = node->getConnectionPoint(j);
                var connectionPoint = world.get(connectionPointHandle);
                connectionPoint->currentItemType = FluidPrototypeId.None;
                // -1 means no producer has been reached yet. Propagation sets 0 at a producing
                // Output and adds 1 per hop.
                connectionPoint->distanceFromProducer = -1;
                connectionPoint->_updateFlags = 0;
                // slabHeader.index is one higher than the position that slabs.get takes, which is
                // how the propagate methods read these entries back. Every live point starts in
                // both sets.
                notSatisfiedConnectionPoints.Add(connectionPoint->slabHeader.index - 1);
                notConsumingConnectionPoints.Add(connectionPoint->slabHeader.index - 1);
            }
        }

        // Runs after the reset and before either propagation pass, so it sees cleared per-point
        // state.
        reconcileBigPipeSplitters(world);
        
        var satisfyStateVisitCount = 0;
        var consumingStateVisitCount = 0;
        // Satisfied state is spread first because the consuming pass needs it: an Output only
        // becomes consuming when it is already satisfied.
        propagateSatisfiedState(world, notSatisfiedConnectionPoints, ref satisfyStateVisitCount, world.scratchIntList);
        propagateConsumingState(world, notConsumingConnectionPoints, ref consumingStateVisitCount, world.scratchIntList);

        for (var nodeIndex = 0; nodeIndex < world.nodes.slabs.size; nodeIndex++)
        {
            var node = world.nodes.slabs.get(nodeIndex);
            if (!node->slabHeader.allocated)
            {
                continue;
            }

            // An intermediate node counts as satisfied if any one of its points is satisfied. Any
            // other node needs every Input point satisfied; a node with no Input points is always
            // satisfied.
            if (node->isIntermediateNode(world))
            {
                for (var connectionIndex = 0; connectionIndex < node->connectionPointCount; connectionIndex++)
                {
                    var connectionPointHandle = node->getConnectionPoint(connectionIndex);
                    var connectionPoint = world.get(connectionPointHandle);
                    if (connectionPoint->satisfied)
                    {
                        node->satisfied = true;
                        break;
                    }
                }
            }
            else
            {
                if (ownInputsSatisfied(world, node))
                {
                    node->satisfied = true;
                }
            }
        }

        // Rebuilt only after all states are final, and this also rebuilds the pipe lines.
        recalculateDirectedConnectionList(world);
        
        // Cleared last, so a throw earlier leaves the graph marked dirty.
        world.data.dirty = false;
    }

    /// <summary>
    /// Repeats full passes over the unsatisfied set until a pass changes nothing. Results do not
    /// depend on iteration order: a point whose neighbour is not ready yet is simply checked again
    /// on the next pass. Satisfied points are dropped from the set, so later passes get shorter.
    /// </summary>
    private static void propagateSatisfiedState(World world, HashSet<int> notSatisfiedConnectionPoints, ref int visitCount, List<int> scratchIntList)
    {
        var changed = true;
        while (changed)
        {
            changed = false;
            // Removals are gathered in a list and applied after the foreach, because a HashSet
            // cannot be changed while it is being enumerated. Duplicates in the list are harmless.
            var removedIndices = scratchIntList;
            removedIndices.Clear();
            foreach (var connectionPointIndex in notSatisfiedConnectionPoints)
            {
                var connectionPoint = world.connectionPoints.slabs.get(connectionPointIndex);
                // Counts every set entry examined, across all passes.
                visitCount++;
                
                if (connectionPoint->satisfied)
                {
                    removedIndices.Add(connectionPointIndex);
                    continue;
                }
                
                switch (connectionPoint->connectionType)
                {
                    // these types are easy all that is required is that the node is satisfied 
                    // and because the node is satisfied we know all connections are satisfied too
                    case ConnectionPointType.Output:
                        // A producing Output is the source of the chain: it gets its own static
                        // item type and distance 0.
                        if (PropLogic.outputPointSatisfied(world, connectionPoint))
                        {
                            connectionPoint->currentItemType = connectionPoint->staticItemType;
                            connectionPoint->satisfied = true;
                            connectionPoint->distanceFromProducer = 0;
                            changed = true;
                        }
                        break;
                    
                    // The satisfied state is equal to the connection on the other side or will be if it's satisfied too.
                    // The tricky thing is that the other connection might not know it's state yet and we can't rely on iteration order
                    // we update one of the two to true is the other one is true and then we add the
                    // current one to the propagation stack and start another iteration
                    case ConnectionPointType.IntermediateConnection:
                    case ConnectionPointType.HiddenIntermediateOuter:
                    case ConnectionPointType.HiddenIntermediateInner:
                        // Walks along a chain of pass-through points from this one. Example:
                        // Output (0) links to intermediate A, and A's partner B links to an Input.
                        // A's other side B is not satisfied, but its external link is, so A gets
                        // distance 1 and the walk moves to B. B's other side A is now satisfied,
                        // so B gets 2 and the walk moves to B's external Input, which is not
                        // pass-through, and the loop ends.
                        var pointToCheck = connectionPoint;
                        {
                            while (pointToCheck != null && isPassThrough(pointToCheck->connectionType))
                            {
                                var otherSide = passThroughOtherSide(world, pointToCheck);
                                var externallyConnected = world.tryGet(pointToCheck->connectedTo);
                                if (otherSide->satisfied)
                                {
                                    pointToCheck->satisfied = true;
                                    removedIndices.Add(pointToCheck->slabHeader.index - 1);
                                    changed = true;

                                    pointToCheck->currentItemType = otherSide->currentItemType;
                                    // The walk copies the item type and adds one hop to the
                                    // distance, then steps outward to the external link, because
                                    // the inner side was the source.
                                    pointToCheck->distanceFromProducer = (short)(otherSide->distanceFromProducer + 1);
                                    pointToCheck = externallyConnected;
                                }
                                else if (externallyConnected != null && externallyConnected->satisfied)
                                {
                                    pointToCheck->satisfied = true;
                                    removedIndices.Add(pointToCheck->slabHeader.index - 1);
                                    changed = true;

                                    pointToCheck->currentItemType = externallyConnected->currentItemType;
                                    pointToCheck->distanceFromProducer = (short)(externallyConnected->distanceFromProducer + 1);

                                    // The source was the external link, so the walk continues
                                    // inward through the partner point.
                                    pointToCheck = otherSide;
                                }
                                else
                                {
                                    pointToCheck = null;
                                }

                                // Stops when the next point already has a state, which avoids
                                // walking back and forth between two satisfied points.
                                if (pointToCheck != null && pointToCheck->satisfied)
                                {
                                    break;
                                }
                            }
                        }
                        break;

                    // for Input we have to check the static type and then if it matches the resulting connection type
                    case ConnectionPointType.Input:
                        var parent = world.get(connectionPoint->owner);
                        // If the parent node has dependsOnNode0 set, its Inputs can only be
                        // satisfied once node 0 of the owning prop has all its own Inputs
                        // satisfied. This gate is checked again on each pass until it holds.
                        var parentDependsCheck = !parent->dependsOnNode0 || ownInputsSatisfied(world, world.get(world.get(parent->owner)->getNode(0)));
                        
                        // The linked point must exist, be satisfied and carry exactly this Input's
                        // static item type. A mismatched type leaves the Input unsatisfied for
                        // good.
                        if (parentDependsCheck &&
                            world.tryGet(connectionPoint->connectedTo) != null &&
                            world.tryGet(connectionPoint->connectedTo)->currentItemType == connectionPoint->staticItemType &&
                            world.tryGet(connectionPoint->connectedTo)->satisfied)
                        {
                            connectionPoint->currentItemType = connectionPoint->staticItemType;
                            connectionPoint->satisfied = true;
                            connectionPoint->distanceFromProducer = (short)(world.get(connectionPoint->connectedTo)->distanceFromProducer + 1);
                            changed = true;
                        }
                        break;
                }

                if (connectionPoint->satisfied)
                {
                    removedIndices.Add(connectionPointIndex);
                }
            }

            foreach (var remove in removedIndices)
            {
                notSatisfiedConnectionPoints.Remove(remove);
            }
        }
    }
    
    /// <summary>
    /// Uses the same fixed-point scheme as propagateSatisfiedState, but for consuming. An Input
    /// becomes consuming when PropLogic.inputPointConsuming says so. Consuming then spreads through
    /// pass-through chains to the Outputs that feed them. Item type and distance are not touched.
    /// </summary>
    private static void propagateConsumingState(World world, HashSet<int> notConsumingConnectionPoints, ref int visitCount, List<int> scratchIntList)
    {
        var changed = true;
        while (changed)
        {
            changed = false;
            var removedIndices = scratchIntList;
            removedIndices.Clear();
            foreach (var connectionPointIndex in notConsumingConnectionPoints)
            {
                var connectionPoint = world.connectionPoints.slabs.get(connectionPointIndex);
                visitCount++;
                
                if (connectionPoint->consuming)
                {
                    removedIndices.Add(connectionPointIndex);
                    continue;
                }
                
                switch (connectionPoint->connectionType)
                {
                    // these types only consume if the other side is consuming
                    case ConnectionPointType.Output:
                    {
                        // An Output consumes only if it is satisfied and its linked point is
                        // consuming, so this pass must run after satisfied propagation.
                        if (connectionPoint->satisfied && world.tryGet(connectionPoint->connectedTo) != null && world.get(connectionPoint->connectedTo)->consuming)
                        {
                            connectionPoint->consuming = true;
                            changed = true;
                        }
                        break;
                    }
                    // input if it's node is consuming
                    case ConnectionPointType.Input:
                        if (PropLogic.inputPointConsuming(world, connectionPoint))
                        {
                            connectionPoint->consuming = true;
                            changed = true;
                        }
                        break;
                    
                    // same as satisfied state this consumes depending on the other part considering
                    case ConnectionPointType.IntermediateConnection:
                    case ConnectionPointType.HiddenIntermediateInner:
                    case ConnectionPointType.HiddenIntermediateOuter:

                        
                        var pointToCheck = connectionPoint;
                        // Unlike the satisfied walk, the check for an already-consuming point is
                        // in the loop condition. The walk therefore ends as soon as it reaches
                        // one.
                        while (pointToCheck != null && isPassThrough(pointToCheck->connectionType) && !pointToCheck->consuming)
                        {
                            var otherSide = passThroughOtherSide(world, pointToCheck);
                            var externallyConnected = world.tryGet(pointToCheck->connectedTo);
                            
                            if (otherSide->consuming)
                            {
                                pointToCheck->consuming = true;
                                removedIndices.Add(pointToCheck->slabHeader.index - 1);
                                changed = true;
                                pointToCheck = externallyConnected;
                            }
                            else if (externallyConnected != null && externallyConnected->consuming)
                            {
                                pointToCheck->consuming = true;
                                removedIndices.Add(pointToCheck->slabHeader.index - 1);
                                changed = true;
                                pointToCheck = otherSide;
                            }
                            else
                            {
                                pointToCheck = null;
                            }
                        }
                        break;
                }

                if (connectionPoint->consuming)
                {
                    removedIndices.Add(connectionPointIndex);
                }
            }

            foreach (var remove in removedIndices)
            {
                notConsumingConnectionPoints.Remove(remove);
            }
        }
    }
    
    public static void recalculateDirectedConnectionList(World world)
    {
        // Rebuilt from nothing each time, which is why removeNode does not edit this list itself.
        world.directedConnections.Clear();
        // ReSharper disable once ForCanBeConvertedToForeach
        for (var i = 0; i < world.nodes.slabs.size; i++)
        {
            var node = world.nodes.slabs.get(i);
            if (!node->slabHeader.allocated)
            {
                continue;
            }

            for (var j = 0; j < node->connectionPointCount; j++)
            {
                var connectionPointHandle = node->getConnectionPoint(j);
                var connectionPoint = world.get(connectionPointHandle);
                if (world.tryGet(connectionPoint->connectedTo) == null)
                {
                    continue;
                }
                    
                // Connections are stored on both sides, so every link is added twice, once from
                // each end.
                world.directedConnections.Add(new ConnectionPair(world, connectionPointHandle, connectionPoint->connectedTo));
            }
        }

        recalculatePipeLines(world);
    }
    
    /// <summary>
    /// Returns false at the first unsatisfied Input. Points of other types are ignored.
    /// </summary>
    public static bool ownInputsSatisfied(World world, Node* node)
    {
        for (var conIndex = 0; conIndex < node->connectionPointCount; conIndex++)
        {
            var connectionPoint = world.get(node->getConnectionPoint(conIndex));
            if (connectionPoint->connectionType == ConnectionPointType.Input && !connectionPoint->satisfied)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Assumes an intermediate node has exactly two points: index 0 maps to 1, and any other index
    /// maps to 0. It follows the owner's raw pointer through the handle rather than using a world
    /// lookup.
    /// </summary>
    internal static ConnectionPoint* getIntermediatePartner(ConnectionPoint* point)
    {
        SUtil.DebugAssert(point->connectionType == ConnectionPointType.IntermediateConnection, "");
        return point->owner.p->getConnectionPoint(point->indexInOwner == 0 ? 1 : 0).p;
    }

    /// <summary>
    /// connected is the point's own external link. For an IntermediateConnection,
    /// connectedToOtherSide is the partner's external link; for any other type it is null.
    /// </summary>
    internal static void getNeighbours(ConnectionPoint* inPoint, out ConnectionPoint* connected, out ConnectionPoint* connectedToOtherSide)
    {
        connected = inPoint->connectedTo.tryGetPointer();
        if (inPoint->connectionType == ConnectionPointType.IntermediateConnection)
        {
            var otherSide = getIntermediatePartner(inPoint);
            connectedToOtherSide = otherSide->connectedTo.tryGetPointer();
            return;
        }

        connectedToOtherSide = null;
    }
    
    /// <summary>
    /// Uses the same 0↔1 pairing as getIntermediatePartner, but resolves handles through world.
    /// </summary>
    public static ConnectionPoint* intermediateGetOtherSide(World world, ConnectionPoint* connectionPoint)
    {
        SUtil.DebugAssert(connectionPoint->connectionType == ConnectionPointType.IntermediateConnection, "");
        return world.get(world.get(connectionPoint->owner)->getConnectionPoint(connectionPoint->indexInOwner == 0 ? 1 : 0));
    }

    public static bool isPassThrough(ConnectionPointType type)
    {
        return type == ConnectionPointType.IntermediateConnection || type == ConnectionPointType.HiddenIntermediateOuter ||
               type == ConnectionPointType.HiddenIntermediateInner;
    }

    public static ConnectionPoint* passThroughOtherSide(World world, ConnectionPoint* connectionPoint)
    {
        SUtil.DebugAssert(isPassThrough(connectionPoint->connectionType), "");
        if (connectionPoint->connectionType == ConnectionPointType.IntermediateConnection)
        {
            return intermediateGetOtherSide(world, connectionPoint);
        }

        // A hidden outer point pairs with the next index and a hidden inner point with the
        // previous one. For example, an outer point at index 2 pairs with the inner point at index
        // 3.
        var offset = connectionPoint->connectionType == ConnectionPointType.HiddenIntermediateOuter ? 1 : -1;
        return world.get(world.get(connectionPoint->owner)->getConnectionPoint(connectionPoint->indexInOwner + offset));
    }

    /// <summary>
    /// Depth-first walk that adds every point reachable through links and intermediate partners to
    /// one pipe line. It recurses first into the external neighbour, then into the partner's
    /// external neighbour.
    /// </summary>
    private static unsafe void collectPipeLine(ConnectionPoint* currentPoint, ref PipeLineCollector collector, ref PipeLineBuilder builder)
    {
        if (currentPoint == null)
        {
            return;
        }

        // Visited points are tracked by address, so a point on a loop is added only once. The set
        // is shared across lines, so a point also never lands in two lines.
        if (collector.visited.Contains((IntPtr) currentPoint))
        {
            return;
        }

        getNeighbours(currentPoint, out var x, out var y);
        
        // A neighbour that is the second point of an intermediate node is replaced by its partner
        // at index 0. Each intermediate node is therefore entered through its first point, and
        // getNeighbours then reaches both sides.
        if (x != null && x->connectionType == ConnectionPointType.IntermediateConnection && x->indexInOwner != 0x0)
        {
            x = getIntermediatePartner(x);
        }

        if (y != null && y->connectionType == ConnectionPointType.IntermediateConnection && y->indexInOwner != 0x0)
        {
            y = getIntermediatePartner(y);
        }

        // A point with no neighbours on either side is not added to any line and does not start
        // one.
        if (x == null && y == null)
        {
            return;
        }

        // The line is created on the first point that is added, and it takes that point's pipe
        // type. builder is passed by ref, so every point reached from here joins this same line.
        if (builder.line == null)
        {
            builder.line = new List<ConnectionPointHandle>();
            collector.pipeLines.Add(new PipeLine(builder.line, currentPoint->pipeType));
        }

        builder.line.Add(currentPoint->getHandleToSelf());
        collector.visited.Add((IntPtr) currentPoint);

        collectPipeLine(x, ref collector, ref builder);
        collectPipeLine(y, ref collector, ref builder);
    }
    
    /// <summary>
    /// State shared across one collection run: visited holds point addresses already placed in a
    /// line, and pipeLines gathers the lines that were created.
    /// </summary>
    private struct PipeLineCollector
    {
        public HashSet<IntPtr> visited;
        public List<PipeLine> pipeLines;
    }

    /// <summary>
    /// The line currently being filled; it stays null until collectPipeLine adds its first point.
    /// </summary>
    private struct PipeLineBuilder
    {
        public List<ConnectionPointHandle> line;
    }
    
    /// <summary>
    /// Follows the link from point 0 of the splitter's node 0 across a chain of intermediate nodes.
    /// It returns the prop that owns the point where the chain ends, but only if that prop is also
    /// a BigPipeSplitter; otherwise it returns null.
    /// </summary>
    private static Prop* findBigPipeSplitterOtherSide(World world, Prop* prop)
    {
        SUtil.DebugAssert(prop->prototypeId == PropPrototypeId.BigPipeSplitter, "");
        // get the in
        var connectionPoint = world.get(world.get(prop->getNode(0))->getConnectionPoint(0));
        var lastVisited = world.tryGet(connectionPoint->connectedTo);
        // Each intermediate point passed is marked visited, so a looped chain stops instead of
        // spinning forever. The mark is left set when this method returns.
        while (lastVisited != null && lastVisited->connectionType == ConnectionPointType.IntermediateConnection && !lastVisited->visited)
        {
            lastVisited->visited = true;
            lastVisited = world.tryGet(intermediateGetOtherSide(world, lastVisited)->connectedTo);
        }
        if (lastVisited == null)
        {
            return null;
        }

        // Goes from the point to its node and from the node to its prop. A chain that ends on a
        // point with no link returns null before this step.
        var owningProp = world.get(world.get(lastVisited->owner)->owner);
        if (owningProp->prototypeId != PropPrototypeId.BigPipeSplitter)
        {
            return null;
        }

        return owningProp;
    }
}
