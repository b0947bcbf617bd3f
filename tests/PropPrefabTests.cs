using System;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Props shown by the game's own syncer (SystemSync → PropSyncer → the behaviour's setup, Start and Update) from their
/// PropPrefabs placeholders, the player beside them, with the ErrorHandler on. A prop that throws ends the test host;
/// the lines written before it name the prop and the error.
/// </summary>
public unsafe class PropPrefabTests : IDisposable
{
    private static PiperGame game;
    private static World world;

    /// <summary> A new world, shown as after a load, with the player in the game. </summary>
    public PropPrefabTests()
    {
        game = TestGame.start();
        world = TestGame.newWorld();
        // Space leaves the menu. Up to 600 frames are allowed for interaction to start, or the
        // assert fails.
        Engine.PressKey(KeyCode.Space);
        for (int i = 0; i < 600 && !game.interactionModeSelector.interactionActive; i++)
            Engine.RunFrame();
        Assert.True(game.interactionModeSelector.interactionActive);
    }

    public void Dispose()
    {
        // xUnit calls Dispose after each test.
        TestGame.newWorld(); // the next test starts without these props
    }

    private static Vec3f besidePlayer(float x, float z) => (Vec3f)(game.playerObject.transform.position + new Vector3(x, 0, z));

    private static Prop* place(PropPrototypeId id, Vec3f at)
    {
        game.inputActionManager.add(new PlacePropData { propPrototypeId = id, position = at });
        // 15 frames cover at least one 12-tick refresh.
        for (int i = 0; i < 15; i++) // Platform, Consolidator and the points refresh every 6th or 12th tick
            Engine.RunFrame();
        // Found again by prototype and position; null if the placement did not land.
        return new PropNetworkIdentifier { propPrototypeId = id, position = at }.tryGet(world);
    }

    private static ConnectionPoint* point(Prop* prop, int index) => world.get(world.get(prop->getNode(0))->getConnectionPoint(index));

    [Fact]
    public void everyPropIsShownRunsItsFramesAndIsAimedAtWithoutThrowing()
    {
        // The ErrorHandler ends the host before the stand-in prints an exception: print it first
        Application.LogCallback print = (message, stack, type) => Console.Error.WriteLine(type + ": " + message + "\n" + stack);
        Application.logMessageReceived += print;
        var ids = PropPrototypes.instance.prototypes.Where(p => p != null).Select(p => p.id).ToArray();
        try
        {
            for (int i = 0; i < ids.Length; i++)
            {
                Console.Error.WriteLine("PropPrefabTests: showing " + ids[i]);
                // Twelve props to a row, 3 apart. Example: i = 13 gives x = 2 + 1*3 = 5 and z = (1
                // - 5)*3 = -12.
                var prop = place(ids[i], besidePlayer(2 + i % 12 * 3, (i / 12 - 5) * 3));
                var shown = game.syncer.propSyncer.tryGet(prop->getHandleToSelf());
                Assert.True(shown != null, ids[i] + " is not shown");
                if (shown is CollectableItemBehavior collectable) // the item a level's collectable gives, as SystemSync copies it
                    prop->data.collectable.givenItem = collectable.editorOnly_givenItem;
                // What aiming at it and its parts shows: highlight, verb and tooltip
                foreach (var aimed in shown.GetComponentsInChildren<Component>()) // only what is active can be aimed at
                {
                    if (aimed is IGetHighlighted h) { h.HighlightOn(); h.HighlightOff(); }
                    if (aimed is IInteractable interactable) interactable.GetPrimaryVerb(out _, out _, out _);
                    if (aimed is TooltipProvider tooltips) tooltips.createTooltips(TooltipRequestTags.Normal);
                }
            }
        }
        finally { Application.logMessageReceived -= print; }
    }

    [Fact]
    public void aMachineTurnedWhereItStandsIsShownOnceTurned()
    {
        var at = besidePlayer(2, 0);
        place(PropPrototypeId.Fabricator, at);
        // Moved to the spot where it already stands, turned 90 degrees about y.
        game.inputActionManager.add(new MovePropData { prop = new PropNetworkIdentifier { propPrototypeId = PropPrototypeId.Fabricator, position = at }, position = at, eulerRotation = new Vec3f(0, 90, 0) });
        for (int i = 0; i < 15; i++)
            Engine.RunFrame();

        // Inactive FabricatorBehaviours may exist; exactly one active one must.
        var shown = Assert.Single(Object.FindObjectsByType<FabricatorBehavior>(FindObjectsSortMode.None), b => b.isActiveAndEnabled);
        Assert.Equal(90, shown.transform.eulerAngles.y, 3);
    }

    [Fact]
    public void aPipeFromASourceThroughAFreePointFeedsAMachineWhileShown()
    {
        var source = place(PropPrototypeId.SourceSingle, besidePlayer(2, 0));
        var machine = place(PropPrototypeId.Fabricator, besidePlayer(6, 0));
        world.data.inventory.setCount(InventoryItemPrototypeId.Obtainium, 100);
        // addPipe returns the new sphere's free point, which the second pipe starts from as an
        // existing point.
        var sphereEnd = game.inputActionManager.addPipe(point(source, 0), besidePlayer(4, 1));
        game.inputActionManager.addPipe(new PipeTargetNetworkIdentifier { isExistingPoint = true, u = { connectionPoint = sphereEnd } }, point(machine, 0));
        for (int i = 0; i < 15; i++)
            Engine.RunFrame();

        var sphere = new PropNetworkIdentifier { propPrototypeId = PropPrototypeId.IntermediatePipeSphere, position = besidePlayer(4, 1) }.tryGet(world);
        var shown = game.syncer.propSyncer.tryGet(sphere->getHandleToSelf());
        // The sphere's collider is sized by its pipe type's radius.
        Assert.Equal(Constants.pipeTypeRadii[point(sphere, 0)->pipeType], shown.GetComponent<SphereCollider>().radius);
        // The machine ends up on the sphere's point 1, the one a pipe carries on from.
        Assert.True(world.tryGet(point(machine, 0)->connectedTo) == point(sphere, 1));
        Assert.True(world.get(machine->getNode(0))->satisfied);
    }
}
