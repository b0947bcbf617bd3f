/*
 * Drives the game's action handling end to end: each test queues input actions on the game's
 * InputActionManager, runs one network update on the shared world, then checks props and inventory
 * counts. The constructor builds a new world before each fact, and every helper reads it through
 * the static field. Props are identified only by prototype and x position, so each test places its
 * props at distinct x values. Inventory is set rather than added to, so the expected counts below
 * follow directly from the values set just before.
 */
using UnityEngine;
using Xunit;

/// <summary> Each player action queued with InputActionManager as the game does, applied by one SingleplayerNetworkManager tick. </summary>
public unsafe class ActionTests
{
    /// <summary>
    /// Replaced by the constructor before every fact, so no prop or count carries over from one
    /// test to the next.
    /// </summary>
    private static World world;
    private static InputActionManager actions => PiperMain.p.game.inputActionManager;
    private static int count(InventoryItemPrototypeId id) => world.data.inventory.getCount(id);
    /// <summary>
    /// Sets the count outright: give(Obtainium, 50) after 49 leaves 50, not 99.
    /// </summary>
    private static void give(InventoryItemPrototypeId id, int n) => world.data.inventory.setCount(id, n);

    /// <summary>
    /// Applies everything queued since the last tick in one update, so several adds before one tick
    /// land together.
    /// </summary>
    private static void tick() => PiperMain.p.game.networkManager.update(world, actions);

    private static void act(InputAction action)
    {
        actions.add(action);
        tick();
    }

    /// <summary>
    /// Matches only props at (x, 0, 0), so a prop moved off the x axis is no longer found by x.
    /// </summary>
    private static PropNetworkIdentifier id(PropPrototypeId type, float x) =>
        new PropNetworkIdentifier { propPrototypeId = type, position = new Vec3f(x, 0, 0) };

    /// <summary>
    /// Yields a null pointer when no prop of that type sits at that position, which is how removals
    /// are asserted.
    /// </summary>
    private static Prop* find(PropPrototypeId type, float x) => id(type, x).tryGet(world);

    /// <summary>
    /// Places without cost through PlacePropData; the returned pointer is reused after later ticks
    /// to read the prop's state.
    /// </summary>
    private static Prop* place(PropPrototypeId type, float x)
    {
        act(new PlacePropData { propPrototypeId = type, position = new Vec3f(x, 0, 0) });
        return find(type, x);
    }

    /// <summary>
    /// Resolves connection point index of the prop's first node through the world.
    /// </summary>
    private static ConnectionPoint* point(Prop* prop, int index) => world.get(world.get(prop->getNode(0))->getConnectionPoint(index));

    /// <summary>
    /// xUnit makes a new instance per fact, so this runs once before each test.
    /// </summary>
    public ActionTests()
    {
        world = TestGame.newWorld();
    }

    [Fact]
    public void placeAndRemovePropsWithTheirCost()
    {
        // 49 is one short: the fabricator is not placed and nothing is taken.
        give(InventoryItemPrototypeId.Obtainium, 49);
        act(new PlacePropWithCostData { propPrototypeId = PropPrototypeId.Fabricator, position = new Vec3f(1, 0, 0) });
        Assert.True(find(PropPrototypeId.Fabricator, 1) == null);

        // At 50 the placement succeeds and uses all of it, 50 → 0.
        give(InventoryItemPrototypeId.Obtainium, 50);
        act(new PlacePropWithCostData { propPrototypeId = PropPrototypeId.Fabricator, position = new Vec3f(1, 0, 0) });
        Assert.True(find(PropPrototypeId.Fabricator, 1) != null);
        Assert.Equal(0, count(InventoryItemPrototypeId.Obtainium));

        // Removal refunds the full 50.
        act(new RemovePropWithCraftCostRefundData { prop = id(PropPrototypeId.Fabricator, 1) });
        Assert.True(find(PropPrototypeId.Fabricator, 1) == null);
        Assert.Equal(50, count(InventoryItemPrototypeId.Obtainium));
        // A second player's removal of the same machine, applied after the first: nothing left to refund
        act(new RemovePropWithCraftCostRefundData { prop = id(PropPrototypeId.Fabricator, 1) });
        Assert.Equal(50, count(InventoryItemPrototypeId.Obtainium));

        // A broken pipe placed without cost gives 7 Obtainium when deleted: 50 → 57.
        place(PropPrototypeId.BrokenPipe, 3);
        act(new DeletePropData { prop = id(PropPrototypeId.BrokenPipe, 3) });
        Assert.True(find(PropPrototypeId.BrokenPipe, 3) == null);
        Assert.Equal(57, count(InventoryItemPrototypeId.Obtainium));

        // Both nodes carry the same research; only the first is built and takes 20 magazines, 40 →
        // 20, while the second is refused and takes nothing.
        give(InventoryItemPrototypeId.CarbineMagazine, 40);
        for (int x = 4; x <= 5; x++)
            act(new PlaceResearchNodeData { propPrototypeId = PropPrototypeId.ResearchNode, position = new Vec3f(x, 0, 0), researchId = ResearchId.Keysmith });
        Assert.True(find(PropPrototypeId.ResearchNode, 4) != null && find(PropPrototypeId.ResearchNode, 5) == null);
        Assert.True(world.data.researchNodesBuilt.getNodeBuilt(ResearchId.Keysmith));
        Assert.Equal(20, count(InventoryItemPrototypeId.CarbineMagazine));
    }

