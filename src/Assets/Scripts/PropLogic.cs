/*
 * Gameplay rules for props, written as static functions over a World. setupProp builds a prop's
 * nodes from its prototype and seeds its per-type data. The try* methods move items between props
 * and the world inventory when a player acts. The calculate* and Get* methods derive rates,
 * effort, capacity and completion from which pipe nodes are satisfied. The recalculate* methods
 * rebuild lookup tables on the World by scanning every allocated prop slab, and the effort and
 * capacity methods read those tables, so they see props only as of the last rebuild.
 * updateUnpackerPlatform schedules its work against world.data.currentTick, with ulong.MaxValue
 * marking that nothing is scheduled.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Keeps no fields of its own. Props are passed as raw pointers into the prop slabs, so callers
/// need an unsafe context and must pass a prop that is still allocated.
/// </summary>
public static class PropLogic
{
    /// <summary>
    /// Must run after prototypeId is set (and, for a ResearchNode, its researchId), because both
    /// the node list and the per-type defaults are chosen from them. Prototype node i becomes node
    /// i of the prop, built from that prototype node's connections with the allocator passed in.
    /// Prototypes not listed in the switch get only their nodes.
    /// </summary>
    public static unsafe void setupProp(World world, Prop* prop, AllocatorContext allocator)
    {
        var proto = PropPrototypes.instance[prop->prototypeId];
        for (int i = 0; i < proto.nodes.Count; i++)
        {
            var nh = NodeLogic.addNode(world, proto.nodes[i].connections, allocator);
            // owner and indexInOwner let later code, such as outputPointSatisfied and deleteProp,
            // walk back from a node to the prop that holds it.
            world.get(nh)->owner = prop->getHandleToSelf();
            world.get(nh)->indexInOwner = i;
            world.get(nh)->dependsOnNode0 = proto.nodes[i].dependsOnNode0;
            prop->addNode(nh);
        }

        switch (prop->prototypeId)
        {
            case PropPrototypeId.PipePassThrough:
                var node0 = prop->getNode(0);
                var node1 = prop->getNode(1);
                // Links the index-1 connection point of node 0 to the index-1 point of node 1
                // inside the same prop, without any external pipe.
                NodeLogic.connect(world, world.get(node0)->getConnectionPoint(1), world.get(node1)->getConnectionPoint(1));
                break;
            case PropPrototypeId.ToolRack:
            case PropPrototypeId.OverheadLocker:
            case PropPrototypeId.OxyRack:
            case PropPrototypeId.LootablePanel:
            case PropPrototypeId.CanisterRack:
                // Parks the next refresh at ulong.MaxValue, the value this file elsewhere treats
                // as nothing scheduled.
                prop->data.refreshable.nextRefreshTick = ulong.MaxValue;
                break;
            case PropPrototypeId.PlaceableLamp:
                // A lamp is given LightUnit as its givenItem, so tryDisintegrateJunk adds a
                // LightUnit to the inventory when the lamp is disintegrated.
                prop->data.junk.givenItem = InventoryItemPrototypeId.LightUnit;
                break;
            case PropPrototypeId.ResearchNode:
                // Initialize all connection points with their static item types from ResearchInfo
                var researchType = prop->data.researchNode.researchId;
                // Only node 0 of a research node is typed. If the research id has no entry,
                // researchInfo stays null and every point gets None. Point i takes inputFluids[i],
                // and points past the end of the array also get None: two fluids on a three-point
                // node leave point 2 untyped.
                Constants.researchDescriptions.TryGetValue(researchType, out var researchInfo);
                var inputFluids = researchInfo?.inputFluids;

                var node = world.get(prop->getNode(0));
                for (int i = 0; i < node->connectionPointCount; i++)
                {
                    var cp = world.get(node->getConnectionPoint(i));
                    var fluidType = (inputFluids != null && i < inputFluids.Length)
                        ? inputFluids[i]
                        : FluidPrototypeId.None;
                    cp->setStaticItemType(world, fluidType);
                }

                // Every research node other than ResearchId.None is marked as built
                if (researchType != ResearchId.None)
                    world.data.researchNodesBuilt.setNodeBuilt(researchType, true);
                break;
            case PropPrototypeId.Consolidator:
                prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                // Any filled slot 0 gives a cap of 300, otherwise Constants.consolidatorStorage,
                // the same values trySetUpgradeSlot applies. A consolidator set up with its
                // upgrade already filled therefore keeps the larger store.
                prop->data.itemMaker.maxStored = prop->getUpgraded(0) ? 300 : Constants.consolidatorStorage;
                break;
            case PropPrototypeId.Sublimator:
                prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                prop->data.itemMaker.maxStored = Constants.sublimatorMaxStored;
                break;
            case PropPrototypeId.Fabricator:
            case PropPrototypeId.Keysmith:
            case PropPrototypeId.SocketStation:
            case PropPrototypeId.Recycler:
            case PropPrototypeId.TankDrainer:
            case PropPrototypeId.Compressor:
            case PropPrototypeId.Splicer:
            case PropPrototypeId.Crimper:
                prop->data.slotCrafter.nextMakeTick = ulong.MaxValue;
                // recipe is forced to -1 so the trySetSlotCrafterRecipe call below cannot take its
                // same-recipe early return. With no valid current recipe, that call's
                // slot-clearing loop does nothing, and it then selects recipe 0 and its slot
                // count. If the prototype has no recipe list, recipe stays -1.
                prop->data.slotCrafter.recipe = -1;
                trySetSlotCrafterRecipe(world, prop, 0);
                break;
            case PropPrototypeId.AccessServer:
                prop->data.accessServer.nextLevelUpTick = ulong.MaxValue;
                prop->data.accessServer.lastCycleLength = 0;
                prop->data.accessServer.lastEffort = 0;
                break;
            case PropPrototypeId.StackableCrate:
                prop->data.stackable.stackSize = 1;   // Default to 1-stack
                // updateUnpackerPlatform takes one off stackSize for each crate it unpacks and
                // deletes the crate when stackSize reaches 0.
                prop->data.stackable.maxStackSize = 5;
                break;
            case PropPrototypeId.UnpackerPlatform:
                // The next unpack tick is set to the current tick, so the first
                // updateUnpackerPlatform call finds the platform already due.
                prop->data.unpackerPlatform.nextUnpackTick = world.data.currentTick;
                prop->data.unpackerPlatform.cycleRunning = false;
                prop->data.unpackerPlatform.lastEffort = 0;
                // lastCycleLength is the divisor of the rescale in updateUnpackerPlatform, so it
                // starts at UNPACKER_CYCLE_LENGTH_MAX instead of 0.
                prop->data.unpackerPlatform.lastCycleLength = Constants.UNPACKER_CYCLE_LENGTH_MAX;
                prop->data.unpackerPlatform.resourcesStored = 0;
                break;
            case PropPrototypeId.UnpackerOutlet:
                // Base outlet capacity. trySetUpgradeSlot doubles it for each filled slot 0 and 1,
                // giving 2, 4 or 8.
                prop->data.unpackerOutlet.maxStored = 2;
                prop->data.unpackerOutlet.currentStored = 0;
                break;
            case PropPrototypeId.RefreshableBox:
                // The refreshable box and tank differ only in amountPerPull (13 against 35
                // Obtainium). maxAmount 1 means tryDisintegrateJunk passes only part index 0 to
                // tryCollectPart.
                prop->data.refreshable.nextRefreshTick = ulong.MaxValue;
                prop->data.refreshable.maxAmount = 1;
                prop->data.refreshable.givenItem = InventoryItemPrototypeId.Obtainium;
                prop->data.refreshable.amountPerPull = 13;
                prop->data.refreshable.requiredId = ResearchId.Base;
                break;
            case PropPrototypeId.RefreshableTank:
                prop->data.refreshable.nextRefreshTick = ulong.MaxValue;
                prop->data.refreshable.maxAmount = 1;
                prop->data.refreshable.givenItem = InventoryItemPrototypeId.Obtainium;
                prop->data.refreshable.amountPerPull = 35;
                prop->data.refreshable.requiredId = ResearchId.Base;
                break;
            case PropPrototypeId.Decrypter:
            case PropPrototypeId.UnpackerBooster:
            case PropPrototypeId.BigPipeSplitter:
            case PropPrototypeId.FridgeZone:
            case PropPrototypeId.ColdBooster:
                // No special init needed
                break;
        }
    }

    /// <summary>
    /// Life-support points left divided by the current decay rate. With no LifeSupport goal the
    /// rate is 1e18, so the result is close to zero rather than a division by zero.
    /// </summary>
    public static double calculateLifeSupportSecondsRemaining(World world)
    {
        double decayPerSecond = calculateLifeSupportDecayPerSecond(world);
        return world.data.goalData.lifeSupportPointsRemaining / decayPerSecond;
    }

    /// <summary>
    /// Blends two lifetimes by how much goal juice reaches the LifeSupport prop, then returns
    /// BaseSeconds divided by the blend as a decay rate. Juice 0 gives factor 0, a blend of
    /// 2,592,000 and a rate of 1.0. Juice 1,000,000 gives factor 0.5, a blend of 1,296,000 +
    /// 6,307,200,000 = 6,308,496,000 and a rate near 0.000411. Juice at or above 2,000,000 is
    /// clamped to factor 1, giving a rate near 0.000205.
    /// </summary>
    public static unsafe double calculateLifeSupportDecayPerSecond(World world)
    {
        const float CoreMaxPerSecond = 2_000_000f;
        const double BaseSeconds = 2_592_000.0;
        const double MaxSeconds = 12_614_400_000.0;

        // Find the LifeSupport prop in registered goals
        Prop* lifeSupport = null;
        // Only world.goals is searched, so the LifeSupport prop counts only after
        // recalculateGoalAssignments has registered it. The first one found wins, and handles
        // whose prop is gone are skipped through tryGet.
        for (int i = 0; i < world.goals.Count; i++)
        {
            var ptr = world.tryGet(world.goals[i]);
            if (ptr != null && ptr->prototypeId == PropPrototypeId.LifeSupport)
            {
                lifeSupport = ptr;
                break;
            }
        }

        if (lifeSupport == null)
            return 1e18;

        float totalJuice = calculateGoalJuicePerSecond(world, lifeSupport->getHandleToSelf());
        // Juice above CoreMaxPerSecond adds nothing, because the factor saturates at 1.
        double amountUsed = Math.Min((double)totalJuice, CoreMaxPerSecond);
        double factor = amountUsed / CoreMaxPerSecond;
        double secondsRemaining = BaseSeconds * (1.0 - factor) + MaxSeconds * factor;
        return BaseSeconds / secondsRemaining;
    }

    /// <summary>
    /// Rebuilds the goal tables in two passes, and the order matters: the goal list must be
    /// complete before any EndGoalSink can be matched to its nearest goal. Goals are listed in slab
    /// order. Each sink maps to the goal at the smallest squared distance, and because the test is
    /// strict, a tie keeps the goal found first.
    /// </summary>
    public static unsafe void recalculateGoalAssignments(World world)
    {
        // Clear and repopulate goals list with SubstrateMaker and LifeSupport
        world.goals.Clear();
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;
            if (prop->prototypeId == PropPrototypeId.SubstrateMaker ||
                prop->prototypeId == PropPrototypeId.LifeSupport)
            {
                world.goals.Add(prop->getHandleToSelf());
            }
        }

        // Clear and repopulate goalSinkToGoalMap
        world.goalSinkToGoalMap.Clear();
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;
            if (prop->prototypeId != PropPrototypeId.EndGoalSink) continue;

            double bestDistSq = double.MaxValue;
            PropHandle nearest = PropHandle.Null;

            foreach (var goalHandle in world.goals)
            {
                var goal = world.get(goalHandle);
                var diff = (Vector3)(goal->position - prop->position);
                double distSq = diff.sqrMagnitude;
                if (distSq < bestDistSq)
                {
                    bestDistSq = distSq;
                    nearest = goalHandle;
                }
            }

            // nearest stays Null only when world.goals is empty, because any finite distance beats
            // double.MaxValue. Such sinks get no entry, so no goal receives juice or effort from
            // them.
            if (nearest != (PropHandle)null)
                world.goalSinkToGoalMap[prop->getHandleToSelf()] = nearest;
        }
    }

    /// <summary>
    /// The six prototype ids that recalculateMaxDoorAccessLevels counts as doors.
    /// </summary>
    private static bool IsDoor(PropPrototypeId id)
    {
        return id == PropPrototypeId.DoorSingleItem ||
               id == PropPrototypeId.DoorMaint ||
               id == PropPrototypeId.DoorGarageItem ||
               id == PropPrototypeId.DoorHatch ||
               id == PropPrototypeId.DoorSingleGlass ||
               id == PropPrototypeId.DoorTriplePanel;
    }

    /// <summary>
    /// Recomputes the highest door accessLevel in each sector. The array is zeroed first so removed
    /// doors stop counting. Doors with sector None are skipped, and a sector with no doors, or only
    /// levels at or below 0, ends at 0. Doors of levels 2, 5 and 3 in one sector leave 5.
    /// </summary>
    public static unsafe void recalculateMaxDoorAccessLevels(World world)
    {
        for (int s = 0; s < world.maxDoorAccessLevelPerSector.Length; s++)
            world.maxDoorAccessLevelPerSector[s] = 0;

        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;
            if (!IsDoor(prop->prototypeId)) continue;
            var sector = prop->data.door.sector;
            if (sector == SectorId.None) continue;
            int level = prop->data.door.accessLevel;
            if (level > world.maxDoorAccessLevelPerSector[(int)sector])
                world.maxDoorAccessLevelPerSector[(int)sector] = level;
        }
    }

    /// <summary>
    /// Build settings for the next substrate, chosen by how many substrates have already been
    /// claimed.
    /// </summary>
    public static SubstrateBuildData GetCurrentSubstrateBuildData(World world)
    {
        return Constants.GetSubstrateBuildData(world.data.goalData.substratesClaimed);
    }

    /// <summary>
    /// Effort sent by goal sinks to the SubstrateMaker goal. If none is registered the handle is
    /// Null, no sink maps to it, and the effort is 0.
    /// </summary>
    public static int calculateSubstrateEffort(World world)
    {
        PropHandle substrateHandle = SubstrateHandle(world);
        return calculateEffortProvided(world, substrateHandle);
    }

    /// <summary>
    /// Maps effort onto 0..1 between minEffort and effortCap, with -1 signalling that effort is
    /// below the minimum, which callers report as halted. Effort 50 with min 20 and cap 80 gives
    /// (50 - 20) / (80 - 20) = 0.5. Effort 100 is clamped to 80 and gives 1. The cap-not-above-min
    /// check comes after the minimum check, so a degenerate range returns 1 instead of dividing by
    /// zero or by a negative span.
    /// </summary>
    public static float calculateEffortLerpAlpha(int effort, int minEffort, int effortCap)
    {
        if (effort < minEffort) return -1f;
        int clamped = Math.Min(effort, effortCap);
        if (effortCap <= minEffort) return 1f;
        return (float)(clamped - minEffort) / (float)(effortCap - minEffort);
    }

    /// <summary>
    /// Higher effort moves the substrate time from longestTime toward shortestTime, and 1000 points
    /// are spread over that time divided by 60. Alpha 0.5 with longest 1200 and shortest 600 gives
    /// 900 seconds, then 1000 / (900 / 60) = about 66.7. Below the minimum effort the rate is 0,
    /// the same case IsSubstrateHalted reports.
    /// </summary>
    public static float calculateResearchPointsProducedPerSecond(World world)
    {
        var buildData = GetCurrentSubstrateBuildData(world);
        int effort = calculateSubstrateEffort(world);
        float alpha = calculateEffortLerpAlpha(effort, buildData.minEffort, buildData.effortCap);
        if (alpha < 0f) return 0f;
        float seconds = Mathf.Lerp(buildData.longestTime, buildData.shortestTime, alpha);
        return 1000f / (seconds / 60f);
    }

    /// <summary>
    /// Returns the first SubstrateMaker among the registered goals, or PropHandle.Null if there is
    /// none. Handles whose prop no longer exists are skipped.
    /// </summary>
    public static unsafe PropHandle SubstrateHandle(World world)
    {
        PropHandle handle = PropHandle.Null;
        for (int i = 0; i < world.goals.Count; i++)
        {
            var ptr = world.tryGet(world.goals[i]);
            if (ptr != null && ptr->prototypeId == PropPrototypeId.SubstrateMaker)
            {
                handle = world.goals[i];
                break;
            }
        }
        return handle;
    }


    /// <summary>
    /// Sums the juice of every satisfied node on every EndGoalSink that recalculateGoalAssignments
    /// mapped to goalConsumer. A node's base value comes from Constants.goalSinkNodeValues, keyed
    /// by the static item type of its first connection point. Each filled upgrade slot 0 and 1
    /// doubles it, for up to four times the base. A value of 5 with only upgrade 0 becomes 10, and
    /// with one substrate claimed 10 / 2.5 = 4. The total starts at 5e-05, so with no sinks the
    /// result is 5e-05, not 0.
    /// </summary>
    public static unsafe float calculateGoalJuicePerSecond(World world, PropHandle goalConsumer)
    {
        float total = 5e-05f;
        foreach (var kv in world.goalSinkToGoalMap)
        {
            var sink = world.get(kv.Key);
            if (world.goalSinkToGoalMap[sink->getHandleToSelf()] != goalConsumer)
                continue;
            for (int n = 0; n < sink->nodeCount; n++)
            {
                var node = world.get(sink->getNode(n));
                // An unsatisfied node adds nothing, so a sink counts only the inputs currently
                // being supplied.
                if (!node->satisfied)
                    continue;
                var cp = world.get(node->getConnectionPoint(0));
                float juice = Constants.goalSinkNodeValues[cp->staticItemType].value;
                if (sink->getUpgraded(0)) juice *= 2f;
                if (sink->getUpgraded(1)) juice *= 2f;
                // Divided by 2.5 per substrate already claimed: 40 -> 16 -> 6.4 -> 2.56 ...
                for (int j = 0; j < world.data.goalData.substratesClaimed; j++)
                    juice /= 2.5f;
                total += juice;
            }
        }
        return total;
    }

    /// <summary>
    /// Same walk and doubling as calculateGoalJuicePerSecond, but in integers, starting from 0 and
    /// without the per-substrate division, so effort does not fall as substrates are claimed. A
    /// value of 5 with both upgrades filled gives 20.
    /// </summary>
    public static unsafe int calculateEffortProvided(World world, PropHandle goalConsumer)
    {
        int total = 0;
        foreach (var kv in world.goalSinkToGoalMap)
        {
            var sink = world.get(kv.Key);
            if (world.goalSinkToGoalMap[sink->getHandleToSelf()] != goalConsumer)
                continue;
            for (int n = 0; n < sink->nodeCount; n++)
            {
                var node = world.get(sink->getNode(n));
                if (!node->satisfied)
                    continue;
                var cp = world.get(node->getConnectionPoint(0));
                int val = Constants.goalSinkNodeValues[cp->staticItemType].value;
                if (sink->getUpgraded(0)) val *= 2;
                if (sink->getUpgraded(1)) val *= 2;
                total += val;
            }
        }
        return total;
    }

    /// <summary>
    /// Decides whether a satisfied input actually draws fluid. A research node always consumes. On
    /// any other node, an input consumes if at least one output on the same node is consuming, or
    /// if the node has no outputs at all. A pure sink therefore consumes, while a node whose
    /// outputs are all idle does not.
    /// </summary>
    public static unsafe bool inputPointConsuming(World world, ConnectionPoint* point)
    {
        if (!point->satisfied)
            return false;

        var owningNode = world.get(point->owner);
        var owningProp = world.tryGet(owningNode->owner);
        if (owningProp != null && owningProp->prototypeId == PropPrototypeId.ResearchNode)
            return true;

        bool hasOutputPoints = false;
        bool hasConsumingOutput = false;

        for (int i = 0; i < owningNode->connectionPointCount; i++)
        {
            var handle = owningNode->getConnectionPoint(i);
            var connectionPoint = world.get(handle);
            if (connectionPoint->connectionType == ConnectionPointType.Output)
            {
                hasOutputPoints = true;
                if (connectionPoint->consuming)
                    hasConsumingOutput = true;
            }
        }

        return hasConsumingOutput || !hasOutputPoints;
    }

    /// <summary>
    /// Checks run in a fixed order, and the first prototype that matches decides the answer. Spark
    /// and multi-operations sources depend only on their upgrade slots, multi sources on port 0 or
    /// their upgrades, and research nodes on their research. Only other nodes reach the
    /// pass-through and fallback tests, so an upgrade-driven source is never satisfied through its
    /// inputs.
    /// </summary>
    public static unsafe bool outputPointSatisfied(World world, ConnectionPoint* point)
    {
        var owningNode = world.get(point->owner);
        var owningProp = world.tryGet(owningNode->owner);
        bool isSpark = owningProp != null && owningProp->prototypeId == PropPrototypeId.SourceSpark;
        bool isMulti = owningProp != null && owningProp->prototypeId == PropPrototypeId.SourceMulti;
        bool isMultiOps = owningProp != null && owningProp->prototypeId == PropPrototypeId.SourceMultiOperations;

        if (isSpark || isMultiOps)
        {
            // sourceSpark / sourceMultiOperations: upgradeable outputs, each node port satisfied only
            // when that specific upgrade slot is filled — no automatic base fluid on other ports.
            return owningProp->getUpgraded(point->indexInOwner);
        }

        if (isMulti)
        {
            // sourceMulti: port 0 always supplies; ports 1-3 mirror upgrade slots 0-2.
            if (point->indexInOwner == 0)
                return true;
            return owningProp->getUpgraded(point->indexInOwner - 1);
        }

        // A research node supplies its outputs once its research id is unlocked in researchData,
        // whatever arrives at its inputs.
        if (owningProp != null && owningProp->prototypeId == PropPrototypeId.ResearchNode)
        {
            var rid = owningProp->data.researchNode.researchId;
            return world.data.researchData.getUnlocked(rid);
        }

        // Pass-through bridge: if any connected input on this node carries the same fluid
        // type as this output, the output inherits (pass-through).
        if (point->staticItemType != FluidPrototypeId.None &&
            hasConnectedInputOfType(world, owningNode, point->staticItemType))
            return true;

        // Fallback: physical connection to a source node
        return NodeLogic.ownInputsSatisfied(world, owningNode);
    }

    // True if node has at least one satisfied Input port with the given fluid type.
    private static unsafe bool hasConnectedInputOfType(World world, Node* node, FluidPrototypeId fluidType)
    {
        // Unsatisfied inputs of the matching type do not count, so an output inherits only from an
        // input that is currently supplied.
        for (int i = 0; i < node->connectionPointCount; i++)
        {
            var cp = world.get(node->getConnectionPoint(i));
            if (cp->satisfied
                && cp->connectionType == ConnectionPointType.Input
                && cp->staticItemType == fluidType)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Unlike hasConnectedInputOfType, this ignores satisfaction and only asks whether the node has
    /// both an Input and an Output point statically typed with fluidType. None never forms a pair.
    /// </summary>
    public static unsafe bool nodeHasPassthroughPair(World world, Node* node, FluidPrototypeId fluidType)
    {
        if (fluidType == FluidPrototypeId.None) return false;
        bool hasInput = false, hasOutput = false;
        for (int i = 0; i < node->connectionPointCount; i++)
        {
            var cp = world.get(node->getConnectionPoint(i));
            if (cp->staticItemType != fluidType) continue;
            if (cp->connectionType == ConnectionPointType.Input) hasInput = true;
            else if (cp->connectionType == ConnectionPointType.Output) hasOutput = true;
        }
        return hasInput && hasOutput;
    }

    /// <summary>
    /// Collects part index of a prop. In this method, inventory and research are read through
    /// PiperMain.p.game.world; the world argument is used only by deleteProp at the end. A null
    /// prop is ignored.
    /// </summary>
    public static unsafe void tryCollectPart(World world, Prop* prop, int index)
    {
        if (prop == null) return;
        switch (prop->prototypeId)
        {
            case PropPrototypeId.ToolRack:
            case PropPrototypeId.OverheadLocker:
            case PropPrototypeId.OxyRack:
            case PropPrototypeId.LootablePanel:
            case PropPrototypeId.CanisterRack:
            case PropPrototypeId.RefreshableBox:
            case PropPrototypeId.RefreshableTank:
                // A part pays out only while its collected flag is set. The flag is cleared first
                // and then amountPerPull of givenItem is added, so a second call on the same index
                // gives nothing until the flag is set again.
                if (!prop->data.refreshable.getCollected(index)) return;

                prop->data.refreshable.setCollected(index, false);

                PiperMain.p.game.world.data.inventory.adjustCount(
                    prop->data.refreshable.givenItem,
                    prop->data.refreshable.amountPerPull);

                break;
            case PropPrototypeId.AccessServer:
                // The part's rules come from Constants.multiPartCollectableMap for this prototype
                // at index. Collection needs the required research unlocked and, unless neededItem
                // is None, at least one neededItem in the inventory. On success, obtainedAmount of
                // obtainedItem is added and one neededItem is used up.
                var collectablePartDataAccess = Constants.multiPartCollectableMap[prop->prototypeId][index];
                bool unlocked = PiperMain.p.game.world.data.researchData.getUnlocked(collectablePartDataAccess.requiredResearchId);
                bool hasItem = collectablePartDataAccess.neededItem == InventoryItemPrototypeId.None || PiperMain.p.game.world.data.inventory.getCount(collectablePartDataAccess.neededItem) > 0;

                if (unlocked && hasItem)
                {
                    prop->data.accessServer.setCollected(index, true);

                    if (collectablePartDataAccess.obtainedItem != InventoryItemPrototypeId.None)
                        PiperMain.p.game.world.data.inventory.adjustCount(collectablePartDataAccess.obtainedItem, collectablePartDataAccess.obtainedAmount);

                    if (collectablePartDataAccess.neededItem != InventoryItemPrototypeId.None)
                        PiperMain.p.game.world.data.inventory.adjustCount(collectablePartDataAccess.neededItem, -1);
                }
                break;
            default:
                // Every other prototype follows the same rules as AccessServer, but records the
                // part in the multiPart flags that the second switch below reads.
                var collectablePartData = Constants.multiPartCollectableMap[prop->prototypeId][index];
                bool partUnlocked = PiperMain.p.game.world.data.researchData.getUnlocked(collectablePartData.requiredResearchId);
                bool hasPartItem = collectablePartData.neededItem == InventoryItemPrototypeId.None || PiperMain.p.game.world.data.inventory.getCount(collectablePartData.neededItem) > 0;

                if (partUnlocked && hasPartItem)
                {
                    prop->data.multiPart.setCollected(index, true);

                    if (collectablePartData.obtainedItem != InventoryItemPrototypeId.None)
                        PiperMain.p.game.world.data.inventory.adjustCount(collectablePartData.obtainedItem, collectablePartData.obtainedAmount);

                    if (collectablePartData.neededItem != InventoryItemPrototypeId.None)
                        PiperMain.p.game.world.data.inventory.adjustCount(collectablePartData.neededItem, -1);
                }

                break;
        }

        // Runs after collection whatever the outcome. For the listed collectable types, the prop
        // is deleted once every part listed for it in multiPartCollectableMap is flagged. A prop
        // with three parts is removed on the call that sets the last of the three flags.
        switch (prop->prototypeId)
        {
            case PropPrototypeId.CollectableWorkshopTable:
            case PropPrototypeId.CollectableWorkshopCabinet:
            case PropPrototypeId.CollectableWorkshopBench:
            case PropPrototypeId.CollectableLocker:
            case PropPrototypeId.CollectableEdgeWasherTank:
            case PropPrototypeId.CollectableVoreBrain:
            case PropPrototypeId.CollectableXenobiologyUnknown:
            case PropPrototypeId.CollectableXenobiologySmall:
                var parts = Constants.multiPartCollectableMap[prop->prototypeId];
                bool allCollected = true;
                for (int i = 0; i < parts.Length; i++)
                {
                    if (!prop->data.multiPart.getCollected(i))
                    {
                        allCollected = false;
                        break;
                    }
                }
                if (allCollected)
                    deleteProp(world, prop);
                break;
        }
    }

    /// <summary>
    /// Fills or empties upgrade slot index. Filling needs the slot to be empty, its research
    /// unlocked (None needs none) and itemQuantity of itemType in the inventory unless itemType is
    /// None. The items are then taken and world.data.dirty is set. Emptying a filled slot refunds
    /// the same quantity. Asking for the state the slot already has, or missing a requirement,
    /// changes nothing.
    /// </summary>
    public static unsafe void trySetUpgradeSlot(World world, Prop* prop, int index, bool upgraded)
    {
        var upgradeSlot = PropPrototypes.instance[prop->prototypeId].upgradeSlots[index];
        var itemType = upgradeSlot.itemType;
        var itemQuantity = upgradeSlot.itemQuantity;
        bool hasRequiredResearch = upgradeSlot.researchId == ResearchId.None || world.data.researchData.getUnlocked(upgradeSlot.researchId);

        if (upgraded && !prop->getUpgraded(index) && hasRequiredResearch)
        {
            if (world.data.inventory.getCount(itemType) >= itemQuantity || itemType == InventoryItemPrototypeId.None)
            {
                prop->setUpgraded(index, true);
                if (itemType != InventoryItemPrototypeId.None)
                    world.data.inventory.adjustCount(itemType, -itemQuantity);
                world.data.dirty = true;

                // Side effects of a newly filled slot for each prototype. A consolidator gets a
                // store of 300 whichever slot was filled. The unpacker and decrypter dirty flags
                // are set for other code to read.
                switch (prop->prototypeId)
                {
                    case PropPrototypeId.Consolidator:
                        prop->data.itemMaker.maxStored = 300;
                        prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                        break;
                    case PropPrototypeId.OverheadLocker:
                    case PropPrototypeId.LootablePanel:
                        // Lockers and panels get lastOpened set 3600 ticks after now; emptying the
                        // slot sets it to ulong.MaxValue instead.
                        prop->data.refreshable.lastOpened = world.data.currentTick + 3600UL;
                        break;
                    case PropPrototypeId.UnpackerPlatform:
                        if (index == 0) // Only slot 0 is the speed booster
                            world.data.unpackerDirty = true;
                        break;
                    case PropPrototypeId.UnpackerOutlet:
                        // Capacity doubles for each filled slot 0 and 1: 2 with neither, 4 with
                        // one, 8 with both.
                        prop->data.unpackerOutlet.maxStored = 2
                            * (prop->getUpgraded(0) ? 2 : 1)
                            * (prop->getUpgraded(1) ? 2 : 1);
                        break;
                    case PropPrototypeId.AccessServer:
                    case PropPrototypeId.Decrypter:
                        world.data.decrypterDirty = true;
                        break;
                }
            }
        }
        else if (!upgraded && prop->getUpgraded(index))
        {
            prop->setUpgraded(index, false);
            if (itemType != InventoryItemPrototypeId.None)
                world.data.inventory.adjustCount(itemType, itemQuantity);
            world.data.dirty = true;

            switch (prop->prototypeId)
            {
                case PropPrototypeId.Consolidator:
                    // Pays out whatever the consolidator holds before its store shrinks back to
                    // Constants.consolidatorStorage, so stock above the smaller cap goes to the
                    // inventory.
                    tryCollectItems(world, prop);
                    prop->data.itemMaker.maxStored = Constants.consolidatorStorage;
                    prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                    break;
                case PropPrototypeId.OverheadLocker:
                case PropPrototypeId.LootablePanel:
                    prop->data.refreshable.lastOpened = ulong.MaxValue;
                    break;
                case PropPrototypeId.UnpackerPlatform:
                    if (index == 0)
                        world.data.unpackerDirty = true;
                    break;
                case PropPrototypeId.UnpackerOutlet:
                    int newMax = 2
                        * (prop->getUpgraded(0) ? 2 : 1)
                        * (prop->getUpgraded(1) ? 2 : 1);
                    prop->data.unpackerOutlet.maxStored = newMax;
                    // If the outlet holds more than its reduced capacity, the surplus becomes
                    // Cluster items in the inventory. With 7 stored and both slots filled,
                    // emptying slot 1 makes the cap 4, so 3 Clusters are added and 4 stay in the
                    // outlet.
                    if (prop->data.unpackerOutlet.currentStored > newMax)
                    {
                        int excess = prop->data.unpackerOutlet.currentStored - newMax;
                        world.data.inventory.adjustCount(InventoryItemPrototypeId.Cluster, excess);
                        prop->data.unpackerOutlet.currentStored = newMax;
                    }
                    break;
                case PropPrototypeId.AccessServer:
                case PropPrototypeId.Decrypter:
                    world.data.decrypterDirty = true;
                    break;
            }
        }
    }

    /// <summary>
    /// Buys one of itemId for its recipe cost in Obtainium. With too little Obtainium, or no
    /// prototype for the id, nothing changes.
    /// </summary>
    public static void tryBuyItem(World world, InventoryItemPrototypeId itemId)
    {
        var proto = InventoryItemPrototypes.instance[itemId];
        if (proto == null) return;

        int cost = proto.recipe.cost;
        if (world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium) >= cost)
        {
            world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, -cost);
            world.data.inventory.adjustCount(itemId, 1);
        }
    }

    /// <summary>
    /// Loads (value true) or unloads one slot under the current recipe. Loading checks every input
    /// amount before taking any, so a shortfall in one item leaves the inventory untouched.
    /// Unloading gives the same amounts back. Recipes without inputs only toggle the flag. Asking
    /// for the current state, or having no valid recipe, does nothing.
    /// </summary>
    public static unsafe void trySetSlotCrafterInput(World world, Prop* prop, int slotIndex, bool value)
    {
        var recipe = getCurrentSlotCrafterRecipe(prop);
        if (recipe == null) return;

        if (value)
        {
            if (prop->data.slotCrafter.getInput(slotIndex)) return;

            if (recipe.HasInput)
            {
                foreach (var (itemId, inputAmount) in recipe.inputs)
                {
                    if (world.data.inventory.getCount(itemId) < inputAmount)
                        return;
                }
                foreach (var (itemId, inputAmount) in recipe.inputs)
                    world.data.inventory.adjustCount(itemId, -inputAmount);
            }

            prop->data.slotCrafter.setInput(slotIndex, true);
        }
        else
        {
            if (!prop->data.slotCrafter.getInput(slotIndex)) return;

            if (recipe.HasInput)
            {
                foreach (var (itemId, inputAmount) in recipe.inputs)
                    world.data.inventory.adjustCount(itemId, inputAmount);
            }

            prop->data.slotCrafter.setInput(slotIndex, false);
        }
    }

    /// <summary>
    /// Adds the recipe's outputAmount of outputId to the inventory and clears the slot's output
    /// flag. A slot without output, or a prop without a valid recipe, is left as is.
    /// </summary>
    public static unsafe void tryCollectSlotCrafterOutput(World world, Prop* prop, int slotIndex)
    {
        var recipe = getCurrentSlotCrafterRecipe(prop);
        if (recipe == null) return;

        if (!prop->data.slotCrafter.getOutput(slotIndex)) return;

        world.data.inventory.adjustCount(recipe.outputId, recipe.outputAmount);
        prop->data.slotCrafter.setOutput(slotIndex, false);
    }

    /// <summary>
    /// One player action on a slot. A finished slot is collected first, and for recipes without
    /// inputs it is loaded again straight away. With no output, a loaded slot of a no-input recipe
    /// is left alone, so it cannot be cancelled. Any other slot toggles, loading inputs if empty
    /// and refunding them if loaded. A slotIndex at or beyond slotCount is ignored.
    /// </summary>
    public static unsafe void trySlotCrafterSlotInteract(World world, Prop* prop, int slotIndex)
    {
        if (prop == null) return;
        if (slotIndex >= prop->data.slotCrafter.slotCount) return;

        var recipe = getCurrentSlotCrafterRecipe(prop);
        if (recipe == null) return;

        bool hasOutput = prop->data.slotCrafter.getOutput(slotIndex);
        bool hasInput = prop->data.slotCrafter.getInput(slotIndex);
        bool isStandaloneSlot = !recipe.HasInput;

        if (hasOutput)
        {
            tryCollectSlotCrafterOutput(world, prop, slotIndex);
            if (isStandaloneSlot)
                trySetSlotCrafterInput(world, prop, slotIndex, true);
        }
        else if (!(hasInput && isStandaloneSlot))
        {
            trySetSlotCrafterInput(world, prop, slotIndex, !hasInput);
        }
    }

    /// <summary>
    /// Switches to recipeIndex only if it differs from the current recipe and names a recipe for
    /// this prototype. Every slot is emptied first, collecting outputs and refunding inputs, while
    /// the old recipe is still current. Both helpers look up the current recipe, so switching first
    /// would refund the new recipe's inputs instead. slotCount then takes the new recipe's
    /// slotsAvailable.
    /// </summary>
    public static unsafe void trySetSlotCrafterRecipe(World world, Prop* prop, int recipeIndex)
    {
        if (prop == null) return;
        if (recipeIndex == prop->data.slotCrafter.recipe) return;
        var recipe = getSlotCrafterRecipe(prop, recipeIndex);
        if (recipe == null) return;

        for (int i = 0; i < prop->data.slotCrafter.slotCount; i++)
        {
            tryCollectSlotCrafterOutput(world, prop, i);
            trySetSlotCrafterInput(world, prop, i, false);
        }

        prop->data.slotCrafter.recipe = recipeIndex;
        prop->data.slotCrafter.slotCount = recipe.slotsAvailable;
    }

    /// <summary>
    /// Reports whether node 0 is satisfied. Other nodes, such as the socket station's boost node,
    /// are not consulted.
    /// </summary>
    public static unsafe bool slotCrafterNodesSatisfied(World world, Prop* prop)
    {
        return world.get(prop->getNode(0))->satisfied;
    }

    /// <summary>
    /// Returns null when the prototype has no recipe list or recipeIndex is outside it. This covers
    /// the -1 that setupProp stores before the first recipe is chosen.
    /// </summary>
    private static unsafe SlotCrafterRecipe getSlotCrafterRecipe(Prop* prop, int recipeIndex)
    {
        if (!Constants.slotCrafterRecipes.TryGetValue(prop->prototypeId, out var recipeList))
            return null;
        if (recipeIndex < 0 || recipeIndex >= recipeList.Count)
            return null;
        return recipeList[recipeIndex];
    }

    private static unsafe SlotCrafterRecipe getCurrentSlotCrafterRecipe(Prop* prop)
    {
        return getSlotCrafterRecipe(prop, prop->data.slotCrafter.recipe);
    }

    /// <summary>
    /// A socket station whose second node is satisfied scales craftTime by
    /// Constants.socketStationBoostSpeedMod, truncated to an int. Every other case uses the
    /// recipe's craftTime.
    /// </summary>
    public static unsafe int getSlotCrafterCraftTime(World world, Prop* prop, SlotCrafterRecipe recipe)
    {
        if (prop->prototypeId == PropPrototypeId.SocketStation && prop->nodeCount > 1 && world.get(prop->getNode(1))->satisfied)
            return (int)(recipe.craftTime * Constants.socketStationBoostSpeedMod);
        return recipe.craftTime;
    }

    /// <summary>
    /// Returns -1 when nothing is scheduled (nextMakeTick is ulong.MaxValue). Otherwise returns the
    /// lowest slot that is loaded and has no output yet, or -1 if there is none.
    /// </summary>
    public static unsafe int getActiveSlotCrafterSlot(Prop* prop)
    {
        if (prop->data.slotCrafter.nextMakeTick == ulong.MaxValue) return -1;
        for (int i = 0; i < prop->data.slotCrafter.slotCount; i++)
        {
            if (prop->data.slotCrafter.getInput(i) && !prop->data.slotCrafter.getOutput(i))
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Finds the first StackableCrate in slab order whose centre lies inside the platform's rotated
    /// box. The offset is turned into the platform's own axes by the inverse rotation. Each axis is
    /// then compared with UNPACKER_PLATFORM_BOUNDING_BOX, so its components act as half-sizes of
    /// the box.
    /// </summary>
    private static unsafe Prop* findCrateInBounds(World world, Prop* platform)
    {
        // Bounding box: check if crate center is within platform's bounding box
        var platformInverseRot = Quaternion.Inverse(Quaternion.Euler((Vector3)platform->eulerRotation));

        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;
            if (prop->prototypeId != PropPrototypeId.StackableCrate) continue;

            // Check if crate position is within platform's bounding box
            var offsetFromPlatform = (Vector3)prop->position - (Vector3)platform->position;
            var localOffset = platformInverseRot * offsetFromPlatform;

            // Check against bounding box extents
            if (System.Math.Abs(localOffset.x) <= Constants.UNPACKER_PLATFORM_BOUNDING_BOX.x &&
                System.Math.Abs(localOffset.y) <= Constants.UNPACKER_PLATFORM_BOUNDING_BOX.y &&
                System.Math.Abs(localOffset.z) <= Constants.UNPACKER_PLATFORM_BOUNDING_BOX.z)
            {
                return prop;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first UnpackerOutlet in slab order, not the nearest, that qualifies. It must
    /// have room, a satisfied node 0 (outlets without nodes pass), and lie within squared distance
    /// 400, that is 20 units, of the platform. Returns null when none qualifies.
    /// </summary>
    private static unsafe Prop* findAvailableOutlet(World world, Prop* platform)
    {
        float bestDistSq = 400f;
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;
            if (prop->prototypeId != PropPrototypeId.UnpackerOutlet) continue;
            if (prop->data.unpackerOutlet.currentStored >= prop->data.unpackerOutlet.maxStored) continue;
            if (prop->nodeCount > 0 && !world.get(prop->getNode(0))->satisfied) continue;

            float distSq = ((Vector3)prop->position - (Vector3)platform->position).sqrMagnitude;
            if (distSq > bestDistSq) continue;
            return prop;
        }
        return null;
    }

    /// <summary>
    /// Empties a consolidator into Obtainium, or a sublimator into Slate, and clears its schedule
    /// with ulong.MaxValue. An empty store or any other prototype does nothing.
    /// </summary>
    public static unsafe void tryCollectItems(World world, Prop* prop)
    {
        switch (prop->prototypeId)
        {
            case PropPrototypeId.Consolidator:
                if (prop->data.itemMaker.storedCount == 0) return;
                world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, prop->data.itemMaker.storedCount);
                prop->data.itemMaker.storedCount = 0;
                prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                break;
            case PropPrototypeId.Sublimator:
                if (prop->data.itemMaker.storedCount == 0) return;
                world.data.inventory.adjustCount(InventoryItemPrototypeId.Slate, prop->data.itemMaker.storedCount);
                prop->data.itemMaker.storedCount = 0;
                prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                break;
        }
    }

    /// <summary>
    /// Adds amount times the item's stackMod: an amount of 3 with a stackMod of 10 gives 30. The
    /// prop itself is not changed or removed here.
    /// </summary>
    public static unsafe void CollectCollectable(World world, Prop* prop)
    {
        var givenItem = prop->data.collectable.givenItem;
        var perUnit = InventoryItemPrototypes.instance[givenItem].stackMod;
        world.data.inventory.adjustCount(givenItem, perUnit * prop->data.collectable.amount);
    }

    /// <summary>
    /// Returns true when this prop may be disintegrated and its payout has been made; false leaves
    /// the inventory unchanged. The allocator argument is not used. The new source prop below is
    /// allocated with the spectator player's allocator context instead.
    /// </summary>
    public static unsafe bool tryDisintegrateJunk(World world, Prop* prop, AllocatorContext allocator)
    {
        switch (prop->prototypeId)
        {
            case PropPrototypeId.JunkObject:
            case PropPrototypeId.PlaceableLamp:
                // Free disintegration if neededItem is None (e.g., lamp)
                if (prop->data.junk.neededItem == InventoryItemPrototypeId.None)
                {
                    // Only givenItem values above None are paid out. With None the prop still
                    // disintegrates, but gives no reward.
                    if (prop->data.junk.givenItem > InventoryItemPrototypeId.None)
                        world.data.inventory.adjustCount(prop->data.junk.givenItem, 1);
                    return true;
                }
                // Normal disintegration with item cost
                if (world.data.inventory.getCount(prop->data.junk.neededItem) > 0)
                {
                    world.data.inventory.adjustCount(prop->data.junk.neededItem, -1);
                    if (prop->data.junk.givenItem > InventoryItemPrototypeId.None)
                        world.data.inventory.adjustCount(prop->data.junk.givenItem, 1);
                    return true;
                }
                break;
            case PropPrototypeId.ToolRack:
            case PropPrototypeId.OverheadLocker:
            case PropPrototypeId.OxyRack:
            case PropPrototypeId.LootablePanel:
            case PropPrototypeId.CanisterRack:
            case PropPrototypeId.RefreshableBox:
            case PropPrototypeId.RefreshableTank:
                // Every part up to maxAmount goes through tryCollectPart first, so pending pulls
                // are paid before the flat 30 Obtainium and the refund of the prototype's craft
                // cost.
                for (int i = 0; i < prop->data.refreshable.maxAmount; i++)
                    tryCollectPart(world, prop, i);
                world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 30);
                var refreshablePrototype = PropPrototypes.instance[prop->prototypeId];
                world.data.inventory.adjustCount(refreshablePrototype.craftCostItemId, refreshablePrototype.craftCost);
                // Unless this prop is an occupant of an area fluid source, a SourceSmall prop is
                // created at its position. It is turned -90 degrees about x relative to the
                // container and set up with setupProp so its nodes exist.
                if (!world.areaFluidSourceOccupants.ContainsKey(prop->getHandleToSelf()))
                {
                    var ctx = SystemSync.buildAllocatorContext(world, Constants.SPECTATOR_PLAYER_INDEX);
                    var handle = world.props.allocate(ctx);
                    var source = world.get(handle);
                    var refreshableEuler = (Vector3)(prop->eulerRotation + new Vec3f(-90.0f, 0.0f, 0.0f));
                    source->prototypeId = PropPrototypeId.SourceSmall;
                    source->position = prop->position;
                    source->eulerRotation = (Vec3f)refreshableEuler;
                    setupProp(world, source, ctx);
                }
                return true;
            case PropPrototypeId.AreaFluidSocketAether:
            case PropPrototypeId.AreaFluidSocketSpark:
            case PropPrototypeId.AreaFluidSocketFixFoamSmall:
            {
                // Area fluid sockets always disintegrate and refund their prototype's craft cost.
                var socketPrototype = PropPrototypes.instance[prop->prototypeId];
                world.data.inventory.adjustCount(socketPrototype.craftCostItemId, socketPrototype.craftCost);
                return true;
            }
            case PropPrototypeId.BoxCrate:
            case PropPrototypeId.Locker:
                // Crates and lockers use one DisintegratorCharge and give 60 Obtainium. Without a
                // charge they stay.
                if (world.data.inventory.getCount(InventoryItemPrototypeId.DisintegratorCharge) > 0)
                {
                    world.data.inventory.adjustCount(InventoryItemPrototypeId.DisintegratorCharge, -1);
                    world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 60);
                    return true;
                }
                break;
        }
        return false;
    }

    /// <summary>
    /// At most one substrate is ever available: 1 once 1000 points have been produced, else 0.
    /// </summary>
    public static int getAvailableSubstrates(World world)
    {
        return world.data.goalData.researchPointsProduced >= 1000f ? 1 : 0;
    }

    /// <summary>
    /// Points still needed to reach 1000, divided by the current rate, or infinity when the
    /// substrate is halted. 400 points produced at 20 per second gives 600 / 20 = 30. The result
    /// turns negative once more than 1000 points are stored.
    /// </summary>
    public static double GetSecondsUntilNextSubstrate(World world)
    {
        float pointsNeeded = 1000f - world.data.goalData.researchPointsProduced;
        float pointsPerSecond = calculateResearchPointsProducedPerSecond(world);
        if (pointsPerSecond <= 0f) return double.PositiveInfinity;
        return pointsNeeded / pointsPerSecond;
    }

    /// <summary>
    /// Uses the same comparison as the -1 case of calculateEffortLerpAlpha, so halted here means
    /// calculateResearchPointsProducedPerSecond returns 0.
    /// </summary>
    public static bool IsSubstrateHalted(World world)
    {
        int effort = calculateSubstrateEffort(world);
        var buildData = GetCurrentSubstrateBuildData(world);
        return effort < buildData.minEffort;
    }

    /// <summary>
    /// Fraction of the 1000 points produced. It is not clamped, so it can exceed 1.
    /// </summary>
    public static float GetNextSubstrateCompletion(World world)
    {
        return world.data.goalData.researchPointsProduced / 1000f;
    }

    /// <summary>
    /// Tears a prop down. A research node is first unmarked as built, the reverse of setupProp.
    /// Every connection point of every node is then disconnected, paying Obtainium, before the node
    /// is removed and the prop freed. Disconnecting can free intermediate pipe spheres, this one
    /// included, so the node and the prop are freed only if tryGet still finds them.
    /// </summary>
    public static unsafe void deleteProp(World world, Prop* prop)
    {
        var propHandle = prop->getHandleToSelf();
        if (prop->prototypeId == PropPrototypeId.ResearchNode)
            world.data.researchNodesBuilt.setNodeBuilt(prop->data.researchNode.researchId, false);
        for (int i = 0; i < prop->nodeCount; i++)
        {
            var n = prop->getNode(i);
            var node = world.get(n);
            for (int j = 0; j < node->connectionPointCount; j++)
            {
                var cph = node->getConnectionPoint(j);
                var cp = world.get(cph);
                disconnect(world, cp);
            }
            if (world.tryGet(n) != null) // a pipe sphere frees itself, nodes included, when its last pipe goes
                NodeLogic.removeNode(world, n);
        }
        if (world.tryGet(propHandle) != null)
            world.free(propHandle);
    }

    /// <summary>
    /// Does nothing for a point that is not connected to a live point. Otherwise it unlinks the
    /// pair and pays Obtainium equal to the distance between the two owning props, rounded up:
    /// props 3.2 units apart give 4. Both owning props are then checked, because either end may be
    /// an intermediate pipe sphere left with no connections.
    /// </summary>
    public static unsafe void disconnect(World world, ConnectionPoint* point)
    {
        var other = world.tryGet(point->connectedTo);
        if (other != null)
        {
            NodeLogic.disconnect(world, point);
            var pos1 = world.get(world.get(point->owner)->owner)->position;
            var pos2 = world.get(world.get(other->owner)->owner)->position;
            var obtaniumToAward = (int)(Math.Ceiling((pos1 - pos2).magnitude));
            world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, obtaniumToAward);
            var propA = world.get(point->owner)->owner;
            var propB = world.get(other->owner)->owner;
            garbageCollectUnusedIntermediatePipeNode(world, propA);
            garbageCollectUnusedIntermediatePipeNode(world, propB);
        }
    }

    /// <summary>
    /// Frees an IntermediatePipeSphere prop once no connection point on its node 0 leads to a live
    /// point. Any other prop, a freed handle, or a sphere that is still connected is left alone.
    /// </summary>
    private static unsafe void garbageCollectUnusedIntermediatePipeNode(World world, PropHandle propHandle)
    {
        var prop = world.tryGet(propHandle);
        if (prop == null || prop->prototypeId != PropPrototypeId.IntermediatePipeSphere)
            return;
        var node = world.get(prop->getNode(0));
        for (int i = 0; i < node->connectionPointCount; i++)
        {
            var cpHandle = node->getConnectionPoint(i);
            var cp = world.get(cpHandle);
            if (world.tryGet(cp->connectedTo) != null)
                return; // it has a connection so don't delete
        }
        world.free(prop->getHandleToSelf());
    }

    // ─── Unpacker Platform Helpers ────────────────────────────────────────────

    // Sums juice from all satisfied booster nodes within range of the platform.
    // Boosters: UnpackerBooster props; node 0 gives the base value, nodes 1 and 2 each double it if satisfied.
    // +50% to total if platform has upgrade slot 0 filled.
    private static unsafe int calculateBoosterEffort(World world, Prop* platform)
    {
        // Only boosters within squared distance 400, that is 20 units, of the platform count, and
        // only their first Input point is read.
        int total = 0;
        float rangeSq = 400f;
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;
            if (prop->prototypeId != PropPrototypeId.UnpackerBooster) continue;

            // Check range using stored world position
            var dist = (Vector3)prop->position - (Vector3)platform->position;
            if (dist.sqrMagnitude > rangeSq) continue;

            if (prop->nodeCount == 0) continue;
            var node = world.get(prop->getNode(0));
            if (!node->satisfied) continue;

            // Find first Input connection point
            for (int j = 0; j < node->connectionPointCount; j++)
            {
                var cp = world.get(node->getConnectionPoint(j));
                if (cp->connectionType != ConnectionPointType.Input) continue;

                // An untyped Input point takes the fluid currently in the point it connects to; a
                // typed point uses its static type.
                var boostFluid = cp->staticItemType == FluidPrototypeId.None && cp->connectedTo != null ? world.get(cp->connectedTo)->currentItemType : cp->staticItemType;
                if (!Constants.unpackerBoosterNodeValues.TryGetValue(boostFluid, out var nodeVal))
                    break; // unknown fluid type on booster — skip

                int baseEffort = nodeVal.value;  // base contribution
                if (prop->getUpgraded(0)) baseEffort *= 2; // speed upgrade doubles base
                // nodes 1 and 2 each double the contribution if satisfied
                int bonusMultiplier = 1;
                if (prop->nodeCount > 1 && world.get(prop->getNode(1))->satisfied)
                    bonusMultiplier *= 2;
                if (prop->nodeCount > 2 && world.get(prop->getNode(2))->satisfied)
                    bonusMultiplier *= 2;

                // A value of 3 with booster upgrade 0 becomes 6, and with nodes 1 and 2 both
                // satisfied 6 x 4 = 24. The platform upgrade then turns a total of 25 into
                // (int)37.5 = 37.
                total += baseEffort * bonusMultiplier;
                break;
            }
        }

        // Platform upgrade slot 0 → ×1.5 all booster contribution
        if (platform->getUpgraded(0))
            total = (int)(total * 1.5f);

        return total;
    }

    /// <summary>
    /// Effort shortens the cycle along a hyperbola. At effort 0, the full 46800 is added to
    /// UNPACKER_CYCLE_LENGTH_MIN. At effort equal to UNPACKER_EFFORT_TO_REACH_50_PERCENT, 23400 is
    /// added. The added part keeps shrinking toward 0 as effort grows.
    /// </summary>
    private static int calculateUnpackerCycleLength(int effort)
    {
        // 54000 s at zero effort, approaching 7200 s as effort grows
        // Formula: base + range * p / (effort + p) where base = 7200 s, range = 46800 s, p = 2400
        float range = 46800f;
        return Constants.UNPACKER_CYCLE_LENGTH_MIN + (int)(range * Constants.UNPACKER_EFFORT_TO_REACH_50_PERCENT / (effort + Constants.UNPACKER_EFFORT_TO_REACH_50_PERCENT));
    }

    // One tick of an Unpacker Platform (it runs only with its Activation Core, upgrade 3). A cycle starts when a free
    // outlet is in range and the buffer holds resources, a crate on the platform being unpacked into the empty buffer;
    // its length follows the boosters' effort. At its end the platform hands 1 resource (+5, +10 with the Distribution
    // Boosters) to free outlets. An idle platform looks again every UNPACKER_RECHECK_CYCLE_LENGTH ticks or when the
    // unpacker state changed.
    public static unsafe void updateUnpackerPlatform(World world, Prop* platform)
    {
        // A ref to the platform's data, so every assignment below writes straight into the prop.
        ref var unpacker = ref platform->data.unpackerPlatform;
        ulong now = world.data.currentTick;
        // Without upgrade 3 the platform is stopped and marked due now, so it re-evaluates on the
        // first tick after that slot is filled. A running cycle is dropped, but resourcesStored
        // keeps any buffered resources.
        if (!platform->getUpgraded(3))
        {
            unpacker.cycleRunning = false;
            unpacker.nextUnpackTick = now;
            return;
        }

        // The rescale keeps the share of the cycle still to run. With 1000 ticks left of a
        // 10000-tick cycle and a new length of 5000, 1000 x 5000 / 10000 = 500 ticks remain. It
        // runs before the due check, so that check uses the rescaled time.
        if (unpacker.cycleRunning && world.data.unpackerDirty)
        {
            // The boosters changed: the rest of the cycle goes at the new pace.
            int cycle = calculateUnpackerCycleLength(unpacker.lastEffort = calculateBoosterEffort(world, platform));
            ulong left = unpacker.nextUnpackTick > now ? unpacker.nextUnpackTick - now : 0;
            unpacker.nextUnpackTick = now + left * (ulong)cycle / (ulong)unpacker.lastCycleLength;
            unpacker.lastCycleLength = cycle;
        }
        // Returns while the next tick is still ahead. An idle platform re-checks early when
        // unpackerDirty is set, but a running cycle always waits for its end.
        if (now < unpacker.nextUnpackTick && (unpacker.cycleRunning || !world.data.unpackerDirty))
            return;

        if (unpacker.cycleRunning)
        {
            // Units per finished cycle: 1, 6 with upgrade 1, 11 with upgrade 2, 16 with both. Each
            // unit goes to whichever outlet findAvailableOutlet returns at that moment, so a full
            // outlet is passed over for the next. Delivery stops early when the buffer or the
            // outlets run out, and undelivered units stay in resourcesStored.
            int amount = 1 + (platform->getUpgraded(1) ? 5 : 0) + (platform->getUpgraded(2) ? 10 : 0);
            Prop* outlet;
            for (int i = 0; i < amount && unpacker.resourcesStored > 0 && (outlet = findAvailableOutlet(world, platform)) != null; i++)
            {
                outlet->data.unpackerOutlet.currentStored++;
                unpacker.resourcesStored--;
            }
        }

        // The idle flags record why a new cycle cannot start. A crate is looked for only when the
        // buffer is empty, so a platform with resources left keeps handing those out before it
        // takes another crate.
        unpacker.idleNoOutlet = findAvailableOutlet(world, platform) == null;
        var crate = unpacker.resourcesStored == 0 ? findCrateInBounds(world, platform) : null;
        unpacker.idleNoCrates = unpacker.resourcesStored == 0 && crate == null;
        unpacker.cycleRunning = !unpacker.idleNoOutlet && !unpacker.idleNoCrates;
        // A crate is used only if the cycle actually starts. It adds RESOURCES_PER_CRATE to the
        // buffer and loses one stack, and taking the last stack deletes the crate prop.
        if (unpacker.cycleRunning && crate != null)
        {
            unpacker.resourcesStored += Constants.RESOURCES_PER_CRATE;
            if (--crate->data.stackable.stackSize == 0)
                deleteProp(world, crate);
        }
        // Effort and cycle length are recomputed on every pass. A running platform is due again
        // after one cycle, an idle one after UNPACKER_RECHECK_CYCLE_LENGTH ticks.
        unpacker.lastEffort = calculateBoosterEffort(world, platform);
        unpacker.lastCycleLength = calculateUnpackerCycleLength(unpacker.lastEffort);
        unpacker.nextUnpackTick = now + (ulong)(unpacker.cycleRunning ? unpacker.lastCycleLength : Constants.UNPACKER_RECHECK_CYCLE_LENGTH);
    }

    /// <summary>
    /// Returns -1 when effort is below the level's minEffort. Otherwise returns the time
    /// interpolated from longestTime to shortestTime, truncated: alpha 0.25 with longest 1000 and
    /// shortest 200 gives 800.
    /// </summary>
    public static int calculateAccessServerCycleLength(AccessServerLevelConfig config, int effort)
    {
        float alpha = calculateEffortLerpAlpha(effort, config.minEffort, config.effortCap);
        if (alpha < 0f) return -1;
        return (int)Mathf.Lerp(config.longestTime, config.shortestTime, alpha);
    }

    /// <summary>
    /// Sums decrypter effort for one access server, and only when the server's upgrade slot 0 is
    /// filled. Each decrypter mapped to it by recalculateDecrypterAssignments counts once if its
    /// node 0 is satisfied. Its value comes from the static type of its first Input point, not from
    /// the fluid actually arriving, and an unknown type adds nothing.
    /// </summary>
    public static unsafe int calculateDecrypterEffort(World world, Prop* accessServer)
    {
        int total = 0;
        var serverHandle = accessServer->getHandleToSelf();

        if (!accessServer->getUpgraded(0)) return 0; // Upgrade slot 0 is required

        foreach (var kv in world.decrypterToServerMap)
        {
            if (kv.Value != serverHandle) continue;
            var decrypter = world.tryGet(kv.Key);
            if (decrypter == null || decrypter->nodeCount == 0) continue;
            var node = world.get(decrypter->getNode(0));
            if (!node->satisfied) continue;

            ConnectionPoint* inputCP = null;
            for (int i = 0; i < node->connectionPointCount; i++)
            {
                var cp = world.get(node->getConnectionPoint(i));
                if (cp->connectionType == ConnectionPointType.Input)
                {
                    inputCP = cp;
                    break;
                }
            }
            if (inputCP == null) continue;

            if (!Constants.decrypterNodeValues.TryGetValue(inputCP->staticItemType, out var nodeValue)) continue;
            int effort = nodeValue.value;
            if (decrypter->getUpgraded(0)) effort *= 2; // Upgrade slot 0 doubles the decrypter contribution
            total += effort;
        }

        return total;
    }

    /// <summary>
    /// Fraction of the current cycle done, or 0 when nothing is scheduled or no cycle length is
    /// known. A 600-tick cycle with 150 ticks left gives 1 - 0.25 = 0.75, and an overdue server
    /// shows 1.
    /// </summary>
    public static unsafe float GetAccessServerCompletion(World world, Prop* accessServer)
    {
        if (accessServer->data.accessServer.nextLevelUpTick == ulong.MaxValue) return 0f;
        if (accessServer->data.accessServer.lastCycleLength <= 0) return 0f;
        ulong remaining = accessServer->data.accessServer.nextLevelUpTick > world.data.currentTick
            ? accessServer->data.accessServer.nextLevelUpTick - world.data.currentTick : 0UL;
        return 1f - Mathf.Clamp01((float)remaining / accessServer->data.accessServer.lastCycleLength);
    }

    /// <summary>
    /// Ticks left divided by 60. Infinity when no level-up is scheduled, and 0 once overdue.
    /// </summary>
    public static unsafe double GetSecondsUntilNextAccessLevel(World world, Prop* accessServer)
    {
        if (accessServer->data.accessServer.nextLevelUpTick == ulong.MaxValue) return double.PositiveInfinity;
        ulong remaining = accessServer->data.accessServer.nextLevelUpTick > world.data.currentTick
            ? accessServer->data.accessServer.nextLevelUpTick - world.data.currentTick : 0UL;
        return remaining / 60.0;
    }

    /// <summary>
    /// At level 7 and above the server is never reported halted, and the config table is not
    /// indexed. Below that, the level's config comes from Constants.accessServerLevelConfigs for
    /// the server's sector.
    /// </summary>
    public static unsafe bool IsAccessServerHalted(World world, Prop* accessServer)
    {
        var sector = accessServer->data.accessServer.sector;
        int level = world.getSectorAccessLevel(sector);
        if (level >= 7) return false;
        var config = Constants.accessServerLevelConfigs[(int)sector][level];
        int effort = calculateDecrypterEffort(world, accessServer);
        return effort < config.minEffort;
    }

    /// <summary>
    /// Maps each Decrypter to its nearest AccessServer by squared distance, keeping the first
    /// server on a tie. Servers are collected in a first pass, so the second pass scans only them
    /// for each decrypter. With no servers, decrypters get no entry.
    /// </summary>
    public static unsafe void recalculateDecrypterAssignments(World world)
    {
        world.decrypterToServerMap.Clear();

        // Gather all access servers once to avoid repeated scans
        var servers = new List<PropHandle>();
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;
            if (prop->prototypeId != PropPrototypeId.AccessServer) continue;
            servers.Add(prop->getHandleToSelf());
        }

        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;
            if (prop->prototypeId != PropPrototypeId.Decrypter) continue;

            double bestDistSq = double.MaxValue;
            PropHandle nearest = PropHandle.Null;

            foreach (var sh in servers)
            {
                var server = world.tryGet(sh);
                if (server == null) continue;
                var diff = (Vector3)(server->position - prop->position);
                double distSq = diff.sqrMagnitude;
                if (distSq < bestDistSq)
                {
                    bestDistSq = distSq;
                    nearest = sh;
                }
            }

            if (nearest != (PropHandle)null)
                world.decrypterToServerMap[prop->getHandleToSelf()] = nearest;
        }
    }

    // ─── Fridge Zone helpers ──────────────────────────────────────────────────

    // Returns true if worldPoint is inside the fridge zone's oriented bounding box.
    public static unsafe bool FridgeZoneContainsPoint(Prop* zone, Vector3 worldPoint)
    {
        // The point is moved into the box's own axes by undoing boxRotation about worldCenter.
        // Each axis is then compared with halfExtents, so a point exactly on a face counts as
        // inside.
        var invRot = Quaternion.Inverse(Quaternion.Euler((Vector3)zone->data.fridgeZone.boxRotation));
        var local = invRot * (worldPoint - (Vector3)zone->data.fridgeZone.worldCenter);
        var half = zone->data.fridgeZone.halfExtents;
        return Mathf.Abs(local.x) <= half.x && Mathf.Abs(local.y) <= half.y && Mathf.Abs(local.z) <= half.z;
    }

    // Rebuilds fridgeZones, coldNeederToZoneMap.
    public static unsafe void recalculateFridgeZoneAssignments(World world)
    {
        // Both tables are cleared first so deleted props drop out. Zones are gathered in slab
        // order, which decides the winner when a prop lies in overlapping zones. Props without
        // placement settings, or without needsCold, get no entry.
        world.fridgeZones.Clear();
        world.coldNeederToZoneMap.Clear();

        // Collect all fridge zones
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;
            if (prop->prototypeId != PropPrototypeId.FridgeZone) continue;
            world.fridgeZones.Add(prop->getHandleToSelf());
        }

        // For each needsCold prop, assign it to the first zone that contains it
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;
            if (!Constants.propPlacementSettings.TryGetValue(prop->prototypeId, out var settings)) continue;
            if (!settings.needsCold) continue;

            foreach (var zoneHandle in world.fridgeZones)
            {
                var zone = world.tryGet(zoneHandle);
                if (zone == null) continue;
                if (FridgeZoneContainsPoint(zone, (Vector3)prop->position))
                {
                    world.coldNeederToZoneMap[prop->getHandleToSelf()] = zoneHandle;
                    break;
                }
            }
        }
    }

    // Finds the fridge zone containing a world point. Returns false if not inside any zone.
    public static unsafe bool TryGetFridgeZoneAt(World world, Vector3 worldPoint, out PropHandle zoneHandle)
    {
        // Zones are tried in the order of world.fridgeZones, so the result reflects the last
        // recalculateFridgeZoneAssignments, and zones placed since then are not seen.
        foreach (var handle in world.fridgeZones)
        {
            var zone = world.tryGet(handle);
            if (zone == null) continue;
            if (FridgeZoneContainsPoint(zone, worldPoint))
            {
                zoneHandle = handle;
                return true;
            }
        }
        zoneHandle = PropHandle.Null;
        return false;
    }

    /// <summary>
    /// Capacity is the base, plus the zone's capacityBonus, plus a bonus for each ColdBooster
    /// mapped to the zone whose node 0 is satisfied. Boosters are found through
    /// coldNeederToZoneMap, so one counts only if recalculateFridgeZoneAssignments mapped it. A
    /// freed zone still gets the base and the booster bonuses.
    /// </summary>
    public static unsafe int GetFridgeZoneCapacity(World world, PropHandle zoneHandle)
    {
        int cap = Constants.fridgeZoneBaseCapacity;
        var zone = world.tryGet(zoneHandle);
        if (zone != null) cap += zone->data.fridgeZone.capacityBonus;
        // Each cold booster assigned to this zone whose node is satisfied adds +3
        foreach (var kv in world.coldNeederToZoneMap)
        {
            if (!kv.Value.Equals(zoneHandle)) continue;
            var booster = world.tryGet(kv.Key);
            if (booster != null && booster->prototypeId == PropPrototypeId.ColdBooster
                && world.get(booster->getNode(0))->satisfied)
                cap += Constants.fridgeZoneColdBoosterCapacityBonus;
        }
        return cap;
    }

    /// <summary>
    /// Counts props mapped to the zone whose placement settings have usesColdCapacity. exclude is
    /// left out, so a prop being moved does not count against itself.
    /// </summary>
    public static unsafe int GetFridgeZoneOccupancy(World world, PropHandle zoneHandle, PropHandle exclude = default)
    {
        int count = 0;
        foreach (var kv in world.coldNeederToZoneMap)
        {
            if (!kv.Value.Equals(zoneHandle)) continue;
            if (kv.Key.Equals(exclude)) continue;
            var prop = world.tryGet(kv.Key);
            if (prop == null) continue;
            if (Constants.propPlacementSettings.TryGetValue(prop->prototypeId, out var s) && s.usesColdCapacity)
                count++;
        }
        return count;
    }

    // Checks whether a placement is valid for needsCold items at a given position.
    public static bool CanPlaceNeedsCold(World world, Vector3 worldPoint, PropHandle excludeSelf, bool usesCapacity, out string reason)
    {
        // A point outside every zone fails first. Only then, and only when usesCapacity is set, is
        // the zone checked for room. With capacity 4 and 4 occupants the zone is full, but if
        // excludeSelf is one of them the count is 3 and placement passes. On success, reason is
        // empty.
        if (!TryGetFridgeZoneAt(world, worldPoint, out var zoneHandle))
        {
            reason = "Must be placed in a Fridge Zone";
            return false;
        }
        if (usesCapacity && GetFridgeZoneOccupancy(world, zoneHandle, excludeSelf) >= GetFridgeZoneCapacity(world, zoneHandle))
        {
            reason = "Fridge Zone is full";
            return false;
        }
        reason = "";
        return true;
    }

    // Rebuilds areaFluidSources, areaFluidSourceOccupants.
    public static unsafe void recalculateAreaFluidSourceAssignments(World world)
    {
        // Sources are listed first, then consumers are matched. A consumer's needed source type
        // and range come from its placement settings when its anchor uses capacity. Otherwise they
        // come from the fixed-consumer table with no range limit, and a prop found in neither is
        // skipped. Each consumer goes to the nearest source of that type within range, the first
        // one on a tie.
        world.areaFluidSources.Clear();
        world.areaFluidSourceOccupants.Clear();

        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;
            if (prop->prototypeId == PropPrototypeId.AreaFluidSourceAether
                || prop->prototypeId == PropPrototypeId.AreaFluidSourceSpark
                || prop->prototypeId == PropPrototypeId.AreaFluidSourceFixFoamSmall)
                world.areaFluidSources.Add(prop->getHandleToSelf());
        }

        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;

            PropPrototypeId neededSource = PropPrototypeId.None;
            float maxDist = 0f;

            // Props whose placement settings name an anchor that uses capacity
            if (Constants.propPlacementSettings.TryGetValue(prop->prototypeId, out var s)
                && s.anchorUsesCapacity && s.anchorId != PropPrototypeId.None)
            {
                neededSource = s.anchorId;
                maxDist = s.anchorMaxDistance;
            }
            else
            {
                // the table is keyed by source, with the consumer it serves (no distance limit)
                foreach (var fixedPair in Constants.areaFluidSourceFixedConsumers)
                    if (fixedPair.Value.consumerId == prop->prototypeId) { neededSource = fixedPair.Key; maxDist = float.MaxValue; break; }
                if (neededSource == PropPrototypeId.None) continue;
            }

            double bestDistSq = double.MaxValue;
            PropHandle nearest = PropHandle.Null;
            foreach (var srcHandle in world.areaFluidSources)
            {
                var src = world.tryGet(srcHandle);
                if (src == null || src->prototypeId != neededSource) continue;
                double distSq = ((Vector3)prop->position - (Vector3)src->position).sqrMagnitude;
                // The squared distance is compared with the squared range in double, so
                // float.MaxValue squared stays finite.
                if (distSq > (double)maxDist * maxDist) continue;
                if (distSq < bestDistSq) { bestDistSq = distSq; nearest = srcHandle; }
            }

            if (nearest != (PropHandle)null)
                world.areaFluidSourceOccupants[prop->getHandleToSelf()] = nearest;
        }
    }

    /// <summary>
    /// baseCapacity plus each bonus in Constants.areaFluidSourceCapacityBonuses whose research is
    /// unlocked. A freed source has capacity 0.
    /// </summary>
    public static unsafe int GetAreaFluidSourceCapacity(World world, PropHandle sourceHandle)
    {
        var source = world.tryGet(sourceHandle);
        if (source == null) return 0;
        int cap = source->data.areaFluidSource.baseCapacity;
        if (Constants.areaFluidSourceCapacityBonuses.TryGetValue(source->prototypeId, out var bonuses))
            foreach (var (requiredId, bonus) in bonuses)
                if (world.data.researchData.getUnlocked(requiredId))
                    cap += bonus;
        return cap;
    }

    /// <summary>
    /// Number of consumers mapped to this source, not counting exclude, so a consumer being
    /// re-placed can test the room left without counting itself.
    /// </summary>
    public static int GetAreaFluidSourceOccupancy(World world, PropHandle sourceHandle, PropHandle exclude = default)
    {
        int count = 0;
        foreach (var kv in world.areaFluidSourceOccupants)
        {
            if (kv.Value.Equals(sourceHandle)) { if (!kv.Key.Equals(exclude)) count++; }
        }
        return count;
    }
}
