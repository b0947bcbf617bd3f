/*
 * Places real props into a fresh world and wires them with the same calls that player actions use,
 * then checks which machines end up satisfied. Handles are kept from one step to the next and
 * compared after each update, disconnect, delete or reload. Each test gets its own instance, and
 * therefore its own world from TestGame.newWorld. The helpers resolve handles on every call, so a
 * freed object shows up as a null tryGet instead of a stale pointer.
 */
using System;
using System.Linq;
using System.Text;
using Xunit;

/// <summary>
/// The pipe network's rules on real props, placed and piped with the calls InputActionManager.apply makes for
/// PlaceProp, PlacePipe, DisconnectPipe and DeleteProp (the bare-node cases are in src/Scripts/Tests.cs).
/// </summary>
public unsafe class PipeNetworkTests
{
    private readonly World world = TestGame.newWorld();
    private readonly AllocatorContext allocator = new AllocatorContext();

    /// <summary>
    /// The prototype id and position are written before setupProp runs, since setupProp is handed
    /// the prop with those fields already set. The returned handle, not the pointer, is what later
    /// lookups and staleness checks go through.
    /// </summary>
    private PropHandle place(PropPrototypeId id, float x)
    {
        var prop = world.get(world.props.allocate(allocator));
        prop->prototypeId = id;
        prop->position = new Vec3f(x, 0, 0);
        PropLogic.setupProp(world, prop, allocator);
        return prop->getHandleToSelf();
    }

    private ConnectionPointHandle point(PropHandle prop, int node, int index)
    {
        // Walks from prop to node handle to point handle. The result is a handle, so it stays
        // comparable across a save and load.
        return world.get(world.get(prop)->getNode(node))->getConnectionPoint(index);
    }

    /// <summary> A pipe from a point to a new sphere at x, as PlacePipe lays it; the pipe goes on from the sphere's point 1. </summary>
    private PropHandle pipeToNewSphere(ConnectionPointHandle from, float x)
    {
        var sphere = place(PropPrototypeId.IntermediatePipeSphere, x);
        // Both sphere points copy the pipe type of the starting point, so the onward pipe from
        // point 1 has the same type. Only point 0 is connected here, and point 1 is left open for
        // the caller.
        world.get(point(sphere, 0, 0))->pipeType = world.get(from)->pipeType;
        world.get(point(sphere, 0, 1))->pipeType = world.get(from)->pipeType;
        NodeLogic.connect(world, from, point(sphere, 0, 0));
        return sphere;
    }

    /// <summary> Spark source at 0, pipe to a sphere at 2, on to a Fabricator (Spark input) at 4. </summary>
    private (PropHandle source, PropHandle sphere, PropHandle machine) sparkLine()
    {
        var source = place(PropPrototypeId.SourceSingle, 0);
        var machine = place(PropPrototypeId.Fabricator, 4);
        var sphere = pipeToNewSphere(point(source, 0, 0), 2);
        NodeLogic.connect(world, point(sphere, 0, 1), point(machine, 0, 0));
        return (source, sphere, machine);
    }

    /// <summary>
    /// One update runs before node 0's flag is read, so the answer reflects the latest connect or
    /// disconnect. It takes the world as a parameter so it works on a loaded copy too.
    /// </summary>
    private bool satisfied(World w, PropHandle prop)
    {
        w.update();
        return w.get(w.get(prop)->getNode(0))->satisfied;
    }

    [Fact]
    public void everyFluidIsShownByItsOwnName()
    {
        // Distinct drops enum aliases, so two ids that share a value count once.
        var names = Enum.GetValues<FluidPrototypeId>().Distinct().Select(id => FluidPrototypes.instance[id].englishName).ToArray();
        Assert.Equal(names.Length, names.Distinct().Count());
    }

    [Fact]
    public void sourceFeedsAMachineOfItsFluidThroughASphereButNotOneOfAnother()
    {
        var (source, _, machine) = sparkLine();
        // A second, separate line carries Flux into another Fabricator, whose input expects Spark.
        var flux = place(PropPrototypeId.SourceFlux, 10);
        var other = place(PropPrototypeId.Fabricator, 14);
        var fluxSphere = pipeToNewSphere(point(flux, 0, 0), 12);
        NodeLogic.connect(world, point(fluxSphere, 0, 1), point(other, 0, 0));

        Assert.True(satisfied(world, machine));
        Assert.True(world.get(point(source, 0, 0))->consuming);
        Assert.False(satisfied(world, other));
        // The Flux does reach the sphere's outgoing point, so that machine is unsatisfied because
        // of the fluid type, not because the fluid never arrived.
        Assert.Equal(FluidPrototypeId.Flux, world.get(point(fluxSphere, 0, 1))->currentItemType);
    }