    [Fact]
    public void twoPlacementsInOneTickGetTheirOwnGenerations()
    {
        // Both placements are queued before the single tick below.
        actions.add(new PlacePropData { propPrototypeId = PropPrototypeId.SourceSmall, position = new Vec3f(1, 0, 0) });
        actions.add(new PlacePropData { propPrototypeId = PropPrototypeId.SourceSmall, position = new Vec3f(2, 0, 0) });
        tick();
        var a = find(PropPrototypeId.SourceSmall, 1);
        var b = find(PropPrototypeId.SourceSmall, 2);
        Assert.True(a != null && b != null);
        // The two props, and their first nodes, must not share a per-player generation even though
        // they were made in the same update.
        Assert.NotEqual(a->slabHeader.perPlayerGeneration, b->slabHeader.perPlayerGeneration);
        Assert.NotEqual(world.get(a->getNode(0))->slabHeader.perPlayerGeneration, world.get(b->getNode(0))->slabHeader.perPlayerGeneration);
    }

    [Fact]
    public void pipeJoinsTwoPointsThroughASphereAndComesOffByDisconnectOrMove()
    {
        var source = place(PropPrototypeId.SourceSpark, 0);
        var sink = place(PropPrototypeId.EndGoalSink, 6);
        // Two Obtainium is too little for this pipe: no sphere appears and the count stays 2.
        give(InventoryItemPrototypeId.Obtainium, 2);
        actions.addPipe(point(source, 0), new Vector3(3, 0, 0));
        tick();
        Assert.True(find(PropPrototypeId.IntermediatePipeSphere, 3) == null);
        Assert.Equal(2, count(InventoryItemPrototypeId.Obtainium));

        give(InventoryItemPrototypeId.Obtainium, 10);
        // The returned sphere end is used as the start of the second pipe in the same tick, before
        // the sphere itself exists.
        var sphereEnd = actions.addPipe(point(source, 0), new Vector3(3, 0, 0));
        actions.addPipe(new PipeTargetNetworkIdentifier { isExistingPoint = true, u = { connectionPoint = sphereEnd } }, point(sink, 0));
        tick();
        var sphere = find(PropPrototypeId.IntermediatePipeSphere, 3);
        Assert.True(sphere != null);
        // The source joins sphere point 0 and the sink joins sphere point 1; the two pipes cost 6
        // in all, 10 → 4.
        Assert.True(world.tryGet(point(source, 0)->connectedTo) == point(sphere, 0));
        Assert.True(world.tryGet(point(sink, 0)->connectedTo) == point(sphere, 1));
        Assert.Equal(4, count(InventoryItemPrototypeId.Obtainium));

        // Disconnecting the sink side refunds 3, 4 → 7.
        actions.addDisconnectPipe(world, point(sink, 0));
        tick();
        Assert.True(world.tryGet(point(sink, 0)->connectedTo) == null);
        Assert.Equal(7, count(InventoryItemPrototypeId.Obtainium));
        // The source is moved to (0, 2, 0), so find at x 0 (which looks at (0, 0, 0)) gives null
        // while the old pointer shows the new position with the pipe detached.
        act(new MovePropData { prop = id(PropPrototypeId.SourceSpark, 0), position = new Vec3f(0, 2, 0) });
        Assert.True(find(PropPrototypeId.SourceSpark, 0) == null);
        Assert.True(source->position.Equals(new Vec3f(0, 2, 0)) && world.tryGet(point(source, 0)->connectedTo) == null);
    }

