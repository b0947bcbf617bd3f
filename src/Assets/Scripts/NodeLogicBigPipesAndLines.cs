using System;
using System.Collections.Generic;

public static unsafe partial class NodeLogic
{
    /// <summary>
    /// Links the hidden inner points of every pair of Big Pipe Splitters joined by a big pipe (directly or through
    /// pipe spheres), and unlinks those of unpaired splitters. A splitter's node 0 point 0 is its big pipe port; its
    /// centre node 1 is [Outer, Inner, Outer, Inner], each Outer passing through to the Inner after it, and the
    /// Inners 1 and 3 are joined to the partner's Inners 1 and 3.
    /// Runs inside updateIfNeeded, after the update flags were cleared (the walk marks spheres visited).
    /// </summary>
    public static void reconcileBigPipeSplitters(World world)
    {
        var handled = new HashSet<IntPtr>();
        for (var i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated || prop->prototypeId != PropPrototypeId.BigPipeSplitter || prop->nodeCount < 2)
            {
                continue;
            }

            if (handled.Contains((IntPtr)prop))
            {
                continue;
            }
            handled.Add((IntPtr)prop);

            var center = world.get(prop->getNode(1));
            var other = findBigPipeSplitterOtherSide(world, prop);
            if (other != null && other != prop && !handled.Contains((IntPtr)other) && other->nodeCount >= 2)
            {
                handled.Add((IntPtr)other);
                var otherCenter = world.get(other->getNode(1));
                linkHidden(world, center->getConnectionPoint(1), otherCenter->getConnectionPoint(1));
                linkHidden(world, center->getConnectionPoint(3), otherCenter->getConnectionPoint(3));
            }
            else
            {
                disconnect(world, center->getConnectionPoint(1));
                disconnect(world, center->getConnectionPoint(3));
            }
        }

        // the walk above marks spheres visited; leave the flags clear for the propagation
        for (var i = 0; i < world.connectionPoints.slabs.size; i++)
        {
            var point = world.connectionPoints.slabs.get(i);
            if (point->slabHeader.allocated)
            {
                point->visited = false;
            }
        }
    }

    private static void linkHidden(World world, ConnectionPointHandle a, ConnectionPointHandle b)
    {
        if (world.get(a)->connectedTo == b)
        {
            return;
        }

        disconnect(world, a);
        disconnect(world, b);
        connect(world, a, b);
    }

    /// <summary>
    /// Rebuilds world.pipeLines: each run of pipes through pipe spheres, as the ordered list of its points (a sphere
    /// stands as its point 0). Open runs are collected from their ends first so their points come out in order;
    /// whatever is left unvisited afterwards are closed loops of spheres.
    /// </summary>
    public static void recalculatePipeLines(World world)
    {
        world.pipeLines.Clear();
        var collector = new PipeLineCollector { visited = new HashSet<IntPtr>(), pipeLines = world.pipeLines };

        for (var pass = 0; pass < 2; pass++)
        {
            for (var i = 0; i < world.connectionPoints.slabs.size; i++)
            {
                var point = world.connectionPoints.slabs.get(i);
                if (!point->slabHeader.allocated || collector.visited.Contains((IntPtr)point))
                {
                    continue;
                }

                // a sphere is walked from its point 0
                if (point->connectionType == ConnectionPointType.IntermediateConnection && point->indexInOwner != 0)
                {
                    continue;
                }

                getNeighbours(point, out var x, out var y);
                var isEnd = (x == null) != (y == null);
                if (pass == 0 && !isEnd)
                {
                    continue;
                }

                var lineCount = world.pipeLines.Count;
                var builder = new PipeLineBuilder();
                collectPipeLine(point, ref collector, ref builder);

                if (pass == 1 && world.pipeLines.Count > lineCount)
                {
                    var loop = world.pipeLines[lineCount];
                    loop.isClosedLoop = true;
                    world.pipeLines[lineCount] = loop;
                }
            }
        }
    }
}
