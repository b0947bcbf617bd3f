/*
 * Queues player input actions with rising sequence numbers, then applies a list of them to a
 * World, changing props, pipe connections, platform chains, inventory and player data. The
 * instance helpers queue actions into myInputActions. Some also return the identifier that the
 * pipe sphere or platform they cause will have, so callers can chain later actions before apply
 * has run. The static apply goes through a list in order and swaps in the network manager's
 * allocator context for local actions. It dispatches on the action type and afterwards writes back
 * any allocator data that was advanced. Most cases find their targets by network identifier and
 * skip quietly when a target is gone or a cost check fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marked unsafe because apply and its helpers work directly with Prop, Node and ConnectionPoint
/// pointers taken from the world.
/// </summary>
public unsafe class InputActionManager
{
    /// <summary>
    /// Stamps the action with the manager's next sequence number and queues it boxed. Numbers start
    /// at 1 and rise by one for each action queued through this instance.
    /// </summary>
    public void add(InputAction inputAction)
    {
        inputAction.sequenceNumber = nextSequenceNumber;
        nextSequenceNumber++;
        myInputActions.Add(new BoxStruct<InputAction>(inputAction));
    }

    /// <summary>
    /// Queues a PlacePipe action and returns the connection point the caller should continue from.
    /// When `to` is an existing point, no sphere is created and a default identifier comes back.
    /// </summary>
    public ConnectionPointNetworkIdentifier addPipe(PipeTargetNetworkIdentifier from,
        PipeTargetNetworkIdentifier to)
    {
        // PlacePipeData is passed where an InputAction is expected, so it goes through a
        // conversion to InputAction.
        add(new PlacePipeData
        {
            from = from,
            to = to
        });
        if (to.isExistingPoint)
        {
            return new ConnectionPointNetworkIdentifier();
        }

        var result = new ConnectionPointNetworkIdentifier();
        // Predicts the intermediate sphere that apply allocates at `to`'s position in the
        // PlacePipe case. It is identified by prototype and position.
        result.nodeNetworkIdentifier.propNetworkIdentifier.propPrototypeId = PropPrototypeId.IntermediatePipeSphere;
        result.nodeNetworkIdentifier.propNetworkIdentifier.position = to.u.position;
        result.nodeNetworkIdentifier.nodeIndex = 0;
        // Connection 0 of that sphere's node receives the new pipe during apply, so index 1 is the
        // side left free for the next segment.
        result.connectionIndex = 1;
        return result;
    }

    /// <summary>
    /// Chains pipes from start through each intermediate position to finalTarget. For example, two
    /// positions p0 and p1 queue three PlacePipe actions: start→p0, sphere(p0) connection 1→p1,
    /// then sphere(p1) connection 1→finalTarget. It returns the last addPipe result.
    /// </summary>
    public ConnectionPointNetworkIdentifier addMultiplePipes(
        ConnectionPoint* start,
        List<Vector3> intermediatePositions,
        PipeTargetNetworkIdentifier finalTarget)
    {
        // In debug builds, asserts that there are no more than four intermediate positions.
        SUtil.DebugAssert(intermediatePositions.Count <= 4);
        // The start pointer is turned into a target identifier through an explicit cast.
        var at = (PipeTargetNetworkIdentifier)start;
        var result = new ConnectionPointNetworkIdentifier();
        for (var i = 0; i < intermediatePositions.Count; i++)
        {
            // Each Vector3 position is converted to a PipeTargetNetworkIdentifier. The returned
            // prediction then becomes the existing point where the next segment starts.
            result = addPipe(at, intermediatePositions[i]);
            at = new PipeTargetNetworkIdentifier
            {
                isExistingPoint = true,
                u = new PipeTargetNetworkIdentifierUnion
                {
                    connectionPoint = result
                }
            };
        }

        return addPipe(at, finalTarget);
    }

    public void addDisconnectPipe(World world, ConnectionPoint* point)
    {
        // In debug builds, asserts that the point is currently connected to something in this
        // world.
        SUtil.DebugAssert(world.tryGet(point->connectedTo) != null);
        add(new DisconnectPipeData
        {
            point = new ConnectionPointNetworkIdentifier(world, point)
        });
    }

    /// <summary>
    /// Queues PlacePlatform and predicts the platform apply will create at `end`, copying the
    /// grounded flag. If `end` is already a platform, nothing new is created and INVALID is
    /// returned.
    /// </summary>
    public PlatformPointNetworkIdentifier addPlacePlatform(PlatformPointNetworkIdentifier start,
        PlatformPointNetworkIdentifier end)
    {
        add(new PlacePlatformData
        {
            source = start,
            destination = end
        });
        if (end.isPlatform)
        {
            return PlatformPointNetworkIdentifier.INVALID;
        }

        var result = new PlatformPointNetworkIdentifier();
        result.isPlatform = true;
        result.grounded = end.grounded;
        result.u.platform.propPrototypeId = PropPrototypeId.Platform;
        result.u.platform.position = end.u.position;
        return result;
    }

    /// <summary>
    /// Applies each action in list order. Order matters, because later actions can name props
    /// created by earlier ones, such as spheres predicted by addPipe. Taking a ref to the boxed
    /// value lets the local branch overwrite allocatorData in the stored action itself.
    /// </summary>
    public static void apply(World world, List<BoxStruct<InputAction>> inputActions)
    {
        foreach (var boxedInputAction in inputActions)
        {
            ref var inputAction = ref boxedInputAction.v;
            var allocatorContext = new AllocatorContext
            {
                data = inputAction.allocatorData
            };

            // A playerIndex of 0 in the action's allocator data marks it as local.
            var isLocal = allocatorContext.data.playerIndex == 0;
            if (isLocal)
            {
                // Local actions allocate from the network manager's running context, and the
                // stored action is updated to carry that same context.
                allocatorContext.data = PiperMain.p.game.networkManager.allocatorContextData;
                inputAction.allocatorData = PiperMain.p.game.networkManager.allocatorContextData;
            }

            // An action type with no case here changes nothing, apart from the allocator
            // write-back after the switch.
            switch (inputAction.type)
            {
                case InputActionType.PlaceProp:
                {
                    // Places the prop as described, with no inventory check or cost.
                    var prop = world.get(world.props.allocate(allocatorContext));
                    prop->prototypeId = inputAction.data.placeProp.propPrototypeId;
                    prop->position = inputAction.data.placeProp.position;
                    prop->eulerRotation = inputAction.data.placeProp.eulerRotation;
                    PropLogic.setupProp(world, prop, allocatorContext);
                    break;
                }
                case InputActionType.PlacePropUsingItem:
                {
                    // Needs at least one of the prototype's itemId in the inventory and uses up
                    // exactly one. With a count of 0, nothing is placed.
                    var itemId = PropPrototypes.instance[inputAction.data.placePropUsingItem.propPrototypeId].itemId;
                    if (world.data.inventory.getCount(itemId) >= 1)
                    {
                        var prop = world.get(world.props.allocate(allocatorContext));
                        prop->prototypeId = inputAction.data.placePropUsingItem.propPrototypeId;
                        prop->position = inputAction.data.placePropUsingItem.position;
                        prop->eulerRotation = inputAction.data.placePropUsingItem.eulerRotation;
                        PropLogic.setupProp(world, prop, allocatorContext);
                        world.data.inventory.adjustCount(itemId, -1);
                    }

                    break;
                }
                case InputActionType.PlacePropWithCost:
                {
                    var propPrototype = PropPrototypes.instance[inputAction.data.placePropWithCost.propPrototypeId];
                    // Needs craftCost units of craftCostItemId. For example, a cost of 5 with 4 in
                    // stock skips the placement and charges nothing.
                    if (world.data.inventory.getCount(propPrototype.craftCostItemId) >= propPrototype.craftCost)
                    {
                        var prop = world.get(world.props.allocate(allocatorContext));
                        prop->prototypeId = inputAction.data.placePropWithCost.propPrototypeId;
                        prop->position = inputAction.data.placePropWithCost.position;
                        prop->eulerRotation = inputAction.data.placePropWithCost.eulerRotation;
                        PropLogic.setupProp(world, prop, allocatorContext);
                        world.data.inventory.adjustCount(propPrototype.craftCostItemId,
                            -propPrototype.craftCost);
                    }

                    break;
                }
                case InputActionType.PlaceResearchNode:
                {
                    var researchId = inputAction.data.placeResearchNode.researchId;
                    // A research node is placed only while its researchId is not yet built, and
                    // only if the craft cost can be paid.
                    if (!world.data.researchNodesBuilt.getNodeBuilt(researchId))
                    {
                        var propPrototype =
                            PropPrototypes.instance[inputAction.data.placeResearchNode.propPrototypeId];
                        if (world.data.inventory.getCount(propPrototype.craftCostItemId) >=
                            propPrototype.craftCost)
                        {
                            var prop = world.get(world.props.allocate(allocatorContext));
                            prop->prototypeId = inputAction.data.placeResearchNode.propPrototypeId;
                            prop->position = inputAction.data.placeResearchNode.position;
                            prop->eulerRotation = inputAction.data.placeResearchNode.eulerRotation;
                            // researchId is written before setupProp, so setup runs with the
                            // node's research id already set.
                            prop->data.researchNode.researchId = researchId;
                            PropLogic.setupProp(world, prop, allocatorContext);
                            world.data.inventory.adjustCount(propPrototype.craftCostItemId,
                                -propPrototype.craftCost);
                        }
                    }

                    break;
                }
                case InputActionType.RemovePropWithCraftCostRefund:
                {
                    // Empties every upgrade slot and, for slot crafters, collects and clears each
                    // slot. It then refunds the craft cost and deletes the prop. All of this runs
                    // before deleteProp, while the prop pointer is still valid.
                    var prop = inputAction.data.removePropWithCraftCostRefund.prop.tryGet(world);
                    if (prop == null)
                    {
                        break;
                    }

                    // The slot-crafter recipe lookup and the refund use the prototype id stored in
                    // the action's identifier. The upgrade slots come from the live prop's
                    // prototype.
                    var propPrototypeId = inputAction.data.removePropWithCraftCostRefund.prop.propPrototypeId;
                    var upgradeSlots = PropPrototypes.instance[prop->prototypeId].upgradeSlots;
                    for (var i = 0; i < upgradeSlots.Count; i++)
                    {
                        PropLogic.trySetUpgradeSlot(world, prop, i, false);
                    }

                    if (Constants.slotCrafterRecipes.ContainsKey(propPrototypeId))
                    {
                        for (var i = 0; i < prop->data.slotCrafter.slotCount; i++)
                        {
                            PropLogic.tryCollectSlotCrafterOutput(world, prop, i);
                            PropLogic.trySetSlotCrafterInput(world, prop, i, false);
                        }
                    }

                    var propPrototype = PropPrototypes.instance[propPrototypeId];
                    world.data.inventory.adjustCount(propPrototype.craftCostItemId,
                        propPrototype.craftCost);

                    PropLogic.deleteProp(world, prop);

                    break;
                }
                case InputActionType.DeleteProp:
                {
                    var prop = inputAction.data.deleteProp.prop.tryGet(world);
                    if (prop != null)
                    {
                        // Deleting a BrokenPipe grants 7 Obtainium. Deleting any other prop grants
                        // nothing.
                        if (prop->prototypeId == PropPrototypeId.BrokenPipe)
                        {
                            world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 7);
                        }

                        PropLogic.deleteProp(world, prop);
                    }

                    break;
                }
                case InputActionType.MoveProp:
                {
                    var prop = inputAction.data.moveProp.prop.tryGet(world);
                    if (prop != null)
                    {
                        //disconnect the prop before moving it
                        for (var i = 0; i < prop->nodeCount; i++)
                        {
                            var node = world.get(prop->getNode(i));
                            for (var j = 0; j < node->connectionPointCount; j++)
                            {
                                var connectionPoint = world.get(node->getConnectionPoint(j));
                                NodeLogic.disconnect(world, connectionPoint);
                            }
                        }

                        // The pose is set only after every connection point on every node has been
                        // disconnected.
                        prop->position = inputAction.data.moveProp.position;
                        prop->eulerRotation = inputAction.data.moveProp.eulerRotation;

                        // Moving a Decrypter raises decrypterDirty. Moving any prop with nodes, or
                        // a StackableCrate, raises unpackerDirty. The general dirty flag is set on
                        // every move.
                        if (prop->prototypeId == PropPrototypeId.Decrypter)
                        {
                            world.data.decrypterDirty = true;
                        }

                        if (prop->nodeCount > 0 || prop->prototypeId == PropPrototypeId.StackableCrate)
                        {
                            world.data.unpackerDirty = true;
                        }

                        world.data.dirty = true;
                    }

                    break;
                }
                case InputActionType.SlotCrafterChangeRecipe:
                    // The recipe change and the single-slot interaction pass the pointer resolved
                    // by tryGet straight to PropLogic.
                    PropLogic.trySetSlotCrafterRecipe(world,
                        inputAction.data.slotCrafterChangeRecipe.prop.tryGet(world),
                        inputAction.data.slotCrafterChangeRecipe.recipe);
                    break;
                case InputActionType.SlotCrafterSlotInteraction:
                {
                    var prop = inputAction.data.slotCrafterSlotInteraction.prop.tryGet(world);
                    var index = inputAction.data.slotCrafterSlotInteraction.slotIndex;
                    PropLogic.trySlotCrafterSlotInteract(world, prop, index);
                    break;
                }
                case InputActionType.SlotCrafterSuperSlotInteraction:
                {
                    // Super interaction: for each slot, takes any pending output and then sets the
                    // input.
                    var prop = inputAction.data.slotCrafterSuperSlotInteraction.prop.tryGet(world);
                    if (prop == null)
                    {
                        break;
                    }
                    for (var i = 0; i < prop->data.slotCrafter.slotCount; i++)
                    {
                        if (prop->data.slotCrafter.getOutput(i))
                        {
                            PropLogic.tryCollectSlotCrafterOutput(world, prop, i);
                        }

                        PropLogic.trySetSlotCrafterInput(world, prop, i, true);
                    }

                    break;
                }
                case InputActionType.PlacePipe:
                    // This case has no braces, so connectionFrom, connectionTo and cost are scoped
                    // to the whole switch block, and other cases cannot reuse those names. It
                    // stops at once when no Obtainium is held at all.
                    if (world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium) <= 0)
                    {
                        break;
                    }

                    var connectionFrom = ConnectionPointHandle.Null;
                    if (inputAction.data.placePipe.from.isExistingPoint)
                    {
                        var connectionPoint =
                            inputAction.data.placePipe.from.u.connectionPoint.tryGet(world);
                        // An existing endpoint must still resolve and must not be connected yet.
                        // Otherwise the action is dropped before anything is charged or created.
                        if (connectionPoint == null || connectionPoint->connectedTo != null)
                        {
                            break;
                        }

                        connectionFrom = connectionPoint->getHandleToSelf();
                    }

                    var connectionTo = ConnectionPointHandle.Null;
                    if (inputAction.data.placePipe.to.isExistingPoint)
                    {
                        var connectionPoint = inputAction.data.placePipe.to.u.connectionPoint.tryGet(world);
                        if (connectionPoint == null || connectionPoint->connectedTo != null)
                        {
                            break;
                        }

                        connectionTo = connectionPoint->getHandleToSelf();
                    }

                    // Cost is the distance rounded up, taken from PiperMain's current world rather
                    // than the `world` argument. For example, a distance of 3.2 costs 4 Obtainium,
                    // and a larger cost than the stock skips the action.
                    var cost = calculatePipeCost(inputAction.data.placePipe.from, inputAction.data.placePipe.to);
                    if (cost > world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium))
                    {
                        break;
                    }

                    // A `from` given as a position gets a new intermediate sphere, and its node 0,
                    // connection 0 becomes the pipe's start.
                    if (!inputAction.data.placePipe.from.isExistingPoint)
                    {
                        var prop = world.get(world.props.allocate(allocatorContext));
                        prop->prototypeId = PropPrototypeId.IntermediatePipeSphere;
                        prop->position = inputAction.data.placePipe.from.u.position;
                        PropLogic.setupProp(world, prop, allocatorContext);
                        connectionFrom = prop->getNode(0).p->getConnectionPoint(0); //node starts in from 0
                    }

                    if (!inputAction.data.placePipe.to.isExistingPoint)
                    {
                        // At least one endpoint must be an existing point. A pipe from a position
                        // to a position fails this release assert.
                        SUtil.ReleaseAssert(inputAction.data.placePipe.from.isExistingPoint);
                        var prop = world.get(world.props.allocate(allocatorContext));
                        prop->prototypeId = PropPrototypeId.IntermediatePipeSphere;
                        prop->position = inputAction.data.placePipe.to.u.position;
                        PropLogic.setupProp(world, prop, allocatorContext);
                        var node = world.get(prop->getNode(0));
                        var pointFrom = world.get(node->getConnectionPoint(0));
                        var pointTo = world.get(node->getConnectionPoint(1));
                        // `from` is an existing point here, so both connection points of the new
                        // sphere take its pipe type.
                        pointFrom->pipeType = world.get(connectionFrom)->pipeType;
                        pointTo->pipeType = world.get(connectionFrom)->pipeType;
                        connectionTo = prop->getNode(0).p->getConnectionPoint(0); //node starts in from 0
                    }

                    // The connection is made first. Then the cost is charged and unpackerDirty is
                    // set, only on this successful path.
                    NodeLogic.connect(world, connectionFrom, connectionTo);
                    world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, -cost);
                    world.data.unpackerDirty = true;

                    break;
                case InputActionType.DisconnectPipe:
                {
                    // Disconnecting marks the unpacker dirty only when the point still resolves.
                    var point = inputAction.data.disconnectPipe.point.tryGet(world);
                    if (point != null)
                    {
                        PropLogic.disconnect(world, point);
                        world.data.unpackerDirty = true;
                    }

                    break;
                }
                case InputActionType.PlacePlatform:
                {
                    // Platforms form doubly linked chains through their next and previous handles.
                    // Existing endpoints must resolve, or the action is dropped before any
                    // platform is created.
                    var sourceHandle = PropHandle.Null;
                    if (inputAction.data.placePlatform.source.isPlatform)
                    {
                        var sourcePlatform = inputAction.data.placePlatform.source.u.platform.tryGet(world);
                        if (sourcePlatform == null)
                        {
                            break;
                        }

                        sourceHandle = sourcePlatform->getHandleToSelf();
                    }

                    var destinationHandle = PropHandle.Null;
                    if (inputAction.data.placePlatform.destination.isPlatform)
                    {
                        var destinationPlatform =
                            inputAction.data.placePlatform.destination.u.platform.tryGet(world);
                        if (destinationPlatform == null)
                        {
                            break;
                        }

                        destinationHandle = destinationPlatform->getHandleToSelf();
                    }

                    // A source or destination given as a position becomes a new Platform prop,
                    // with the grounded flag copied from the identifier.
                    if (!inputAction.data.placePlatform.source.isPlatform)
                    {
                        sourceHandle = world.props.allocate(allocatorContext);
                        var newSource = world.get(sourceHandle);
                        newSource->prototypeId = PropPrototypeId.Platform;
                        newSource->position =
                            inputAction.data.placePlatform.source.u.position;
                        newSource->data.platform.grounded = inputAction.data.placePlatform.source.grounded;
                        PropLogic.setupProp(world, newSource, allocatorContext);
                    }

                    if (!inputAction.data.placePlatform.destination.isPlatform)
                    {
                        destinationHandle = world.props.allocate(allocatorContext);
                        var newDestination = world.get(destinationHandle);
                        newDestination->prototypeId = PropPrototypeId.Platform;
                        newDestination->position =
                            inputAction.data.placePlatform.destination.u.position;
                        newDestination->data.platform.grounded =
                            inputAction.data.placePlatform.destination.grounded;
                        PropLogic.setupProp(world, newDestination, allocatorContext);
                    }

                    var source = world.get(sourceHandle);
                    var destination = world.get(destinationHandle);

                    // The source must end up as a chain tail. If it has both neighbours it is
                    // mid-chain, and no link is made. If it has only a next, it is a head and its
                    // chain is reversed by swapping the links on each node while walking the old
                    // next. For example, S→A→B becomes B→A→S.
                    if (world.tryGet(source->data.platform.next) != null)
                    {
                        if (world.tryGet(source->data.platform.previous) != null)
                        {
                            break;
                        }

                        var sourcePtr = source;
                        while (sourcePtr != null)
                        {
                            var previous = sourcePtr->data.platform.previous;
                            var next = sourcePtr->data.platform.next;
                            sourcePtr->data.platform.previous = next;
                            sourcePtr->data.platform.next = previous;

                            sourcePtr = world.tryGet(next);
                        }
                    }

                    // This mirrors the source case: the destination must become a chain head. A
                    // tail is reversed by walking its old previous links, and a mid-chain
                    // destination is refused.
                    if (world.tryGet(destination->data.platform.previous) != null)
                    {
                        if (world.tryGet(destination->data.platform.next) != null)
                        {
                            break;
                        }

                        var destinationPtr = destination;
                        while (destinationPtr != null)
                        {
                            var previous = destinationPtr->data.platform.previous;
                            var next = destinationPtr->data.platform.next;
                            destinationPtr->data.platform.previous = next;
                            destinationPtr->data.platform.next = previous;

                            destinationPtr = world.tryGet(previous);
                        }
                    }

                    // Links the source tail to the destination head, joining the two chains into
                    // one.
                    source->data.platform.next = destination->getHandleToSelf();
                    destination->data.platform.previous = source->getHandleToSelf();

                    break;
                }
                case InputActionType.DeletePlatform:
                {
                    // Reads both neighbours before freeing the platform, then clears each
                    // neighbour's link back to it. A neighbour left with no links at all is freed
                    // as well.
                    var platform = inputAction.data.deletePlatform.platform.tryGet(world);

                    Prop* prev = null;
                    Prop* next = null;
                    if (platform != null)
                    {
                        next = world.tryGet(platform->data.platform.next);
                        prev = world.tryGet(platform->data.platform.previous);
                        world.props.free(platform->getHandleToSelf());
                        if (next != null)
                        {
                            next->data.platform.previous = PropHandle.Null;
                            garbageCollectUnusedPlatform(world, next);
                        }

                        if (prev != null)
                        {
                            prev->data.platform.next = PropHandle.Null;
                            garbageCollectUnusedPlatform(world, prev);
                        }
                    }

                    break;
                }
                case InputActionType.SetPropUpgradeSlot:
                {
                    var prop = inputAction.data.setPropUpgradeSlot.prop.tryGet(world);
                    if (prop != null)
                    {
                        PropLogic.trySetUpgradeSlot(world, prop, inputAction.data.setPropUpgradeSlot.index,
                            inputAction.data.setPropUpgradeSlot.upgraded);
                    }

                    break;
                }
                case InputActionType.CollectMakerOutput:
                {
                    var prop = inputAction.data.collectMakerOutput.prop.tryGet(world);
                    if (prop != null)
                    {
                        PropLogic.tryCollectItems(world, prop);
                    }

                    break;
                }
                case InputActionType.BuyItem:
                {
                    PropLogic.tryBuyItem(world, inputAction.data.buyItem.itemToBuy);
                    break;
                }
                case InputActionType.CollectCollectable:
                {
                    var prop = inputAction.data.collectCollectable.prop.tryGet(world);
                    if (prop != null)
                    {
                        if (!world.data.researchData.getUnlocked(prop->data.collectable.requiredId))
                        {
                            break;
                        }

                        PropLogic.CollectCollectable(world, prop);
                        PropLogic.deleteProp(world, prop);
                    }

                    break;
                }
                case InputActionType.CollectPart:
                {
                    PropLogic.tryCollectPart(world, inputAction.data.collectPart.prop.tryGet(world),
                        inputAction.data.collectPart.partIndex);
                    break;
                }
                case InputActionType.Disintegrate:
                {
                    var prop = inputAction.data.disintegrate.prop.tryGet(world);
                    if (prop != null && PropLogic.tryDisintegrateJunk(world, prop, allocatorContext))
                    {
                        PropLogic.deleteProp(world, prop);
                    }

                    break;
                }
                case InputActionType.CollectSubstrate:
                {
                    // Once substratesClaimed has reached FINAL_SUBSTRATE, granted substrates pay
                    // out as Shards at shardsPerFinalSubstrate each. Before that they pay out as
                    // Substrate. In both cases the claimed count rises and researchPointsProduced
                    // is reset to 0.
                    var substratesGranted = PropLogic.getAvailableSubstrates(world);
                    if (world.data.goalData.substratesClaimed >= Constants.FINAL_SUBSTRATE)
                    {
                        world.data.inventory.adjustCount(InventoryItemPrototypeId.Shard,
                            substratesGranted *
                            Constants.shardsPerFinalSubstrate);
                    }
                    else
                    {
                        world.data.inventory.adjustCount(InventoryItemPrototypeId.Substrate,
                            substratesGranted);
                    }

                    world.data.goalData.substratesClaimed += substratesGranted;
                    world.data.goalData.researchPointsProduced = 0.0f;
                    break;
                }
                case InputActionType.CycleGoalSinkInput:
                {
                    var prop = inputAction.data.cycleGoalSinkInput.goalSink.tryGet(world);
                    if (prop != null)
                    {
                        var node = world.get(prop->getNode(0));
                        var connectionPoint = world.get(node->getConnectionPoint(0));
                        // Moves to the next fluid type in goalSinkNodeFluidTypes, wrapping at the
                        // end. For example, with length 3 and the current type at index 2, (2+1)%3
                        // gives 0. A type not in the array gives IndexOf -1, which leads to index
                        // 0.
                        var index =
                            (Array.IndexOf(Constants.goalSinkNodeFluidTypes, connectionPoint->staticItemType) + 1) %
                            Constants.goalSinkNodeFluidTypes.Length;
                        connectionPoint->setStaticItemType(world, Constants.goalSinkNodeFluidTypes[index]);
                        world.data.dirty = true;
                    }

                    break;
                }
                case InputActionType.RequestFish:
                {
                    // RequestFish simply grants one Obtainium.
                    world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 1);
                    break;
                }
                case InputActionType.OpenDoor:
                {
                    var prop = inputAction.data.openDoor.prop.tryGet(world);
                    if (prop != null && prop->data.door.hasSufficientAccess(world))
                    {
                        // The door needs sufficient access first. A requiredItem of 0 means no
                        // item is needed; otherwise at least one must be held.
                        if (prop->data.door.requiredItem == 0 ||
                            world.data.inventory.getCount(prop->data.door.requiredItem) != 0)
                        {
                            prop->data.door.doorOpen = true;
                            world.data.inventory.adjustCount(prop->data.door.requiredItem, -1);

                            var sect = prop->data.door.sector;
                            var newLvl = prop->data.door.accessLevel;
                            
                            // The sector's highest opened access level only ever rises, and it is
                            // not tracked for SectorId.None.
                            if (sect != SectorId.None && newLvl > world.getHighestOpenedDoorAccessLevel(sect))
                            {
                                world.setHighestOpenedDoorAccessLevel(sect, newLvl);
                            }
                        }
                    }

                    break;
                }
                case InputActionType.PropToStack:
                {
                    var sourceProp = inputAction.data.propToStack.sourceProp.tryGet(world);
                    var targetStack = inputAction.data.propToStack.targetStack.tryGet(world);

                    // The target must be a non-empty stack below its maximum. For example, with
                    // size 4 and max 5 it grows to 5 and the source prop is deleted.
                    if (sourceProp != null && targetStack != null &&
                        targetStack->data.stackable.stackSize != 0 &&
                        targetStack->data.stackable.stackSize <
                        targetStack->data.stackable.maxStackSize
                       )
                    {
                        targetStack->data.stackable.stackSize++;
                        PropLogic.deleteProp(world, sourceProp);
                        world.data.unpackerDirty = true;
                    }

                    break;
                }
                case InputActionType.PropFromStack:
                {
                    var sourceStack = inputAction.data.propFromStack.sourceStack.tryGet(world);
                    if (sourceStack != null && sourceStack->data.stackable.stackSize != 0)
                    {
                        var amount = inputAction.data.propFromStack.amount;
                        // An amount of 0 is treated as 1. This is the same rule StackToStack uses.
                        if (amount == 0)
                        {
                            amount = 1;
                        }

                        if (amount <= sourceStack->data.stackable.stackSize)
                        {
                            // The prototype id is read before the source may be deleted at size 0,
                            // because the pointer must not be used after deletion.
                            var sourcePrototypeId = sourceStack->prototypeId;
                            sourceStack->data.stackable.stackSize -= amount;
                            if (sourceStack->data.stackable.stackSize == 0)
                            {
                                PropLogic.deleteProp(world, sourceStack);
                            }

                            var prop = world.get(world.props.allocate(allocatorContext));
                            prop->prototypeId = sourcePrototypeId;
                            prop->position = inputAction.data.propFromStack.position;
                            prop->eulerRotation = inputAction.data.propFromStack.eulerRotation;
                            PropLogic.setupProp(world, prop, allocatorContext);
                            // The new prop's stack size is assigned after setupProp, so it ends
                            // with exactly the amount taken.
                            prop->data.stackable.stackSize = amount;

                            world.data.unpackerDirty = true;
                        }
                    }

                    break;
                }
                case InputActionType.StackToStack:
                {
                    var sourceProp = inputAction.data.stackToStack.sourceStack.tryGet(world);
                    var targetStack = inputAction.data.stackToStack.targetStack.tryGet(world);

                    if (sourceProp != null && targetStack != null)
                    {
                        var amount = inputAction.data.stackToStack.amount;
                        if (amount == 0)
                        {
                            amount = 1;
                        }

                        // Both limits are checked. For example, a source of 3, target of 9, max of
                        // 10 and amount of 2 fails because 9+2 exceeds 10, so nothing moves.
                        if (sourceProp->data.stackable.stackSize >= amount
                            && targetStack->data.stackable.stackSize + amount <=
                            targetStack->data.stackable.maxStackSize)
                        {
                            targetStack->data.stackable.stackSize += amount;
                            sourceProp->data.stackable.stackSize -= amount;
                            if (sourceProp->data.stackable.stackSize == 0)
                            {
                                PropLogic.deleteProp(world, sourceProp);
                            }

                            world.data.unpackerDirty = true;
                        }
                    }

                    break;
                }
                case InputActionType.CollectUnpackerOutlet:
                {
                    var prop = inputAction.data.collectUnpackerOutlet.prop.tryGet(world);
                    if (prop != null)
                    {
                        // Moves everything stored in the outlet into the inventory as Cluster and
                        // empties the outlet.
                        var currentStored = prop->data.unpackerOutlet.currentStored;
                        if (currentStored > 0)
                        {
                            world.data.inventory.adjustCount(InventoryItemPrototypeId.Cluster,
                                currentStored);
                            prop->data.unpackerOutlet.currentStored = 0;
                        }
                    }

                    break;
                }
                case InputActionType.Respawn:
                {
                    // The world's player record is updated only for an index in range, read with
                    // get and written back with set.
                    var playerIndex = allocatorContext.data.playerIndex;
                    if (playerIndex >= 0 && playerIndex < Constants.MAX_PLAYER_COUNT)
                    {
                        var player = world.data.players.get(playerIndex);
                        player.basicData.position = inputAction.data.respawn.respawnPosition;
                        player.basicData.rotation = inputAction.data.respawn.respawnRotation;
                        world.data.players.set(playerIndex, player);
                    }

                    if (isLocal)
                    {
                        // Only the local player's scene object is moved directly to the respawn
                        // pose.
                        PiperMain.p.game.playerObject.setPosition((Vector3)inputAction.data.respawn.respawnPosition,
                            (Vector3)inputAction.data.respawn.respawnRotation);
                    }

                    if (inputAction.data.respawn.wasted)
                    {
                        world.data.humansWasted++;
                    }

                    break;
                }
            }

            // Writes the context, possibly advanced by allocations in this action, back to the
            // network manager so the next local action continues from it.
            if (isLocal)
                PiperMain.p.game.networkManager.allocatorContextData =
                    allocatorContext.data;
        }
    }

    /// <summary>
    /// Rounds the straight-line distance between two pipe endpoints up to a whole unit. It returns
    /// 0 if either existing point no longer resolves.
    /// </summary>
    public static int calculatePipeCost(PipeTargetNetworkIdentifier a, PipeTargetNetworkIdentifier b)
    {
        var world = PiperMain.p.game.world;

        Vec3f va, vb;

        if (a.isExistingPoint)
        {
            var connectionPoint = a.u.connectionPoint.tryGet(world);
            if (connectionPoint == null)
            {
                return 0;
            }

            // An existing point's position is taken from its prop: connection point owner → node,
            // node owner → prop, then that prop's position.
            va = world.get(world.get(connectionPoint->owner)->owner)->position;
        }
        else
        {
            va = a.u.position;
        }

        if (b.isExistingPoint)
        {
            var connectionPoint = b.u.connectionPoint.tryGet(world);
            if (connectionPoint == null)
            {
                return 0;
            }

            vb = world.get(world.get(connectionPoint->owner)->owner)->position;
        }
        else
        {
            vb = b.u.position;
        }

        // For example, endpoints 2 units apart on x and 1 on y are √5 ≈ 2.24 apart, which gives a
        // cost of 3.
        return (int)Math.Ceiling((va - vb).magnitude);
    }
    
    /// <summary>
    /// Frees a platform only when both its next and previous links are empty.
    /// </summary>
    private static void garbageCollectUnusedPlatform(World world, Prop* platform)
    {
        if (world.tryGet(platform->data.platform.next) != null)
        {
            return;
        }

        if (world.tryGet(platform->data.platform.previous) != null)
        {
            return;
        }

        world.free(platform->getHandleToSelf());
    }

    /// <summary>
    /// Actions queued by add in call order, each carrying its sequence number.
    /// </summary>
    public List<BoxStruct<InputAction>> myInputActions = new List<BoxStruct<InputAction>>();

    /// <summary>
    /// The sequence number given to the next queued action. It starts at 1.
    /// </summary>
    int nextSequenceNumber = 1;
}