    [Fact]
    public void platformsChainAndLonePlatformsGoAway()
    {
        // The first point is flagged true and becomes the grounded platform; the returned end
        // identifier starts the next platform in the same tick.
        var end = actions.addPlacePlatform(new PlatformPointNetworkIdentifier(new Vec3f(0, 0, 0), true),
            new PlatformPointNetworkIdentifier(new Vec3f(1, 0, 0), false));
        actions.addPlacePlatform(end, new PlatformPointNetworkIdentifier(new Vec3f(2, 0, 0), false));
        tick();
        Prop* a = find(PropPrototypeId.Platform, 0), b = find(PropPrototypeId.Platform, 1), c = find(PropPrototypeId.Platform, 2);
        Assert.True(a != null && b != null && c != null);
        Assert.True(world.tryGet(a->data.platform.next) == b && world.tryGet(b->data.platform.next) == c);
        Assert.True(a->data.platform.grounded && !b->data.platform.grounded);

        // Deleting the last platform clears b's next link.
        act(new DeletePlatformData { platform = id(PropPrototypeId.Platform, 2) });
        Assert.True(find(PropPrototypeId.Platform, 2) == null && world.tryGet(b->data.platform.next) == null);
        // Deleting grounded a also removes b, which is left with no grounded platform before it.
        act(new DeletePlatformData { platform = id(PropPrototypeId.Platform, 0) });
        Assert.True(find(PropPrototypeId.Platform, 0) == null && find(PropPrototypeId.Platform, 1) == null);
    }

    [Fact]
    public void upgradeSlotTakesItsItemAndGivesItBack()
    {
        var spark = place(PropPrototypeId.SourceSpark, 0);
        // With no Socket in the inventory the slot stays empty.
        act(new SetPropUpgradeSlotData { prop = id(PropPrototypeId.SourceSpark, 0), index = 0, upgraded = true });
        Assert.False(spark->getUpgraded(0));

        give(InventoryItemPrototypeId.Socket, 1);
        // One Socket fills slot 0 and is taken, 1 → 0; clearing the slot below gives it back.
        act(new SetPropUpgradeSlotData { prop = id(PropPrototypeId.SourceSpark, 0), index = 0, upgraded = true });
        Assert.True(spark->getUpgraded(0));
        Assert.Equal(0, count(InventoryItemPrototypeId.Socket));

        act(new SetPropUpgradeSlotData { prop = id(PropPrototypeId.SourceSpark, 0), index = 0, upgraded = false });
        Assert.False(spark->getUpgraded(0));
        Assert.Equal(1, count(InventoryItemPrototypeId.Socket));

        // A Lance does not fill slot 0 of a PipePassThrough: the slot stays empty.
        var passThrough = place(PropPrototypeId.PipePassThrough, 1);
        give(InventoryItemPrototypeId.Lance, 1);
        act(new SetPropUpgradeSlotData { prop = id(PropPrototypeId.PipePassThrough, 1), index = 0, upgraded = true });
        Assert.False(passThrough->getUpgraded(0));
    }

