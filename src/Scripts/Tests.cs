/*
 * Self-checking tests for the node connection graph, the prop slab allocator and the Bit helpers,
 * run in a fixed sequence by testsMain. Each graph test installs a fresh World as the game's world
 * and builds nodes from connection point prototypes. It connects them, runs
 * NodeLogic.updateIfNeeded, and reads satisfied, consuming, item type and distanceFromProducer
 * through raw pointers. The shared allocator is only created in testsMain, so the tests depend on
 * being run from there. Any failed assert throws and ends the run.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;


public static class Tests
{
    /// <summary>
    /// Throws a plain exception with no detail, so the first failing check aborts testsMain and
    /// every later test.
    /// </summary>
    public static void assert(bool b)
    {
        if (!b)
        {
            throw new Exception("assert failed");
        }
    }

    /// <summary>
    /// Null until testsMain assigns it; every test passes it to addNode, allocate and setupProp.
    /// </summary>
    private static AllocatorContext allocator;

    /// <summary>
    /// A lone producer node needs no connections: after an update it and its output point are
    /// satisfied, and the point carries the producer's static type.
    /// </summary>
    public static unsafe void testOneOutput()
    {
        // The new world is stored both locally and as the game's world, so no nodes or connections
        // from an earlier test remain.
        var world = PiperMain.p.game.world = new World();

        // addNode returns a handle; world.get turns it into the pointer that later asserts read.
        var a = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark }
        }, allocator));

        // The satisfied flags are only checked after this update has run on the current graph.
        NodeLogic.updateIfNeeded(world);

        assert(a->satisfied);
        assert(world.get(a->getConnectionPoint(0))->satisfied);
        assert(world.get(a->getConnectionPoint(0))->currentItemType == FluidPrototypeId.Spark);
    }

    /// <summary>
    /// A consumer is unsatisfied while unconnected and becomes satisfied once linked to a matching
    /// producer and updated.
    /// </summary>
    public static unsafe void testOneInputOneOutput()
    {
        var world = PiperMain.p.game.world = new World();

        var a = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark }
        }, allocator));

        var b = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Spark }
        }, allocator));
        
        NodeLogic.updateIfNeeded(world);

        // we have a source, but no path to a sink
        assert(!b->satisfied);
        assert(!world.get(b->getConnectionPoint(0))->satisfied);

        // Connects output point to input point; the update that follows is needed before the flags
        // change.
        NodeLogic.connect(world, a->getConnectionPoint(0), b->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);

        assert(b->satisfied);
        assert(world.get(b->getConnectionPoint(0))->satisfied);
    }

    /// <summary>
    /// Intermediate points have no static type. Both points of the intermediate node become
    /// satisfied as soon as a producer reaches one of them, even with no consumer yet. A Spark
    /// consumer behind it is satisfied only after the second link.
    /// </summary>
    public static unsafe void testIntermediate()
    {
        var world = PiperMain.p.game.world = new World();

        var a = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark }
        }, allocator));

        var b = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.IntermediateConnection },
            new() { connectionType = ConnectionPointType.IntermediateConnection }
        }, allocator));

        var c = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Spark }
        }, allocator));

        // connect source to intermediate, but no sink yet
        NodeLogic.connect(world, a->getConnectionPoint(0), b->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);

        // check intermediate is satisfied
        assert(b->satisfied);
        assert(world.get(b->getConnectionPoint(0))->satisfied);
        assert(world.get(b->getConnectionPoint(1))->satisfied);

        // check sink is not yet
        assert(!c->satisfied);
        assert(!world.get(c->getConnectionPoint(0))->satisfied);

        // connect sink and check both are
        NodeLogic.connect(world, b->getConnectionPoint(1), c->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);

        assert(b->satisfied);
        assert(world.get(b->getConnectionPoint(0))->satisfied);
        assert(world.get(b->getConnectionPoint(1))->satisfied);

        assert(c->satisfied);
        assert(world.get(c->getConnectionPoint(0))->satisfied);
    }

    /// <summary>
    /// Same layout as testIntermediate but fed Exo: both intermediate points take on Exo as their
    /// current type. The Spark consumer stays unsatisfied even once connected, so satisfaction
    /// requires a matching type, not just a path.
    /// </summary>
    public static unsafe void testIntermediateWrongType()
    {
        var world = PiperMain.p.game.world = new World();

        var a = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Exo }
        }, allocator));

        var b = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.IntermediateConnection },
            new() { connectionType = ConnectionPointType.IntermediateConnection }
        }, allocator));

        var c = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Spark }
        }, allocator));

        // connect source to intermediate
        NodeLogic.connect(world, a->getConnectionPoint(0), b->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);

        assert(b->satisfied);
        assert(world.get(b->getConnectionPoint(0))->satisfied);
        // Point 0 is checked for the producer's type, showing the intermediate takes its type from
        // what arrives.
        assert(world.get(b->getConnectionPoint(0))->currentItemType == FluidPrototypeId.Exo);
        assert(world.get(b->getConnectionPoint(1))->satisfied);
        assert(world.get(b->getConnectionPoint(1))->currentItemType == FluidPrototypeId.Exo);

        // check sink is not yet
        assert(!c->satisfied);
        assert(!world.get(c->getConnectionPoint(0))->satisfied);

        // connect sink and check it still is not
        NodeLogic.connect(world, b->getConnectionPoint(1), c->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);

        assert(b->satisfied);
        assert(world.get(b->getConnectionPoint(0))->satisfied);
        assert(world.get(b->getConnectionPoint(0))->currentItemType == FluidPrototypeId.Exo);
        assert(world.get(b->getConnectionPoint(1))->satisfied);
        assert(world.get(b->getConnectionPoint(1))->currentItemType == FluidPrototypeId.Exo);

        assert(!c->satisfied);
        assert(!world.get(c->getConnectionPoint(0))->satisfied);
    }

    /// <summary>
    /// A node with a Spark input and an Exo input is satisfied only when every input is. With only
    /// Spark linked, its Spark point is satisfied but the node is not; linking Exo satisfies both
    /// points and the node.
    /// </summary>
    public static unsafe void testMakeASandwich()
    {
        var world = PiperMain.p.game.world = new World();

        var a = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark }
        }, allocator));

        var b = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Exo }
        }, allocator));

        var c = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Spark },
            new() { connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Exo }
        }, allocator));

        // connect the spark to the sandwich
        NodeLogic.connect(world, a->getConnectionPoint(0), c->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);

        // we have the spark, but not the exo yet
        assert(!c->satisfied);
        assert(world.get(c->getConnectionPoint(0))->satisfied);
        assert(!world.get(c->getConnectionPoint(1))->satisfied);

        // connect the exo and check we have all our FluidPrototypeIds
        NodeLogic.connect(world, b->getConnectionPoint(0), c->getConnectionPoint(1));
        NodeLogic.updateIfNeeded(world);

        assert(c->satisfied);
        assert(world.get(c->getConnectionPoint(0))->satisfied);
        assert(world.get(c->getConnectionPoint(1))->satisfied);
    }

    /// <summary>
    /// Checks that direction is derived from the graph, not from connect's argument order. Both
    /// connect calls list the consumer-side point first, yet the distances run producer 0, c point
    /// 0 at 1, c point 1 at 2, consumer 3. Each stored directed pair points from the producer side
    /// to the consumer side.
    /// </summary>
    public static unsafe void testConnectionDirection()
    {
        var world = PiperMain.p.game.world = new World();

        var a = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark }
        }, allocator));

        var b = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Spark }
        }, allocator));

        var c = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.IntermediateConnection },
            new() { connectionType = ConnectionPointType.IntermediateConnection },
        }, allocator));

        // Consumer point first here, producer second on the next call: the reverse of the order
        // used in the other tests.
        NodeLogic.connect(world, b->getConnectionPoint(0), c->getConnectionPoint(1));
        NodeLogic.connect(world, c->getConnectionPoint(0), a->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);

        assert(world.get(a->getConnectionPoint(0))->distanceFromProducer == 0);
        assert(world.get(c->getConnectionPoint(0))->distanceFromProducer == 1);
        assert(world.get(c->getConnectionPoint(1))->distanceFromProducer == 2);
        assert(world.get(b->getConnectionPoint(0))->distanceFromProducer == 3);

        // One directed entry per connect call, two in all.
        assert(world.directedConnections.Count == 2);
        assert(world.directedConnections.Contains(new ConnectionPair(world,
            a->getConnectionPoint(0), c->getConnectionPoint(0))));
        assert(world.directedConnections.Contains(new ConnectionPair(world,
            c->getConnectionPoint(1), b->getConnectionPoint(0))));
    }

    /// <summary>
    /// Points that no producer reaches keep distanceFromProducer at -1. Two linked intermediate
    /// nodes alone stay at -1. Adding a node whose Aether output is connected to them still leaves
    /// them at -1, since that node's Spark input is fed by nothing.
    /// </summary>
    public static unsafe void testUnsatisfiedIntermediates()
    {
        World world = PiperMain.p.game.world = new World();

        var a = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.IntermediateConnection },
            new() { connectionType = ConnectionPointType.IntermediateConnection }
        }, allocator));

        var b = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.IntermediateConnection },
            new() { connectionType = ConnectionPointType.IntermediateConnection }
        }, allocator));

        NodeLogic.connect(world, a->getConnectionPoint(1), b->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);

        // Reads the point through the handle's p field rather than through world.get.
        assert(a->getConnectionPoint(0).p->distanceFromProducer == -1);
        assert(a->getConnectionPoint(1).p->distanceFromProducer == -1);

        assert(b->getConnectionPoint(0).p->distanceFromProducer == -1);
        assert(b->getConnectionPoint(0).p->distanceFromProducer == -1);

        var c = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Spark },
            new() { connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Aether },
        }, allocator));

        NodeLogic.connect(world, a->getConnectionPoint(0), c->getConnectionPoint(1));
        NodeLogic.updateIfNeeded(world);

        assert(a->getConnectionPoint(0).p->distanceFromProducer == -1);
        assert(a->getConnectionPoint(1).p->distanceFromProducer == -1);
        assert(b->getConnectionPoint(0).p->distanceFromProducer == -1);
        assert(b->getConnectionPoint(0).p->distanceFromProducer == -1);
        assert(c->getConnectionPoint(0).p->distanceFromProducer == -1);
        assert(c->getConnectionPoint(0).p->distanceFromProducer == -1);
    }

    /// <summary>
    /// Separates satisfied from consuming along a chain a, b, c, d. With no consumer attached,
    /// every reached point is satisfied but none is consuming. Attaching d makes every point
    /// satisfied and consuming. Cutting the link at c's point 0 leaves a and b satisfied but not
    /// consuming, and c and d neither.
    /// </summary>
    public static unsafe void testIsConsuming()
    {
        var world = PiperMain.p.game.world = new World();

        var a = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark }
        }, allocator));

        var b = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.IntermediateConnection },
            new() { connectionType = ConnectionPointType.IntermediateConnection }
        }, allocator));

        var c = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.IntermediateConnection },
            new() { connectionType = ConnectionPointType.IntermediateConnection }
        }, allocator));

        var d = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Spark }
        }, allocator));

        NodeLogic.connect(world, a->getConnectionPoint(0), b->getConnectionPoint(0));
        NodeLogic.connect(world, b->getConnectionPoint(1), c->getConnectionPoint(0));
        // Supply reaches through b into c, but nothing consumes yet.
        NodeLogic.updateIfNeeded(world);

        assert(world.get(a->getConnectionPoint(0))->satisfied);
        assert(!world.get(a->getConnectionPoint(0))->consuming);
        assert(world.get(b->getConnectionPoint(0))->satisfied);
        assert(!world.get(b->getConnectionPoint(0))->consuming);
        assert(world.get(b->getConnectionPoint(1))->satisfied);
        assert(!world.get(b->getConnectionPoint(1))->consuming);
        assert(world.get(c->getConnectionPoint(0))->satisfied);
        assert(!world.get(c->getConnectionPoint(0))->consuming);
        assert(world.get(c->getConnectionPoint(1))->satisfied);
        assert(!world.get(c->getConnectionPoint(1))->consuming);
        assert(!world.get(d->getConnectionPoint(0))->satisfied);
        assert(!world.get(d->getConnectionPoint(0))->consuming);

        // Completing the path to d is what turns consuming on along the whole chain.
        NodeLogic.connect(world, c->getConnectionPoint(1), d->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);

        assert(world.get(a->getConnectionPoint(0))->satisfied);
        assert(world.get(a->getConnectionPoint(0))->consuming);
        assert(world.get(b->getConnectionPoint(0))->satisfied);
        assert(world.get(b->getConnectionPoint(0))->consuming);
        assert(world.get(b->getConnectionPoint(1))->satisfied);
        assert(world.get(b->getConnectionPoint(1))->consuming);
        assert(world.get(c->getConnectionPoint(0))->satisfied);
        assert(world.get(c->getConnectionPoint(0))->consuming);
        assert(world.get(c->getConnectionPoint(1))->satisfied);
        assert(world.get(c->getConnectionPoint(1))->consuming);
        assert(world.get(d->getConnectionPoint(0))->satisfied);
        assert(world.get(d->getConnectionPoint(0))->consuming);

        // disconnect takes a single point and removes the link attached to it, here the one
        // between b and c.
        NodeLogic.disconnect(world, c->getConnectionPoint(0));
        NodeLogic.updateIfNeeded(world);

        assert(world.get(a->getConnectionPoint(0))->satisfied);
        assert(!world.get(a->getConnectionPoint(0))->consuming);
        assert(world.get(b->getConnectionPoint(0))->satisfied);
        assert(!world.get(b->getConnectionPoint(0))->consuming);
        assert(world.get(b->getConnectionPoint(1))->satisfied);
        assert(!world.get(b->getConnectionPoint(1))->consuming);
        assert(!world.get(c->getConnectionPoint(0))->satisfied);
        assert(!world.get(c->getConnectionPoint(0))->consuming);
        assert(!world.get(c->getConnectionPoint(1))->satisfied);
        assert(!world.get(c->getConnectionPoint(1))->consuming);
        assert(!world.get(d->getConnectionPoint(0))->satisfied);
        assert(!world.get(d->getConnectionPoint(0))->consuming);
    }

    /// <summary>
    /// Two big pipe splitters, each with a centre node (node 1) and a second node (node 0). Supply
    /// feeds splitter 0's centre point 0 and demand hangs on splitter 1's centre point 0. Demand is
    /// satisfied only once node 0 of the two splitters is connected. That link also connects centre
    /// points 1 and 3 to their counterparts; disconnecting it removes them again.
    /// </summary>
    public static unsafe void testBigPipeSplitter()
    {
        var world = PiperMain.p.game.world = new World();

        // Allocates a prop slot and sets its prototype before setupProp, since setup runs on the
        // prop's prototype id.
        PropHandle makeSplitter()
        {
            var splitter = world.props.allocate(allocator);
            var splitterPtr = world.get(splitter);
            splitterPtr->prototypeId = PropPrototypeId.BigPipeSplitter;
            PropLogic.setupProp(world, splitterPtr, allocator);
            return splitter;
        }

        // Set before either splitter is built or connected, so setup and the later connects see
        // the research as unlocked.
        world.data.researchData.setUnlocked(ResearchId.PipeEnlargement, true);

        var splitterHandle0 = makeSplitter();
        var splitterHandle1 = makeSplitter();

        var splitterCenterNode0 = world.get(splitterHandle0)->getNode(1);
        var splitterCenterNode1 = world.get(splitterHandle1)->getNode(1);

        var supplyAnchor = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark }
        }, allocator));

        var demandAnchor = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> {
            new() { connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Spark }
        }, allocator));

        NodeLogic.connect(world,
            supplyAnchor->getConnectionPoint(0),
            world.get(splitterCenterNode0)->getConnectionPoint(0));

        NodeLogic.connect(world,
            demandAnchor->getConnectionPoint(0),
            world.get(splitterCenterNode1)->getConnectionPoint(0));

        NodeLogic.updateIfNeeded(world);

        // The splitters are not linked yet, so supply cannot reach the demand side.
        assert(!demandAnchor->satisfied);

        // tryGet gives null when the handle refers to no live object, showing centre point 1 has
        // no connection yet.
        assert(world.tryGet(world.get(splitterCenterNode0)
            ->getConnectionPoint(1).p->connectedTo) == null);

        var splitter0Node2 = world.get(splitterHandle0)->getNode(0);
        var splitter1Node2 = world.get(splitterHandle1)->getNode(0);

        // Linking node 0 of the two splitters is the only connect call made between them.
        NodeLogic.connect(world,
            world.get(splitter0Node2)->getConnectionPoint(0),
            world.get(splitter1Node2)->getConnectionPoint(0));

        NodeLogic.updateIfNeeded(world);

        var demandLeft0 = world.get(splitterCenterNode0)->getConnectionPoint(1);
        var demandLeft1 = world.get(splitterCenterNode1)->getConnectionPoint(1);

        var demandRight0 = world.get(splitterCenterNode0)->getConnectionPoint(3);
        var demandRight1 = world.get(splitterCenterNode1)->getConnectionPoint(3);

        // The side points of the two centre nodes were never connected directly, yet now point at
        // each other.
        assert(world.get(demandLeft0)->connectedTo.Equals(demandLeft1));
        assert(world.get(demandRight0)->connectedTo.Equals(demandRight1));

        assert(demandAnchor->satisfied);
        assert(world.get(demandAnchor->getConnectionPoint(0))->currentItemType ==
            FluidPrototypeId.Spark);

        // Disconnecting node 0 on one splitter is enough to remove both side links below.
        NodeLogic.disconnect(world, 
            world.get(splitter0Node2)->getConnectionPoint(0));

        NodeLogic.updateIfNeeded(world);

        assert(world.tryGet(world.get(demandLeft0)->connectedTo) == null);
        assert(world.tryGet(world.get(demandLeft1)->connectedTo) == null);

        // With the side links gone, the demand anchor loses its supply again.
        assert(!demandAnchor->satisfied);
    }

    /// <summary>
    /// A new PropAllocator holds at least two free slabs. allocate hands them out in order, so slab
    /// 0 gets header index 1 and slab 1 gets index 2. Freeing marks both unallocated and makes
    /// tryGet on the old handles return null. Allocating again reuses the same two slabs in the
    /// same order with the same indices.
    /// </summary>
    public static unsafe void testSlabAllocator()
    {
        var propAllocator = new PropAllocator();

        var startingNumSlabs = propAllocator.slabs.size;
        assert(startingNumSlabs >= 2);

        var a = propAllocator.slabs.get(0);
        assert(!a->slabHeader.allocated);

        var b = propAllocator.slabs.get(1);
        assert(!b->slabHeader.allocated);

        // The returned handle resolves through get to the first slab's pointer.
        var ax = propAllocator.allocate(allocator);
        assert(propAllocator.get(ax) == a);
        assert(a->slabHeader.allocated);
        assert(a->slabHeader.index == 1);

        var bx = propAllocator.allocate(allocator);
        assert(propAllocator.get(bx) == b);
        assert(b->slabHeader.allocated);
        assert(b->slabHeader.index == 2);

        propAllocator.free(ax);
        propAllocator.free(bx);

        // Checked before reallocation, while the slabs are still free.
        assert(propAllocator.tryGet(ax) == null);
        assert(propAllocator.tryGet(bx) == null);

        assert(!a->slabHeader.allocated);
        assert(!b->slabHeader.allocated);

        var ax2 = propAllocator.allocate(allocator);
        assert(propAllocator.get(ax2) == a);
        assert(a->slabHeader.allocated);
        assert(a->slabHeader.index == 1);

        var bx2 = propAllocator.allocate(allocator);
        assert(propAllocator.get(bx2) == b);
        assert(b->slabHeader.allocated);
        assert(b->slabHeader.index == 2);
    }

    /// <summary>
    /// For each of the 32 positions in an int, sets that bit alone and checks it is the only one
    /// reading true, including bit 31, the sign bit. The bit is cleared afterwards, so each round
    /// starts from zero.
    /// </summary>
    public static void testBit32()
    {
        var b = 0b0;
        for (var i = 0; i < 32; i++)
        {
            Bit.set(ref b, i, true);

            for (var a = 0; a < 32; a++)
            {
                if (i == a)
                    assert(Bit.get(b, a));
                else
                    assert(!Bit.get(b, a));
            }

            // Clearing restores zero, which the next round's "only one bit set" check depends on.
            Bit.set(ref b, i, false);
        }
    }

    /// <summary>
    /// The same single-bit walk for a byte over positions 0 to 7.
    /// </summary>
    public static void testBit8()
    {
        byte b = 0b0;
        for (var i = 0; i < 8; i++)
        {
            Bit.set(ref b, i, true);

            for (var a = 0; a < 8; a++)
            {
                if (i == a)
                    assert(Bit.get(b, a));
                else
                    assert(!Bit.get(b, a));
            }

            Bit.set(ref b, i, false);
        }
    }

    /// <summary>
    /// The allocator is created first because the graph, splitter and slab tests pass it in. The
    /// Bit tests run before any world is built.
    /// </summary>
    public static void testsMain()
    {
        allocator = new AllocatorContext();

        testBit32();
        testBit8();

        testOneOutput();
        testOneInputOneOutput();
        testIntermediate();
        testIntermediateWrongType();
        testMakeASandwich();
        testUnsatisfiedIntermediates();
        testConnectionDirection();
        testIsConsuming();

        testBigPipeSplitter();
        testSlabAllocator();

        // Clears the last test's world from the game so it is not left installed after the run.
        PiperMain.p.game.world = null;
        // Reached only if no assert threw along the way.
        Debug.Log("all tests passed successfully!");
    }
}
