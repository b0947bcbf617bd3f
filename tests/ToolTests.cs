/*
 * Exercises the player's tool modes one simulated tick at a time and checks the actions each tool
 * queues and the text it puts on screen. fresh starts the game, opens a world, presses Space until
 * interaction is active and picks a mode. tick then presses keys and runs one frame in which the
 * Hook, with the game component disabled, fakes the look-ray hit and runs the selector, collecting
 * the queued actions without applying them. apply feeds chosen actions back through a full enabled
 * frame. The static game and hook are shared by every test, so fresh must run before tick, apply
 * or prop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The player's tools in the running game: the player's aim is put where the look-ray would hit, the keys go through
/// InputFixed as PiperGame passes them, and the selector runs the active tool.
/// </summary>
public class ToolTests
{
    /// <summary> Runs the test's tick inside a frame, where the engine's keys are down; keeps what it throws. </summary>
    private class Hook : MonoBehaviour
    {
        /// <summary>
        /// Invoked on every Update while set; tick sets it for exactly one frame and clears it
        /// afterwards so later frames run nothing.
        /// </summary>
        public Action run;
        /// <summary>
        /// Holds the exception from a failing run, because anything thrown inside Update would
        /// otherwise stay inside the frame instead of failing the test.
        /// </summary>
        public Exception thrown;

        private void Update()
        {
            try { run?.Invoke(); }
            catch (Exception e) { thrown = e; }
        }
    }

    private static PiperGame game;
    private static Hook hook;
    /// <summary>
    /// Read through whichever game fresh started last, so it never points at a selector from an
    /// earlier test's game.
    /// </summary>
    private static InteractionModeSelector selector => game.interactionModeSelector;

    /// <summary> The game awake in a fresh world, with the given mode active. </summary>
    private static World fresh(InteractionMode mode = null)
    {
        game = TestGame.start();
        // The hook object is created once and reused by later tests; only its run delegate changes
        // per tick.
        hook ??= new GameObject("ToolTestHook").AddComponent<Hook>();
        var world = TestGame.newWorld();
        Engine.PressKey(KeyCode.Space);
        // Space starts interaction, which can take several frames; after 600 frames without it the
        // assertion below fails the test instead of looping forever.
        for (int i = 0; i < 600 && !selector.interactionActive; i++)
            Engine.RunFrame();
        Assert.True(selector.interactionActive);
        selector.SkipToMode(mode ?? selector.allModes[0]);
        return world;
    }

    /// <summary>
    /// Calls TestGame.start itself, so a test can fetch and configure a mode before fresh activates
    /// it; First throws if no mode of type T exists.
    /// </summary>
    private static T mode<T>() where T : InteractionMode => TestGame.start().interactionModeSelector.allModes.OfType<T>().First();

    /// <summary>
    /// One tick of the tools as PiperGame.FixedUpdate runs it, the look-ray hitting target at distance (nothing if null),
    /// with the keys pressed this tick. Returns the actions the tool queued; they are not applied.
    /// </summary>
    private static List<InputAction> tick(GameObject target, float distance, params KeyCode[] pressed)
    {
        // Keys are pressed before the frame so they are down when the hook's Update runs.
        foreach (var key in pressed)
            Engine.PressKey(key);
        var queued = new List<InputAction>();
        hook.run = () =>
        {
            // Pressed keys are gathered before the selector reads input, and InputFixed.update
            // runs only after the tool has acted, keeping the fixed-step input order.
            InputFixed.accumulateUpdate();
            var player = game.playerObject;
            // Only one hit is ever faked, and its distance comes from the argument rather than
            // real geometry, so a test can put a target out of reach simply by passing a larger
            // distance.
            player.raycastHitsCount = target == null ? 0 : 1;
            if (target != null)
                player.raycastHits[0] = new RaycastHit
                {
                    collider = target.GetComponent<Collider>(), point = target.transform.position,
                    normal = Vector3.up, distance = distance,
                };
            // Clearing first means the returned list holds only what this one tick queued.
            game.inputActionManager.myInputActions.Clear();
            selector.doUpdate();
            queued.AddRange(game.inputActionManager.myInputActions.Select(a => a.v));
            InputFixed.update();
        };
        // Disabling the game component keeps its own frame methods from also running the tools or
        // applying the queue during this frame; it is re-enabled right after.
        game.enabled = false;
        Engine.RunFrame();
        game.enabled = true;
        hook.run = null;
        // The tool's exception is wrapped as the inner exception, so the test fails with the
        // original stack.
        if (hook.thrown != null)
            throw new Exception("tool tick failed", hook.thrown);
        return queued;
    }

    /// <summary> A whole frame of the game: applies the queued actions and builds the props' objects. </summary>
    private static void apply(List<InputAction> actions)
    {
        // Only the given actions are applied, in list order, during a frame with the game enabled.
        game.inputActionManager.myInputActions.Clear();
        foreach (var a in actions)
            game.inputActionManager.add(a);
        Engine.RunFrame();
    }

    /// <summary> Where the player's eye is, plus an offset. </summary>
    private static Vector3 near(float x, float y, float z) => game.playerObject.characterCamera.transform.position + new Vector3(x, y, z);

    /// <summary> A floor or wall the tools can build on. </summary>
    private static GameObject surface(Vector3 at)
    {
        var go = new GameObject("Surface");
        go.AddComponent<BoxCollider>();
        go.AddComponent<PlacementTargetProvider>().AllowedPlacementTypes =
            PlacementTargetProvider.PlacementTypes.Pipes | PlacementTargetProvider.PlacementTypes.Buildings;
        go.transform.position = at;
        return go;
    }

    /// <summary> A prop placed in the world, and its object as the game builds it from its PropPrefabs placeholder. </summary>
    private static T prop<T>(PropPrototypeId id, Vector3 at) where T : PropBehaviour
    {
        // Both the placement and the object lookup use the same position, so Single finds exactly
        // the new prop and throws if there are none or several there.
        apply(new List<InputAction> { new PlacePropData { propPrototypeId = id, position = (Vec3f)at } });
        var behaviour = Object.FindObjectsByType<T>(FindObjectsSortMode.None).Single(b => b.transform.position == at);
        // The collider lets tick hand the prop to the fake look-ray, which reads its Collider.
        behaviour.gameObject.AddComponent<BoxCollider>();
        return behaviour;
    }

    /// <summary>
    /// The text dump of the current UI, searched for labels and prompts.
    /// </summary>
    private static string screen() => UnityEngine.StandIn.UI.Screen();

    [Fact]
    public void modeKeysSwitchTheToolAndMenusFreeThePlayer()
    {
        fresh();
        // Alpha2 selects the move tool.
        tick(null, 0, KeyCode.Alpha2);
        Assert.IsType<MoveObjectInteraction>(selector.CurrentMode);
        Assert.Contains("#mode-label \"Move Machine mode\"", screen());

        // Lights are not researched: its key does nothing and its icon is hidden
        tick(null, 0, KeyCode.Alpha4);
        Assert.IsType<MoveObjectInteraction>(selector.CurrentMode);
        Assert.DoesNotContain("icon-light-mode", screen());
        // Skipping to the light mode directly enables it although its key did not, and the label
        // is left showing the move mode.
        selector.SkipToMode(mode<LightPlacerInteraction>());
        Assert.True(selector.CurrentMode.enabled);
        Assert.Contains("#mode-label \"Move Machine mode\"", screen());

        // V toggles pipe vision, and back to the first mode
        tick(null, 0, KeyCode.V);
        Assert.IsType<PipeVisionInteractionMode>(selector.CurrentMode);
        Assert.Contains("#mode-label \"Pipe vision\"", screen());
        tick(null, 0, KeyCode.V);
        Assert.IsType<SuperTool>(selector.CurrentMode);

        // The paint tool is a stub: a click does nothing
        selector.SkipToMode(mode<PipePaintTool>());
        Assert.Empty(tick(surface(near(0, -1, 2)), 2, KeyCode.Mouse0));
        // Switches back by index to the first mode before the menu checks.
        selector.SkipToMode(0);

        // Esc and F1 free the cursor and stop the tools; closing them locks the player again
        foreach (var key in new[] { KeyCode.Escape, KeyCode.F1 })
        {
            // Each key is pressed twice, one frame apart: the first press opens its menu and stops
            // the tools, the second closes it again.
            Engine.PressKey(key);
            Engine.RunFrame();
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.False(selector.interactionActive);
            Engine.PressKey(key);
            Engine.RunFrame();
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.True(selector.interactionActive);
        }
    }

    [Fact]
    public void pipeToolStartsAtAConnectionAndPlacesOnAWallItCanAfford()
    {
        var world = fresh(mode<PipeInteraction>());
        // The compressor's connection point is where a new pipe may start.
        var end = prop<CompressorBehavior>(PropPrototypeId.Compressor, near(0, -1, 2)).GetComponentInChildren<ConnectionPointBody>();
        // The connection's interaction collider, as the prop's art carries it
        var grip = new GameObject("Grip") { layer = 8 }; // the pipe-end layer, whose mask is Constants.LAYER_PIPE_END
        // The object stays inactive while its components are added, so the interaction collider's
        // body is already set when it wakes on activation.
        grip.SetActive(false);
        grip.transform.SetParent(end.transform, false);
        grip.AddComponent<BoxCollider>();
        grip.AddComponent<ConnectionInteractionCollider>().body = end;
        grip.SetActive(true);

        // Hovering without a click shows the start prompt; the click that follows starts a pipe
        // but queues nothing.
        tick(grip, 2);
        Assert.Contains("Start new pipe", screen());
        Assert.Empty(tick(grip, 2, KeyCode.Mouse0));

        // A surface that takes no pipes, then one that does
        var wall = surface(near(1.5f, -1, 2));
        // Allowing only buildings makes the surface refuse the pipe end.
        wall.GetComponent<PlacementTargetProvider>().AllowedPlacementTypes = PlacementTargetProvider.PlacementTypes.Buildings;
        Assert.Empty(tick(wall, 2, KeyCode.Mouse0));
        wall.GetComponent<PlacementTargetProvider>().AllowedPlacementTypes = PlacementTargetProvider.PlacementTypes.Pipes;

        // With no Obtainium the pipe cannot be paid for, so the click queues nothing and names the
        // missing item.
        world.data.inventory.setCount(InventoryItemPrototypeId.Obtainium, 0);
        Assert.Empty(tick(wall, 2, KeyCode.Mouse0));
        Assert.Contains("more Obtainium", screen());

        world.data.inventory.setCount(InventoryItemPrototypeId.Obtainium, 100);
        Assert.Equal(InputActionType.PlacePipe, Assert.Single(tick(wall, 2, KeyCode.Mouse0)).type);
    }

    [Fact]
    public void propPlacerPlacesOnASurfaceInReach()
    {
        var placer = mode<ObjectPlacerInteraction>();
        placer.currentlyPlacing = PropPrototypeId.Crimper; // (the Compressor needs a Fridge Zone)
        var world = fresh(placer);
        // One LogOfMagnetism is exactly the crimper's cost here: after placing, the count is 0.
        world.data.inventory.setCount(InventoryItemPrototypeId.LogOfMagnetism, 1);
        var floor = surface(near(0, -1.5f, 3));

        // One unit past maxPlacementDistance is refused even on a valid surface.
        Assert.Empty(tick(floor, placer.maxPlacementDistance + 1, KeyCode.Mouse0));
        Assert.Contains("Can't place here", screen());

        var placed = Assert.Single(tick(floor, 3, KeyCode.Mouse0));
        Assert.Equal(PropPrototypeId.Crimper, placed.data.placePropWithCost.propPrototypeId);
        apply(new List<InputAction> { placed });
        Assert.Equal(0, world.data.inventory.getCount(InventoryItemPrototypeId.LogOfMagnetism));
        // The built crimper sits at the floor's position, where the faked hit point was.
        Assert.Single(Object.FindObjectsByType<CrimperBehaviour>(FindObjectsSortMode.None), c => c.transform.position == floor.transform.position);
    }

    [Fact]
    public void researchNodePlacerPlacesANodeOnlyOncePerResearch()
    {
        var placer = mode<ResearchNodePlacerInteraction>();
        placer.researchIdToPlace = ResearchId.Platforms;
        var world = fresh(placer);
        var node = PropPrototypes.instance[PropPrototypeId.ResearchNode];
        // Stocks exactly the node's craft cost so only the already-built rule can block the second
        // click.
        world.data.inventory.setCount(node.craftCostItemId, node.craftCost);
        var floor = surface(near(0, -1.5f, 3));

        var placed = Assert.Single(tick(floor, 3, KeyCode.Mouse0));
        Assert.Equal(ResearchId.Platforms, placed.data.placeResearchNode.researchId);

        // Once the node counts as built, the same click queues nothing and the screen says so.
        world.data.researchNodesBuilt.setNodeBuilt(ResearchId.Platforms, true);
        Assert.Empty(tick(floor, 3, KeyCode.Mouse0));
        Assert.Contains("is already built", screen());
    }

    [Fact]
    public void lampToolPlacesWithALightUnitAndRemovesOnRightClick()
    {
        var world = fresh();
        world.data.researchData.setUnlocked(ResearchId.Lights, true);
        selector.SkipToMode(mode<LightPlacerInteraction>());
        var wall = surface(near(0, 0, 3));

        // Without a LightUnit the click queues nothing; with one it queues a lamp placement.
        Assert.Empty(tick(wall, 3, KeyCode.Mouse0));
        world.data.inventory.setCount(InventoryItemPrototypeId.LightUnit, 1);
        Assert.Equal(PropPrototypeId.PlaceableLamp, Assert.Single(tick(wall, 3, KeyCode.Mouse0)).data.placePropWithCost.propPrototypeId);

        var lamp = prop<PlaceableLampBehavior>(PropPrototypeId.PlaceableLamp, near(1, 0, 3));
        // Right click on a placed lamp queues its removal as a Disintegrate action.
        Assert.Equal(InputActionType.Disintegrate, Assert.Single(tick(lamp.gameObject, 3, KeyCode.Mouse1)).type);
    }

    [Fact]
    public void moveToolPicksAMachineAndPlacesItInReach()
    {
        fresh(mode<MoveObjectInteraction>());
        var machine = prop<CrimperBehaviour>(PropPrototypeId.Crimper, near(0, -1.5f, 2));
        var floor = surface(near(2, -1.5f, 3));

        // The first click picks the machine up and queues nothing; the move is queued only on a
        // later click in range.
        Assert.Empty(tick(machine.gameObject, 2, KeyCode.Mouse0));
        // One unit past interactionRange is refused with a message.
        Assert.Empty(tick(floor, mode<MoveObjectInteraction>().interactionRange + 1, KeyCode.Mouse0));
        Assert.Contains("Can't place here", screen());

        var moved = Assert.Single(tick(floor, 3, KeyCode.Mouse0));
        Assert.Equal(InputActionType.MoveProp, moved.type);
        // The queued move targets the hit point, which tick set to the floor's position.
        Assert.Equal(floor.transform.position, (Vector3)moved.data.moveProp.position);
    }

    [Fact]
    public void removeToolTakesAHeldClickAndRefundsTheCost()
    {
        var world = fresh(mode<RemovePropInteraction>());
        var machine = prop<CompressorBehavior>(PropPrototypeId.Compressor, near(0, -1.5f, 2));
        world.data.inventory.setCount(InventoryItemPrototypeId.LogOfMagnetism, 0);

        // The first press plus 60 held ticks, 61 in all, queue nothing; within the next 40 held
        // ticks exactly one removal is queued.
        var queued = tick(machine.gameObject, 2, KeyCode.Mouse0);
        Engine.SetKeyHeld(KeyCode.Mouse0, true);
        for (int i = 0; i < 60; i++)
            queued.AddRange(tick(machine.gameObject, 2));
        Assert.Empty(queued);
        for (int i = 0; i < 40; i++)
            queued.AddRange(tick(machine.gameObject, 2));
        Engine.SetKeyHeld(KeyCode.Mouse0, false);

        // Applying the removal refunds the machine's cost (LogOfMagnetism 0 to 1) and deactivates
        // the machine.
        apply(new List<InputAction> { Assert.Single(queued) });
        Assert.Equal(1, world.data.inventory.getCount(InventoryItemPrototypeId.LogOfMagnetism));
        Assert.False(machine.isActiveAndEnabled);
    }

    [Fact]
    public void disintegratorRecyclesACrateWithACharge()
    {
        var world = fresh();
        world.data.researchData.setUnlocked(ResearchId.DisintegrationTool, true);
        selector.SkipToMode(mode<DisintegratorTool>());
        var crate = prop<BoxCrateBehavior>(PropPrototypeId.BoxCrate, near(0, -1, 2));

        world.data.inventory.setCount(InventoryItemPrototypeId.DisintegratorCharge, 0);
        // Without a charge the disintegrator queues nothing.
        Assert.Empty(tick(crate.gameObject, 2, KeyCode.Mouse0));

        world.data.inventory.setCount(InventoryItemPrototypeId.DisintegratorCharge, 1);
        world.data.inventory.setCount(InventoryItemPrototypeId.Obtainium, 0);
        // With one charge the action uses it and yields 60 Obtainium from a count of 0, and the
        // crate is gone.
        apply(new List<InputAction> { Assert.Single(tick(crate.gameObject, 2, KeyCode.Mouse0)) });
        Assert.Equal(0, world.data.inventory.getCount(InventoryItemPrototypeId.DisintegratorCharge));
        Assert.Equal(60, world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium));
        Assert.False(crate.isActiveAndEnabled);
    }

    [Fact]
    public void platformToolStartsOnTheFloorAndPlacesSegmentsUpToItsLength()
    {
        var world = fresh();
        world.data.researchData.setUnlocked(ResearchId.Platforms, true);
        selector.SkipToMode(mode<PlatformInteraction>());

        // Each click gets its own new surface: one 3 away and one 20 away queue nothing, while one
        // 8 away queues a single PlacePlatform.
        Assert.Empty(tick(surface(near(0, -1.5f, 3)), 3, KeyCode.Mouse0));
        Assert.Empty(tick(surface(near(0, -1.5f, 23)), 20, KeyCode.Mouse0));
        Assert.Equal(InputActionType.PlacePlatform, Assert.Single(tick(surface(near(0, -1.5f, 8)), 8, KeyCode.Mouse0)).type);
    }

    [Fact]
    public void fingerInteractsWithWhatIsInReach()
    {
        fresh(mode<FingerInteraction>());
        var ladder = new GameObject("LadderEnd");
        // Inactive while its parts are set, so the ladder end wakes with its highlight and
        // destination already assigned.
        ladder.SetActive(false);
        ladder.AddComponent<BoxCollider>();
        var end = ladder.AddComponent<LadderEnd>();
        end.highlight = new GameObject("Highlight").AddComponent<HologramObject>();
        end.destination = new GameObject("Below").transform;
        end.destination.position = new Vector3(3, -10, 3);
        ladder.SetActive(true);

        // A click one unit beyond interactDistance must not move the player.
        tick(ladder, mode<FingerInteraction>().interactDistance + 1, KeyCode.Mouse0);
        Assert.NotEqual(end.destination.position, game.playerObject.transform.position);
        tick(ladder, 2);
        Assert.Contains("Climb Down", screen());
        // In reach, the click moves the player exactly onto the destination.
        tick(ladder, 2, KeyCode.Mouse0);
        Assert.Equal(end.destination.position, game.playerObject.transform.position);
    }

    [Fact]
    public void playerSwitchesToolsAndOpensMenusFromANewGame()
    {
        // The script starts a new game, switches modes with Alpha2, Alpha3 and Alpha1, then opens
        // and closes the Escape and F1 menus, dumping the screen after each step.
        var run = PlayerRun.run("frames 3\nclick New Game\nframes 30\nkey Space\nframes 200\n" +
                                "key Alpha2\nframes 2\nscreen\nkey Alpha3\nframes 2\nscreen\nkey Alpha1\nframes 2\nscreen\n" +
                                "key Escape\nframes 2\nscreen\nkey Escape\nframes 2\nscreen\n" +
                                "key F1\nframes 2\nscreen\nkey F1\nframes 2\nscreen\n");
        // Text before the first marker is not a screen, so it is skipped; the seven dumps follow
        // in script order.
        var screens = run.output.Split("--- screen ---").Skip(1).ToArray();
        Assert.Equal(7, screens.Length);
        Assert.Contains("#mode-label \"Move Machine mode\"", screens[0]);
        Assert.Contains("#mode-label \"Remove Mode\"", screens[1]);
        Assert.Contains("#mode-label \"Super interaction mode\"", screens[2]);
        Assert.Contains("\"Resume\"", screens[3]);
        Assert.DoesNotContain("\"Resume\"", screens[4]);
        // The F1 menu shows the noclip switch, and closing it removes it again.
        Assert.Contains("\"Noclip: OFF\"", screens[5]);
        Assert.DoesNotContain("Noclip", screens[6]);
        Assert.Equal(0, run.exitCode);
    }
}