    [Fact]
    public void slotCrafterSlotsTakeTheRecipeInputsAndRecipeChanges()
    {
        var crimper = place(PropPrototypeId.Crimper, 0);
        var cr = id(PropPrototypeId.Crimper, 0);
        // The Crimper comes with three slots.
        Assert.Equal(3, crimper->data.slotCrafter.slotCount);
        give(InventoryItemPrototypeId.Obtainium, 30);
        give(InventoryItemPrototypeId.Tank, 3);
        give(InventoryItemPrototypeId.Lance, 2);
        // Filling slot 0 takes 10 Obtainium, 30 → 20.
        act(new SlotCrafterSlotInteractionData { prop = cr, slotIndex = 0 });
        Assert.True(crimper->data.slotCrafter.getInput(0));
        Assert.Equal(20, count(InventoryItemPrototypeId.Obtainium));

        // The super slot fills slot 1 and takes both Lances, 2 → 0, and leaves slot 2 empty.
        act(new SlotCrafterSuperSlotInteractionData { prop = cr });
        Assert.True(crimper->data.slotCrafter.getInput(1));
        Assert.False(crimper->data.slotCrafter.getInput(2));
        Assert.Equal(0, count(InventoryItemPrototypeId.Lance));

        // Clicking a filled slot 0 empties it: Obtainium stays at 20 and one Lance comes back, 0 →
        // 1.
        act(new SlotCrafterSlotInteractionData { prop = cr, slotIndex = 0 });
        Assert.False(crimper->data.slotCrafter.getInput(0));
        Assert.Equal(20, count(InventoryItemPrototypeId.Obtainium));
        Assert.Equal(1, count(InventoryItemPrototypeId.Lance));

        // Forced to -1 so that the change to recipe 0 can be seen.
        crimper->data.slotCrafter.recipe = -1;
        act(new SlotCrafterChangeRecipeData { prop = cr, recipe = 0 });
        Assert.Equal(0, crimper->data.slotCrafter.recipe);
        // Recipe 1 is refused and the recipe stays 0.
        act(new SlotCrafterChangeRecipeData { prop = cr, recipe = 1 });
        Assert.Equal(0, crimper->data.slotCrafter.recipe);

        // Another player's slot clicks on the crimper after it was removed do nothing
        act(new DeletePropData { prop = cr });
        act(new SlotCrafterSuperSlotInteractionData { prop = cr });
        act(new SlotCrafterSlotInteractionData { prop = cr, slotIndex = 0 });
        act(new SlotCrafterChangeRecipeData { prop = cr, recipe = 0 });
        // Neither the deletion nor the three clicks that follow change the Lance count.
        Assert.Equal(1, count(InventoryItemPrototypeId.Lance));
    }

    [Fact]
    public void makerOutputIsCollected()
    {
        var consolidator = place(PropPrototypeId.Consolidator, 0);
        // Five stored units are collected as five Obtainium and the store drops to 0.
        consolidator->data.itemMaker.storedCount = 5;
        act(new CollectMakerOutputData { prop = id(PropPrototypeId.Consolidator, 0) });
        Assert.Equal(0, consolidator->data.itemMaker.storedCount);
        Assert.Equal(5, count(InventoryItemPrototypeId.Obtainium));
    }

    [Fact]
    public void buyingCostsObtainium()
    {
        var item = InventoryItemPrototypeId.Socket;
        int cost = InventoryItemPrototypes.instance[item].recipe.cost;
        Assert.True(cost > 0);
        // One Obtainium short of the price: nothing is bought.
        give(InventoryItemPrototypeId.Obtainium, cost - 1);
        act(new BuyItemData { itemToBuy = item });
        Assert.Equal(0, count(item));

        // Setting exactly the price buys one item and leaves 0 Obtainium.
        give(InventoryItemPrototypeId.Obtainium, cost);
        act(new BuyItemData { itemToBuy = item });
        Assert.Equal(1, count(item));
        Assert.Equal(0, count(InventoryItemPrototypeId.Obtainium));
    }

