/*
 * Runs World.update directly on a fresh world, tick by tick, to pin down timed rules and saving.
 * The rules covered are item makers, slot crafters, refreshable loot, unpackers, research nodes,
 * goal sinks and access servers. The saving side covers round trips, migration, cutscenes and
 * replays. Props are allocated and set up by hand through place, fed by feed from a far-off
 * source, and advanced with run. Several tests assert a value one tick before and one tick after
 * the moment it should change, so an off-by-one shows.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;
using Xunit;

/// <summary> The timed rules World.update runs, saves and replays, on a fresh world in the running game. </summary>
public unsafe class SimulationTests
{
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so each test gets its own world from
    /// this initializer.
    /// </summary>
    private readonly World w = TestGame.newWorld();

    private Prop* place(PropPrototypeId id, float x = 0, float z = 0)
    {
        var context = SystemSync.buildAllocatorContext(w, 0);
        Prop* prop = w.get(w.props.allocate(context));
        prop->prototypeId = id;
        prop->position = new Vec3f(x, 0, z);
        // prototypeId and position are set first so that setupProp works on the finished prop.
        PropLogic.setupProp(w, prop, context);
        return prop;
    }

    /// <summary> A source of the fluid piped into the prop's first connection point. </summary>
    private void feed(Prop* prop, FluidPrototypeId fluid)
    {
        // The source sits at x 50, away from the props the tests place near the origin.
        Prop* source = place(PropPrototypeId.SourceSingle, 50);
        ConnectionPoint* output = w.get(w.get(source->getNode(0))->getConnectionPoint(0));
        output->setStaticItemType(w, fluid);
        // Only the first connection point of the prop's first node is fed; props with more inputs
        // need each one fed, as the crafter test does.
        NodeLogic.connect(w, output, w.get(w.get(prop->getNode(0))->getConnectionPoint(0)));
    }

    private void run(int ticks)
    {
        for (int i = 0; i < ticks; i++)
            w.update();
    }

    [Fact]
    public void itemMakersMakeOneItemPerCycleWhileFedUpToTheirCap()
    {
        Prop* consolidator = place(PropPrototypeId.Consolidator);
        Prop* sublimator = place(PropPrototypeId.Sublimator, 5);
        Prop* unfed = place(PropPrototypeId.Sublimator, 10);
        feed(consolidator, FluidPrototypeId.FixFoam);
        feed(sublimator, FluidPrototypeId.Aether);

        run(1440); // one fed node: 1800 / 1 * 0.8 ticks
        Assert.Equal(0, consolidator->data.itemMaker.storedCount);
        // The item appears on tick 1441, one after the 1440-tick cycle.
        run(1);
        Assert.Equal(1, consolidator->data.itemMaker.storedCount);

        // This brings the total since setup to exactly sublimatorTicksPerSlate ticks (1441 + the
        // rest). By the same one-tick rule, that is one short of the sublimator's first item.
        run(Constants.sublimatorTicksPerSlate - 1441);
        Assert.Equal(0, sublimator->data.itemMaker.storedCount);
        run(1);
        Assert.Equal(1, sublimator->data.itemMaker.storedCount);
        Assert.Equal(0, unfed->data.itemMaker.storedCount);

        // Filling the store to maxStored checks the cap: 3000 more ticks add nothing, and
        // nextMakeTick holds ulong.MaxValue while the maker is full.
        consolidator->data.itemMaker.storedCount = consolidator->data.itemMaker.maxStored;
        run(3000);
        Assert.Equal(Constants.consolidatorStorage, consolidator->data.itemMaker.storedCount);
        Assert.Equal(ulong.MaxValue, consolidator->data.itemMaker.nextMakeTick);
    }

    [Fact]
    public void eachSlotCrafterCraftsItsOwnRecipeAfterItsCraftTime()
    {
        // setupProp's eight crafters, and what each makes (its description, the items' "Made in the ..." texts)
        var products = new (PropPrototypeId crafter, InventoryItemPrototypeId product)[]
        {
            (PropPrototypeId.Fabricator, InventoryItemPrototypeId.Kit), (PropPrototypeId.Keysmith, InventoryItemPrototypeId.HackSpike),
            (PropPrototypeId.SocketStation, InventoryItemPrototypeId.Socket), (PropPrototypeId.Recycler, InventoryItemPrototypeId.Obtainium),
            (PropPrototypeId.TankDrainer, InventoryItemPrototypeId.Cluster), (PropPrototypeId.Compressor, InventoryItemPrototypeId.Lattice),
            (PropPrototypeId.Splicer, InventoryItemPrototypeId.Substrate), (PropPrototypeId.Crimper, InventoryItemPrototypeId.Lance),
        };
        // Each crafter is placed 10 units further along x, with its sources at z 50 and up, one
        // per input, so no two rigs share a spot.
        for (int k = 0; k < products.Length; k++)
        {
            Prop* crafter = place(products[k].crafter, k * 10);
            Node* node = w.get(crafter->getNode(0));
            for (int c = 0; c < node->connectionPointCount; c++) // each input fed its own fluid
            {
                Prop* source = place(PropPrototypeId.SourceSingle, k * 10, 50 + c);
                ConnectionPoint* output = w.get(w.get(source->getNode(0))->getConnectionPoint(0));
                // Each source carries the fixed item type of the input it feeds, so every input
                // gets its own fluid.
                output->setStaticItemType(w, w.get(node->getConnectionPoint(c))->staticItemType);
                NodeLogic.connect(w, output, w.get(node->getConnectionPoint(c)));
            }
            // The recipe is the crafter's current one after setupProp, and the test checks that it
            // makes the expected product.
            var recipe = Constants.slotCrafterRecipes[products[k].crafter][crafter->data.slotCrafter.recipe];
            Assert.Equal(products[k].product, recipe.outputId);
            foreach (var input in recipe.inputs)
                w.data.inventory.setCount(input.item, input.amount);
            // Interacting with slot 0 while the inputs are in the inventory fills the slot's
            // input, which getInput(0) confirms.
            PropLogic.trySlotCrafterSlotInteract(w, crafter, 0);
            Assert.True(crafter->data.slotCrafter.getInput(0));

            // The output stays empty through craftTime ticks and appears on the tick after.
            run(recipe.craftTime);
            Assert.False(crafter->data.slotCrafter.getOutput(0));
            run(1);
            Assert.True(crafter->data.slotCrafter.getOutput(0));
            // Clearing the product's count first makes the count after collection equal
            // outputAmount exactly.
            w.data.inventory.setCount(recipe.outputId, 0);
            PropLogic.trySlotCrafterSlotInteract(w, crafter, 0);
            Assert.Equal(recipe.outputAmount, w.data.inventory.getCount(recipe.outputId));
        }
    }

    [Fact]
    public void refreshableLootGrowsBackAndAnOpenedLockerClosesByItself()
    {
        Prop* box = place(PropPrototypeId.RefreshableBox);
        // Regrowth takes 1800 ticks per unit of amountPerPull; an amountPerPull of 2, for example,
        // would mean 3600 ticks.
        int regrow = 1800 * box->data.refreshable.amountPerPull;
        run(regrow);
        Assert.False(box->data.refreshable.getCollected(0));
        run(1);
        Assert.True(box->data.refreshable.getCollected(0));
        PropLogic.tryCollectPart(w, box, 0);
        Assert.Equal(13, w.data.inventory.getCount(InventoryItemPrototypeId.Obtainium));

        Prop* locker = place(PropPrototypeId.OverheadLocker, 5);
        // Upgrade slot 0 opens the locker, and it stays open through refreshableAutoCloseTime - 1
        // ticks. Unlike the makers, it closes on the tick that completes the time, not the one
        // after.
        PropLogic.trySetUpgradeSlot(w, locker, 0, true);
        run(Constants.refreshableAutoCloseTime - 1);
        Assert.True(locker->getUpgraded(0));
        run(1);
        Assert.False(locker->getUpgraded(0));
    }

    [Fact]
    public void anActivatedUnpackerUnpacksACrateIntoOutletsUntilTheyAreFull()
    {
        Prop* platform = place(PropPrototypeId.UnpackerPlatform);
        Prop* crate = place(PropPrototypeId.StackableCrate, 1, 1);
        crate->data.stackable.stackSize = 2;
        Prop* outlet = place(PropPrototypeId.UnpackerOutlet, 5);
        run(10);
        Assert.Equal(2, crate->data.stackable.stackSize); // no Activation Core yet

        w.data.inventory.setCount(InventoryItemPrototypeId.Kit, 1);
        w.data.inventory.setCount(InventoryItemPrototypeId.PowerCell, 1);
        // The Kit and PowerCell are set to 1 before the two slots are filled, and one tick later a
        // cycle has started.
        PropLogic.trySetUpgradeSlot(w, platform, 3, true);
        PropLogic.trySetUpgradeSlot(w, platform, 1, true); // +5 a cycle
        run(1);
        ref var unpacker = ref platform->data.unpackerPlatform;
        Assert.True(unpacker.cycleRunning);
        // Starting the cycle took one crate off the stack and stored RESOURCES_PER_CRATE.
        Assert.Equal(1, crate->data.stackable.stackSize);
        Assert.Equal(Constants.RESOURCES_PER_CRATE, unpacker.resourcesStored);
        Assert.Equal(Constants.UNPACKER_CYCLE_LENGTH_MAX, unpacker.lastCycleLength); // no boosters

        // After one full cycle length the cycle has ended. The single outlet is full, so the
        // platform reports itself idle for lack of an outlet instead of running on.
        run(Constants.UNPACKER_CYCLE_LENGTH_MAX);
        Assert.Equal(2, outlet->data.unpackerOutlet.currentStored); // 6 handed out, the outlet holds 2
        Assert.Equal(98, unpacker.resourcesStored);
        Assert.False(unpacker.cycleRunning);
        Assert.True(unpacker.idleNoOutlet);
    }

    [Fact]
    public void aFedResearchNodeWithASubstrateUnlocksItsResearch()
    {
        var research = ResearchId.OverrideModules; // needs Spark
        // The node is built by hand rather than with place because researchId has to be set before
        // setupProp, which place calls before returning.
        var context = SystemSync.buildAllocatorContext(w, 0);
        Prop* node = w.get(w.props.allocate(context));
        node->prototypeId = PropPrototypeId.ResearchNode;
        node->data.researchNode.researchId = research;
        PropLogic.setupProp(w, node, context);
        feed(node, FluidPrototypeId.Spark);
        run(5);
        Assert.False(w.data.researchData.getUnlocked(research));

        // Spark alone did not unlock the research; one tick after a Substrate is fitted in slot 0,
        // it does.
        w.data.inventory.setCount(InventoryItemPrototypeId.Substrate, 1);
        PropLogic.trySetUpgradeSlot(w, node, 0, true);
        run(1);
        Assert.True(w.data.researchData.getUnlocked(research));
    }

    [Fact]
    public void goalSinksBuildTheSubstrateAndLifeSupportRunsDown()
    {
        w.data.goalData.substratesClaimed = 1;
        place(PropPrototypeId.SubstrateMaker);
        place(PropPrototypeId.LifeSupport, 500);
        // Sixty ticks make one second here, as the drop of one life-support point shows.
        run(60);
        Assert.Equal(0f, w.data.goalData.researchPointsProduced); // halted below the minimum effort
        Assert.Equal(Constants.lifeSupportInitialTimeRemaining - 1, w.data.goalData.lifeSupportPointsRemaining, 3); // one point a second

        feed(place(PropPrototypeId.EndGoalSink, 5), FluidPrototypeId.Matter);
        run(1);
        float perSecond = PropLogic.calculateResearchPointsProducedPerSecond(w);
        Assert.True(perSecond > 0);
        // 1 + 599 = 600 ticks, or ten seconds, so the total is expected to be ten times the rate,
        // to two decimal places.
        run(599);
        Assert.Equal(perSecond * 10, w.data.goalData.researchPointsProduced, 2);

        // Starting just under 1000, a second of production is expected to stop exactly at 1000.
        w.data.goalData.researchPointsProduced = 999.99f;
        run(60);
        Assert.Equal(1000f, w.data.goalData.researchPointsProduced);
    }

    [Fact]
    public void aCrackedAccessServerLevelsUpWithEnoughDecrypterEffort()
    {
        Prop* server = place(PropPrototypeId.AccessServer);
        PropLogic.trySetUpgradeSlot(w, server, 0, true); // crack the firewall
        feed(place(PropPrototypeId.Decrypter, 3), FluidPrototypeId.Matter);
        run(200);
        Assert.True(PropLogic.IsAccessServerHalted(w, server)); // 3 effort, 5 needed
        Assert.Equal(ulong.MaxValue, server->data.accessServer.nextLevelUpTick);

        // A second decrypter at x -3 brings the effort to 6, past the 5 needed. One tick later,
        // the cycle length matches the one computed from the Maintenance level-0 config for that
        // effort.
        feed(place(PropPrototypeId.Decrypter, -3), FluidPrototypeId.Matter);
        run(1);
        var level0 = Constants.accessServerLevelConfigs[(int)SectorId.Maintenance][0];
        Assert.Equal(PropLogic.calculateAccessServerCycleLength(level0, 6), server->data.accessServer.lastCycleLength);
        // Runs all but the last of the ticks left until nextLevelUpTick; the access level changes
        // on that last one.
        run((int)(server->data.accessServer.nextLevelUpTick - w.data.currentTick) - 1);
        Assert.Equal(0, w.getSectorAccessLevel(SectorId.Maintenance));
        run(1);
        Assert.Equal(1, w.getSectorAccessLevel(SectorId.Maintenance));
    }

    [Fact]
    public void aLoadedSaveCarriesOnExactlyAsTheWorldItCameFrom()
    {
        Prop* consolidator = place(PropPrototypeId.Consolidator);
        feed(consolidator, FluidPrototypeId.FixFoam);
        w.data.inventory.setCount(InventoryItemPrototypeId.Cluster, 7);
        run(1000);
        byte[] saved = w.save();
        run(2000);
        byte[] expected = w.save();

        // The loaded world runs the same 2000 ticks from the first save, and its save must match
        // the original's byte for byte.
        World loaded = TestGame.newWorld();
        loaded.load(saved);
        for (int i = 0; i < 2000; i++)
            loaded.update();
        Assert.Equal(expected, loaded.save());
        // The pointer points into w, so the prop is found in the loaded world by its handle. A
        // count of 2 fits the 1441-tick cycle: items at ticks 1441 and 2882, the next not until
        // after 3000.
        Assert.Equal(2, loaded.get(consolidator->getHandleToSelf())->data.itemMaker.storedCount);
    }

    [Fact]
    public void aVersion4SaveLoadsOnlyWithMigrationWhichRebuildsItsPipes()
    {
        Prop* fabricator = place(PropPrototypeId.Fabricator); // fed by a source's own (prototype) fluid, Spark
        PropHandle handle = fabricator->getHandleToSelf();
        Prop* source = place(PropPrototypeId.SourceSingle, 50);
        ConnectionPoint* input = w.get(w.get(fabricator->getNode(0))->getConnectionPoint(0));
        NodeLogic.connect(w, w.get(source->getNode(0))->getConnectionPoint(0), input);
        input->pipeType = PipeType.Small; // an older shape of the prop
        byte[] bytes = w.save();
        // Writing migratableSaveVersion into the first four bytes makes this a save that loads
        // only with allowMigration.
        BitConverter.TryWriteBytes(bytes.AsSpan(0, 4), Constants.migratableSaveVersion);

        World loaded = TestGame.newWorld();
        Assert.ThrowsAny<Exception>(() => loaded.load(bytes));
        // The second load uses a fresh world instead of the one whose load threw.
        loaded = TestGame.newWorld();
        loaded.load(bytes, allowMigration: true);
        loaded.update();
        Assert.Equal(PipeType.Large, loaded.get(loaded.get(loaded.get(handle)->getNode(0))->getConnectionPoint(0))->pipeType);
        Assert.True(PropLogic.slotCrafterNodesSatisfied(loaded, loaded.get(handle)));
    }

    [Fact]
    public void aCutsceneFromASaveRebuildsThePipedProps()
    {
        Prop* fabricator = place(PropPrototypeId.Fabricator);
        Prop* source = place(PropPrototypeId.SourceSingle, 50);
        NodeLogic.connect(w, w.get(source->getNode(0))->getConnectionPoint(0), w.get(fabricator->getNode(0))->getConnectionPoint(0));
        byte[] saved = w.save();

        var game = TestGame.start();
        World loaded = TestGame.newWorld();
        loaded.load(saved);
        game.cutsceneBuilder = new CutsceneBuilder(1 / 60f);
        for (int i = 0; i < 10; i++)
            Engine.RunFrame();
        // The fabricator is found in the loaded world by prototype and the position place gave it,
        // since pointers from w do not carry over.
        Prop* rebuilt = new PropNetworkIdentifier { propPrototypeId = PropPrototypeId.Fabricator, position = new Vec3f(0, 0, 0) }.tryGet(loaded);
        Assert.True(rebuilt != null);
        Assert.True(PropLogic.slotCrafterNodesSatisfied(loaded, rebuilt));
        Assert.False(game.cutsceneBuilder.isRunning);
        game.cutsceneBuilder = null;
    }

    [Fact]
    public void aRecordedReplayPlaysBackTheSameActions()
    {
        var game = TestGame.start();
        w.data.inventory.setCount(InventoryItemPrototypeId.Obtainium, 3);
        w.data.goalData.researchPointsProduced = 1000f;
        // Recording starts after the inventory and research points are set, and the replay is
        // expected to restore this starting state.
        game.startRecordingReplay();
        game.inputActionManager.add(new PlacePropData { propPrototypeId = PropPrototypeId.Consolidator, position = new Vec3f(3, 0, 0) });
        Engine.RunFrame();
        game.inputActionManager.add(new CollectSubstrateData());
        Engine.RunFrame();
        Engine.RunFrame();
        game.stopRecordingReplay();
        ulong endTick = w.data.currentTick;

        World played = TestGame.newWorld();
        var manager = (SingleplayerNetworkManager)game.networkManager;
        // Single expects exactly one replay file in replaysFolder.
        manager.startPlayingReplay(new DirectoryInfo(Constants.replaysFolder).GetFiles().Single().FullName);
        while (manager.isPlayingReplay())
            Engine.RunFrame();
        Assert.Equal(endTick + 1, played.data.currentTick); // and the tick that found the end
        Assert.Equal(3, played.data.inventory.getCount(InventoryItemPrototypeId.Obtainium)); // the recorded start
        Assert.Equal(1, played.data.inventory.getCount(InventoryItemPrototypeId.Substrate));
        Assert.Equal(PropPrototypeId.Consolidator, played.props.slabs.get(0)->prototypeId);
    }

    [Fact]
    public void aReplayRecordedFromTheDebugMenuPlaysBackFromItsList()
    {
        const string debugMenu = "frames 5\nclick New Game\nframes 30\nkey Space\nframes 30\nkey F1\nframes 2\n";
        var record = PlayerRun.run(debugMenu + "click Record Replay\nhold W\nframes 240\nrelease W\nclick Stop Recording Replay\nframes 2\n");
        Assert.Single(Directory.GetFiles(Path.Combine(record.home, "Documents/PipeGame/Replays")));

        // Camera 0 at speed 2: the replay ends in about half the frames, and the camera's path (5 s) runs on after it.
        var play = PlayerRun.runIn(record.home, debugMenu + "set speed 2\nclick 0\nframes 100\nscreen\nframes 40\nscreen\nframes 200\n");
        // The 240 recorded frames take about 120 frames at speed 2, so the replay stops between
        // the screens printed after frames 100 and 140.
        Assert.Contains("Loading save from replay file", play.output);
        Assert.Contains("Setting Camera", play.output);
        // Unlike the other tests, this split keeps s[0], the output before the first screen.
        var s = play.output.Split("--- screen ---"); // before frame 100, 100 to 140, after 140
        Assert.DoesNotContain("stopping replay", s[0]);
        Assert.Contains("stopping replay", s[1]);
        Assert.DoesNotContain("#full-left", s[1]);   // the HUD is hidden
        Assert.Contains("Camera path complete after 5.0s", s[2]);
        Assert.Equal(0, play.exitCode);
    }
}