    [Fact]
    public void disconnectingUnsatisfiesAndASphereLeftWithoutPipesIsRemoved()
    {
        var (source, sphere, machine) = sparkLine();
        Assert.True(satisfied(world, machine));
        int obtainium = world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium);

        PropLogic.disconnect(world, world.get(point(machine, 0, 0)));
        Assert.False(satisfied(world, machine));
        // The sphere keeps its pipe to the source, so it stays satisfied on its own.
        Assert.True(satisfied(world, sphere));
        Assert.Equal(obtainium + 2, world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium));

        // These handles are taken before the last pipe goes, because afterwards there is nothing
        // left to look them up from.
        var sphereNode = world.get(sphere)->getNode(0);
        var spherePoint = point(sphere, 0, 0);
        PropLogic.disconnect(world, world.get(point(source, 0, 0)));
        Assert.True(world.tryGet(sphere) == null);
        Assert.True(world.tryGet(sphereNode) == null);
        Assert.True(world.tryGet(spherePoint) == null);
    }

    [Fact]
    public void bigPipeSplitterPairJoinsItsHiddenPointsThroughASphereAndUnjoinsWhenTheLinkBreaks()
    {
        var source = place(PropPrototypeId.SourceSingle, 0);
        var a = place(PropPrototypeId.BigPipeSplitter, 2);
        var b = place(PropPrototypeId.BigPipeSplitter, 8);
        var machine = place(PropPrototypeId.Fabricator, 10);
        // Node 1 point 0 of each splitter is its plain side, and node 0 point 0 is the side joined
        // through the sphere at x 5.
        NodeLogic.connect(world, point(source, 0, 0), point(a, 1, 0));
        NodeLogic.connect(world, point(b, 1, 0), point(machine, 0, 0));
        var bigSphere = pipeToNewSphere(point(a, 0, 0), 5);
        NodeLogic.connect(world, point(bigSphere, 0, 1), point(b, 0, 0));

        Assert.True(satisfied(world, machine));
        // Once a and b are linked, their hidden node 1 points 1 and 3 are paired directly to each
        // other.
        Assert.True(world.get(point(a, 1, 1))->connectedTo == point(b, 1, 1));
        Assert.True(world.get(point(a, 1, 3))->connectedTo == point(b, 1, 3));

        PropLogic.disconnect(world, world.get(point(b, 0, 0)));
        Assert.False(satisfied(world, machine));
        Assert.True(world.get(point(a, 1, 1))->connectedTo == null);
        Assert.True(world.get(point(b, 1, 3))->connectedTo == null);
    }

    [Fact]
    public void deletingAPropFreesItsNodesAndPointsAndItsHandleGoesStale()
    {
        var (source, sphere, machine) = sparkLine();
        var node = world.get(machine)->getNode(0);
        var input = point(machine, 0, 0);

        PropLogic.deleteProp(world, world.get(machine));
        Assert.True(world.tryGet(node) == null);
        Assert.True(world.tryGet(input) == null);
        Assert.True(world.get(point(sphere, 0, 1))->connectedTo == null);
        var again = place(PropPrototypeId.Fabricator, 4);
        // The new Fabricator lands in the freed slot with the same real.v, yet the old handle no
        // longer resolves while the new one does.
        Assert.Equal(machine.real.v, again.real.v);
        Assert.True(world.tryGet(machine) == null);
        Assert.True(world.tryGet(again) != null);

        // a sphere frees itself when its last pipe goes, in the middle of its own deletion
        PropLogic.deleteProp(world, world.get(sphere));
        Assert.True(world.tryGet(sphere) == null);
        Assert.True(world.get(point(source, 0, 0))->connectedTo == null);
    }

    [Fact]
    public void saveAndLoadKeepTheNetworkAndItsSatisfactionAndRefuseGarbage()
    {
        var (source, sphere, machine) = sparkLine();
        Assert.True(satisfied(world, machine));
        byte[] bytes = world.save();
        Assert.True(World.TryReadSaveVersion(bytes, out int version, out _));
        Assert.Equal(Constants.saveVersion, version);

        var loaded = TestGame.newWorld(); // the same handles hold in the loaded world
        loaded.load(bytes);
        // Two directed links survive the round trip: source to sphere, and sphere to machine.
        Assert.Equal(2, loaded.directedConnections.Count);
        Assert.True(loaded.get(point(sphere, 0, 1))->connectedTo == point(machine, 0, 0));
        Assert.True(satisfied(loaded, machine));
        PropLogic.disconnect(loaded, loaded.get(point(source, 0, 0)));
        Assert.False(satisfied(loaded, machine));

        Assert.False(World.TryReadSaveVersion(Encoding.UTF8.GetBytes("junk"), out _, out _));
        // Assert.Throws needs the exact Exception type, not a subclass.
        Assert.Throws<Exception>(() => TestGame.newWorld().load(Encoding.UTF8.GetBytes("not a save, only some text")));
    }
}