    [Fact]
    public void collectablesPartsAndSubstrate()
    {
        var slate = place(PropPrototypeId.CollectableGreenSlate, 0);
        slate->data.collectable.givenItem = InventoryItemPrototypeId.GreenSlate;
        slate->data.collectable.amount = 2;
        // Keysmith is not researched in a new world, so the first collect leaves the slate in
        // place.
        slate->data.collectable.requiredId = ResearchId.Keysmith;
        act(new CollectCollectableData { prop = id(PropPrototypeId.CollectableGreenSlate, 0) });
        Assert.True(find(PropPrototypeId.CollectableGreenSlate, 0) != null);
        // With Base required the collect succeeds, removes the slate and gives amount × stackMod
        // items.
        slate->data.collectable.requiredId = ResearchId.Base;
        act(new CollectCollectableData { prop = id(PropPrototypeId.CollectableGreenSlate, 0) });
        Assert.True(find(PropPrototypeId.CollectableGreenSlate, 0) == null);
        Assert.Equal(2 * InventoryItemPrototypes.instance[InventoryItemPrototypeId.GreenSlate].stackMod, count(InventoryItemPrototypeId.GreenSlate));

        var panel = place(PropPrototypeId.HabPanel1, 1);
        // Collecting part 1 of the panel gives 15 Obtainium.
        act(new CollectPartData { prop = id(PropPrototypeId.HabPanel1, 1), partIndex = 1 });
        Assert.True(panel->data.multiPart.getCollected(1));
        Assert.Equal(15, count(InventoryItemPrototypeId.Obtainium));

        // A workshop table goes once every part (its drills, canister, carbine, ...) is taken
        place(PropPrototypeId.CollectableWorkshopTable, 2);
        // Collects each part index listed for the table, 0 up to the map entry's length minus 1.
        for (int i = 0; i < Constants.multiPartCollectableMap[PropPrototypeId.CollectableWorkshopTable].Length; i++)
            act(new CollectPartData { prop = id(PropPrototypeId.CollectableWorkshopTable, 2), partIndex = i });
        Assert.True(find(PropPrototypeId.CollectableWorkshopTable, 2) == null);

        // 999 research points are one short of the 1000 needed for a substrate.
        world.data.goalData.researchPointsProduced = 999;
        act(new CollectSubstrateData());
        Assert.Equal(0, count(InventoryItemPrototypeId.Substrate));
        // At 1000 one substrate is given and the claimed count goes to 1.
        world.data.goalData.researchPointsProduced = 1000;
        act(new CollectSubstrateData());
        Assert.Equal(1, count(InventoryItemPrototypeId.Substrate));
        Assert.Equal(1, world.data.goalData.substratesClaimed);
    }

    [Fact]
    public void junkDisintegratesOnlyWithTheNeededItem()
    {
        var junk = place(PropPrototypeId.JunkObject, 0);
        junk->data.junk.neededItem = InventoryItemPrototypeId.Lance;
        junk->data.junk.givenItem = InventoryItemPrototypeId.Cluster;
        // Without a Lance the junk stays.
        act(new DisintegrateData { prop = id(PropPrototypeId.JunkObject, 0) });
        Assert.True(find(PropPrototypeId.JunkObject, 0) != null);

        give(InventoryItemPrototypeId.Lance, 1);
        // With the Lance, the junk goes, the Lance is used up (1 → 0) and one Cluster is given.
        act(new DisintegrateData { prop = id(PropPrototypeId.JunkObject, 0) });
        Assert.True(find(PropPrototypeId.JunkObject, 0) == null);
        Assert.Equal(0, count(InventoryItemPrototypeId.Lance));
        Assert.Equal(1, count(InventoryItemPrototypeId.Cluster));

        // A placed lamp needs nothing and gives its Light Unit back
        place(PropPrototypeId.PlaceableLamp, 1);
        act(new DisintegrateData { prop = id(PropPrototypeId.PlaceableLamp, 1) });
        Assert.True(find(PropPrototypeId.PlaceableLamp, 1) == null);
        Assert.Equal(1, count(InventoryItemPrototypeId.LightUnit));
    }

    [Fact]
    public void goalSinkCyclesToTheNextFluid()
    {
        var sink = place(PropPrototypeId.EndGoalSink, 0);
        // The next fluid wraps around: from the last entry of goalSinkNodeFluidTypes it goes back
        // to index 0.
        var before = System.Array.IndexOf(Constants.goalSinkNodeFluidTypes, point(sink, 0)->staticItemType);
        act(new CycleGoalSinkInputData { goalSink = id(PropPrototypeId.EndGoalSink, 0) });
        Assert.Equal(Constants.goalSinkNodeFluidTypes[(before + 1) % Constants.goalSinkNodeFluidTypes.Length], point(sink, 0)->staticItemType);
    }

    [Fact]
    public void doorOpensOnlyWithAccessAndItsItem()
    {
        var door = place(PropPrototypeId.DoorSingleItem, 0);
        door->data.door.sector = SectorId.Maintenance;
        door->data.door.accessLevel = 2;
        door->data.door.requiredItem = InventoryItemPrototypeId.HackSpike;
        give(InventoryItemPrototypeId.HackSpike, 1);
        // Holding the spike is not enough while Maintenance has no access level 2.
        act(new OpenDoorData { prop = id(PropPrototypeId.DoorSingleItem, 0) });
        Assert.False(door->data.door.doorOpen);

        // Access granted, but the spike is taken away by setting its count to 0, so the door still
        // stays shut.
        world.data.setSectorAccessLevel(SectorId.Maintenance, 2);
        give(InventoryItemPrototypeId.HackSpike, 0);
        act(new OpenDoorData { prop = id(PropPrototypeId.DoorSingleItem, 0) });
        Assert.False(door->data.door.doorOpen);

        give(InventoryItemPrototypeId.HackSpike, 1);
        // With both access and item the door opens, uses the spike (1 → 0) and records level 2 as
        // the highest opened in Maintenance.
        act(new OpenDoorData { prop = id(PropPrototypeId.DoorSingleItem, 0) });
        Assert.True(door->data.door.doorOpen);
        Assert.Equal(0, count(InventoryItemPrototypeId.HackSpike));
        Assert.Equal(2, world.getHighestOpenedDoorAccessLevel(SectorId.Maintenance));
    }

    [Fact]
    public void cratesMoveBetweenStacks()
    {
        var target = place(PropPrototypeId.StackableCrate, 0);
        place(PropPrototypeId.StackableCrate, 1);
        // The crate at x 1 goes onto the stack at x 0, which grows from 1 to 2.
        act(new PropToStackData { sourceProp = id(PropPrototypeId.StackableCrate, 1), targetStack = id(PropPrototypeId.StackableCrate, 0) });
        Assert.True(find(PropPrototypeId.StackableCrate, 1) == null);
        Assert.Equal(2, target->data.stackable.stackSize);

        // One crate is split off to a new single-crate stack at x 2, leaving 1 at x 0.
        act(new PropFromStackData { sourceStack = id(PropPrototypeId.StackableCrate, 0), amount = 1, position = new Vec3f(2, 0, 0) });
        Assert.Equal(1, target->data.stackable.stackSize);
        Assert.Equal(1, find(PropPrototypeId.StackableCrate, 2)->data.stackable.stackSize);

        // A target already at 5 refuses the crate, so the source stack at x 2 stays.
        target->data.stackable.stackSize = 5;
        act(new StackToStackData { sourceStack = id(PropPrototypeId.StackableCrate, 2), targetStack = id(PropPrototypeId.StackableCrate, 0), amount = 1 });
        Assert.True(find(PropPrototypeId.StackableCrate, 2) != null);
        // At 4 the move succeeds: the single-crate source is removed and the target reaches 5.
        target->data.stackable.stackSize = 4;
        act(new StackToStackData { sourceStack = id(PropPrototypeId.StackableCrate, 2), targetStack = id(PropPrototypeId.StackableCrate, 0), amount = 1 });
        Assert.True(find(PropPrototypeId.StackableCrate, 2) == null);
        Assert.Equal(5, target->data.stackable.stackSize);
    }

    [Fact]
    public void unpackerOutletHandsOverItsClusters()
    {
        var outlet = place(PropPrototypeId.UnpackerOutlet, 0);
        // Two stored Clusters are handed over and the store empties.
        outlet->data.unpackerOutlet.currentStored = 2;
        act(new CollectUnpackerOutletData { prop = id(PropPrototypeId.UnpackerOutlet, 0) });
        Assert.Equal(0, outlet->data.unpackerOutlet.currentStored);
        Assert.Equal(2, count(InventoryItemPrototypeId.Cluster));
    }

    [Fact]
    public void respawnMovesThePlayerAndCountsTheWaste()
    {
        // The player object is moved to the respawn position, and wasted = true counts one wasted
        // human, 0 → 1 in a new world.
        act(new RespawnData { respawnPosition = new Vec3f(5, 1, 2), respawnRotation = new Vec3f(0, 90, 0), wasted = true });
        Assert.Equal(new Vector3(5, 1, 2), PiperMain.p.game.playerObject.transform.position);
        Assert.Equal(1ul, world.data.humansWasted);
    }
}
