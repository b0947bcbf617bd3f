/*
 * Bridges Unity scene content and the slab-based World simulation by turning preplaced
 * PropBehaviour and LineToPipeImporter objects into allocated props, nodes and pipe connections,
 * then destroying those scene objects. convertPreplacedProp is the shared conversion path for the
 * whole-scene import and for both level-chunk reloads. Each reload deletes the matching props
 * inside the chunk, converts props taken from a hidden instantiated copy of the chunk prefab, and
 * finishes with removeDuplicateProps. buildAllocatorContext seeds per-player id counters from what
 * is already allocated, so the reloads can add props to a populated world. sync drives the three
 * syncers and passes a first-run flag only on the first call.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class SystemSync
{
    /// <summary>
    /// Distance thresholds shared as constants; FADEOUT_DISTANCE (100) sits 10 above
    /// FADEIN_DISTANCE (90).
    /// </summary>
    public const float FADEOUT_DISTANCE = 100f;
    public const float FADEIN_DISTANCE = 90f;
    public const float COUNT_AS_NEW_PLACEMENT_DISTANCE = 50f;

    /// <summary>
    /// False until the first sync completes; sync uses it to tell the prop and pipe syncers whether
    /// this is the initial pass.
    /// </summary>
    public bool initialSyncDone;

    public PropSyncer propSyncer;
    public PipeSyncer pipeSyncer;
    public OtherPlayerSyncer otherPlayerSyncer;

    /// <summary>
    /// All three syncers are built against the same World instance, so they read and write one
    /// shared simulation state.
    /// </summary>
    public SystemSync(World world)
    {
        this.propSyncer = new PropSyncer(world);
        this.pipeSyncer = new PipeSyncer(world);
        this.otherPlayerSyncer = new OtherPlayerSyncer(world);
    }

    /// <summary>
    /// Runs the prop, pipe and other-player syncers in that order. The prop and pipe syncers
    /// receive true only on the first call, because initialSyncDone is set after all three have
    /// run; every later call passes false. The other-player syncer takes no flag.
    /// </summary>
    public void sync()
    {
        this.propSyncer.sync(!this.initialSyncDone);
        this.pipeSyncer.sync(!this.initialSyncDone);
        this.otherPlayerSyncer.sync();
        this.initialSyncDone = true;
    }

    /// <summary>
    /// Imports everything preplaced in the loaded scene into the World. Each found PropBehaviour
    /// becomes a prop and duplicates are dropped. Then each LineToPipeImporter's LineRenderer
    /// points become a chain of pipe spheres joined by connections. Props are converted first,
    /// which lets the connection point search below find their free points.
    /// </summary>
    public unsafe void movePropsFromSceneToSystem(World world)
    {
        // A fresh context rather than one from buildAllocatorContext, so its id counters are not
        // seeded from existing slabs; everything allocated during the import is owned by the
        // spectator player index.
        AllocatorContext allocator = new AllocatorContext();
        allocator.data.playerIndex = Constants.SPECTATOR_PLAYER_INDEX;

        world.data.goalData.researchPointsProduced = 1000;

        // This overload of FindObjectsOfType returns only active objects, so disabled preplaced
        // props are not imported.
        var preplacedPropsToConvert = UnityEngine.Object.FindObjectsOfType<PropBehaviour>();
        foreach (var preplacedProp in preplacedPropsToConvert)
        {
            convertPreplacedProp(world, preplacedProp, allocator);
        }

        // Runs once all props exist, so props of the same prototype at the same position collapse
        // to one before the pipe import searches for connection points.
        removeDuplicateProps(world);

        var preplacedPipesToConvert = UnityEngine.Object.FindObjectsOfType<LineToPipeImporter>();
        foreach (var preplacedImporter in preplacedPipesToConvert)
        {
            // The LineRenderer positions are added to the transform position below, so they are
            // treated as offsets from the object's origin with no rotation or scale applied; a
            // transform at (10, 0, 0) and a point (0, 2, 0) give the world point (10, 2, 0).
            LineRenderer lineRenderer = preplacedImporter.GetComponent<LineRenderer>();
            Vector3[] allPositions = new Vector3[lineRenderer.positionCount];
            lineRenderer.GetPositions(allPositions);

            ConnectionPointHandle fromPoint = ConnectionPointHandle.Null;
            ConnectionPointHandle toPoint = ConnectionPointHandle.Null;

            // Looks for an allocated, unconnected connection point within 0.1 units of the line's
            // first point. If several qualify, the one with the highest slab index wins, because
            // each later match overwrites fromPoint.
            for (int i = 0; i < world.connectionPoints.slabs.size; ++i)
            {
                ConnectionPoint* cp = world.connectionPoints.slabs.get(i);
                if (cp->slabHeader.allocated && cp->connectedTo == null)
                {
                    Vec3f pos = (Vec3f)cp->getPosition(world);
                    if (((Vec3f)(lineRenderer.transform.position + allPositions[0]) - pos).magnitude < 0.1f)
                    {
                        fromPoint = cp->getHandleToSelf();
                    }
                }
            }

            // With no free point nearby, the line starts at connection point 0 of a new sphere
            // placed at the first position.
            if (fromPoint == ConnectionPointHandle.Null)
            {
                fromPoint = newSphere(world, (Vec3f)(lineRenderer.transform.position + allPositions[0]), preplacedImporter.pipeType, allocator)->getNode(0).p->getConnectionPoint(0);
            }

            // Each interior point gets its own sphere: the running fromPoint connects into that
            // sphere's point 0, and its point 1 becomes the next fromPoint. Four positions make
            // spheres at positions 1 and 2 plus the end sphere, with three connects: start to 1, 1
            // to 2 and 2 to end. With two positions the loop is skipped and a single connect joins
            // start and end.
            if (lineRenderer.positionCount > 2)
            {
                for (int i = 1; i < lineRenderer.positionCount - 1; ++i)
                {
                    Prop* newProp = newSphere(world, (Vec3f)(lineRenderer.transform.position + allPositions[i]), preplacedImporter.pipeType, allocator);
                    toPoint = newProp->getNode(0).p->getConnectionPoint(0);
                    NodeLogic.connect(world, fromPoint, toPoint);

                    fromPoint = newProp->getNode(0).p->getConnectionPoint(1);
                }
            }

            // The last point always gets a new sphere, and its point 0 takes the final connection;
            // unlike the start, no existing connection point is searched for here.
            toPoint = newSphere(world, (Vec3f)(lineRenderer.transform.position + allPositions[lineRenderer.positionCount - 1]), preplacedImporter.pipeType, allocator)->getNode(0).p->getConnectionPoint(0);
            NodeLogic.connect(world, fromPoint, toPoint);

            // The importer's GameObject is removed once its line has been rebuilt as World props.
            GameObject.Destroy(preplacedImporter.gameObject);
        }
    }

    /// <summary>
    /// Allocates one World prop from a scene PropBehaviour by copying the prototype, position and
    /// Euler rotation and letting PropLogic.setupProp build its default state. It then overwrites
    /// per-prototype data from editor-only fields on a type-specific component of the same
    /// GameObject; prototypes without a case keep the setupProp defaults. The scene object is
    /// always deactivated and destroyed, and the new prop is returned.
    /// </summary>
    public static unsafe Prop* convertPreplacedProp(World world, PropBehaviour preplacedProp, AllocatorContext allocator)
    {
        Prop* newProp = world.get(world.props.allocate(allocator));
        newProp->prototypeId = preplacedProp.PropPrototypeId;
        newProp->position = (Vec3f)preplacedProp.transform.position;
        newProp->eulerRotation = (Vec3f)preplacedProp.transform.eulerAngles;
        // The switch below reads nodes and connection points through newProp, so it must run after
        // setupProp.
        PropLogic.setupProp(world, newProp, allocator);

        // Per-prototype initialisation; prototypes that read the same component share one case
        // body.
        switch (newProp->prototypeId)
        {
            // All three parts of a HabPanel7 start uncollected.
            case PropPrototypeId.HabPanel7:
                newProp->data.multiPart.setCollected(0, false);
                newProp->data.multiPart.setCollected(1, false);
                newProp->data.multiPart.setCollected(2, false);
                // Do not try to give a starting item type. This should be left untouched.
                break;

            case PropPrototypeId.CollectableLocker:
                {
                    StableRandom.GetStableRandom(newProp->position, 4 /* num rolls */, 1u);
                    // The locker's contents depend on its position. Parts 0 and 1 start
                    // uncollected, and of parts 2 to 4 only the one equal to contains stays
                    // uncollected. For contains = 3, parts 2 and 4 are marked collected and part 3
                    // is left; a contains outside 2 to 4 marks all three collected.
                    int contains = StableRandom.GetStableRange(newProp->position, 1 /* min */, 5 /* max */);

                    newProp->data.multiPart.setCollected(0, false);
                    newProp->data.multiPart.setCollected(1, false);
                    for (int i = 2; i < 5; ++i)
                    {
                        bool cont = i == contains;
                        newProp->data.multiPart.setCollected(i, !cont);
                    }
                    // Do not try to give a starting item type. This should be left untouched.
                    break;
                }

            case PropPrototypeId.CollectableCanisterCrate:
                {
                    // Rolls keyed on the crate position decide its parts: part 0 stays
                    // uncollected, and each part i from 1 to 5 is marked collected when roll i-1
                    // is below 50. Rolls 12 and 80 mark part 1 collected and leave part 2
                    // uncollected.
                    var rnd = StableRandom.GetStableRandom(newProp->position, 6);
                    newProp->data.multiPart.setCollected(0, false);
                    for (int i = 1; i < 6; ++i)
                    {
                        newProp->data.multiPart.setCollected(i, rnd[i - 1] < 50);
                    }
                    break;
                }

            case PropPrototypeId.CollectableWorkshopTable:
                {
                    // Part 0 starts uncollected, and of parts 1 to 6 only the one equal to
                    // contains is left uncollected; for contains = 4, only parts 0 and 4 remain
                    // uncollected.
                    var contains = StableRandom.GetStableRange(newProp->position, 1, 6);

                    newProp->data.multiPart.setCollected(0, false);
                    for (int i = 1; i < 7; ++i)
                    {
                        bool cont = i == contains;
                        newProp->data.multiPart.setCollected(i, !cont);
                    }
                    // Do not try to give a starting item type. This should be left untouched.
                    break;
                }

            case PropPrototypeId.PipePassThrough:
                {
                    // Stores the far end's world position and forward vector, read from the end
                    // transform of the pass-through component.
                    PipePassThroughBehaviour pass = preplacedProp.GetComponent<PipePassThroughBehaviour>();
                    newProp->data.passthrough.farPos = (Vec3f)pass.end.transform.position;
                    newProp->data.passthrough.farForward = (Vec3f)pass.end.transform.forward;
                    break;
                }

            case PropPrototypeId.FridgeZone:
                {
                    FridgeZoneBehavior zone = preplacedProp.GetComponent<FridgeZoneBehavior>();
                    // If a separate bounds object is assigned, read bounds from it instead of
                    // this prop's own GameObject.
                    GameObject boundsGo = zone.boundsObject != null ? zone.boundsObject : preplacedProp.gameObject;
                    // ReleaseAssert fails when the chosen bounds object has no BoxCollider, and
                    // its message names the prop position and the object.
                    BoxCollider box = boundsGo.GetComponent<BoxCollider>();
                    SUtil.ReleaseAssert(box != null, $"FridgeZone at {newProp->position} has no BoxCollider on {boundsGo.name}");
                    Transform boundsTx = boundsGo.transform;
                    // The collider's local center is turned into a world point, and the half
                    // extents apply the bounds object's lossy scale: a size of (2, 4, 2) at lossy
                    // scale (1, 0.5, 1) stores (1, 1, 1). Rotation is kept separately as Euler
                    // angles.
                    newProp->data.fridgeZone.worldCenter  = (Vec3f)boundsTx.TransformPoint(box.center);
                    newProp->data.fridgeZone.boxRotation  = (Vec3f)boundsTx.eulerAngles;
                    newProp->data.fridgeZone.halfExtents  = (Vec3f)(Vector3.Scale(box.size, boundsTx.lossyScale) * 0.5f);
                    newProp->data.fridgeZone.capacityBonus = zone.editorOnly_capacityBonus;
                    break;
                }

            case PropPrototypeId.AreaFluidSourceAether:
            case PropPrototypeId.AreaFluidSourceSpark:
            case PropPrototypeId.AreaFluidSourceFixFoamSmall:
                {
                    AreaFluidSourceBehaviour source = preplacedProp.GetComponent<AreaFluidSourceBehaviour>();
                    // The three area fluid source prototypes copy only their base capacity.
                    newProp->data.areaFluidSource.baseCapacity = source.editorOnly_baseCapacity;
                    break;
                }

            case PropPrototypeId.DoorSingleItem:
            case PropPrototypeId.DoorMaint:
            case PropPrototypeId.DoorGarageItem:
            case PropPrototypeId.DoorHatch:
            case PropPrototypeId.DoorSingleGlass:
            case PropPrototypeId.DoorTriplePanel:
            case PropPrototypeId.MaintLock:
                {
                    // Door state comes from the editor fields: sector, access level, required item
                    // and whether it starts open.
                    DoorBehaviour door = preplacedProp.GetComponent<DoorBehaviour>();
                    newProp->data.door.sector = door._editorOnlySector;
                    newProp->data.door.accessLevel = door._editorOnlyAccessLevel;
                    newProp->data.door.requiredItem = door._editorOnlyRequiredItem;
                    newProp->data.door.doorOpen = door._editorOnlyDoorStartsOpen;
                    // A panel is recorded only if its array slot exists, is non-null and is
                    // active, and its pose is stored in local space relative to its parent. A
                    // missing or inactive panel leaves its active flag and pose at the setupProp
                    // defaults.
                    if (door.panelObjects != null)
                    {
                        if (door.panelObjects.Length > 0 && door.panelObjects[0] != null && door.panelObjects[0].activeSelf)
                        {
                            newProp->data.door.panel1Active = true;
                            newProp->data.door.panel1Pos = (Vec3f)door.panelObjects[0].transform.localPosition;
                            newProp->data.door.panel1Rot = (Vec3f)door.panelObjects[0].transform.localEulerAngles;
                        }
                        if (door.panelObjects.Length > 1 && door.panelObjects[1] != null && door.panelObjects[1].activeSelf)
                        {
                            newProp->data.door.panel2Active = true;
                            newProp->data.door.panel2Pos = (Vec3f)door.panelObjects[1].transform.localPosition;
                            newProp->data.door.panel2Rot = (Vec3f)door.panelObjects[1].transform.localEulerAngles;
                        }
                    }
                    break;
                }

            case PropPrototypeId.DataPanel:
                {
                    DataPanelBehaviour panel = preplacedProp.GetComponent<DataPanelBehaviour>();
                    newProp->data.dataPanel.researchId1 = panel._editorOnly_researchId1;
                    newProp->data.dataPanel.researchId2 = panel._editorOnly_researchId2;
                    newProp->data.dataPanel.researchId3 = panel._editorOnly_researchId3;
                    break;
                }

            case PropPrototypeId.Workshop:
                {
                    WorkshopBehaviour workshop = preplacedProp.GetComponent<WorkshopBehaviour>();
                    // A Workshop must name what it builds: a zero builtHere trips the
                    // ReleaseAssert. The double variant below checks both of its values the same
                    // way.
                    SUtil.ReleaseAssert(workshop._editorOnly_builtHere != 0, $"Workshop at {newProp->position} has no _editorOnly_builtHere set");
                    newProp->data.workshop.builtHere1 = workshop._editorOnly_builtHere;
                    break;
                }

            case PropPrototypeId.WorkshopDouble:
                {
                    WorkshopDoubleBehaviour workshop = preplacedProp.GetComponent<WorkshopDoubleBehaviour>();
                    SUtil.ReleaseAssert(workshop._editorOnly_builtHere1 != 0, $"WorkshopDouble at {newProp->position} has no _editorOnly_builtHere1 set");
                    SUtil.ReleaseAssert(workshop._editorOnly_builtHere2 != 0, $"WorkshopDouble at {newProp->position} has no _editorOnly_builtHere2 set");
                    newProp->data.workshop.builtHere1 = workshop._editorOnly_builtHere1;
                    newProp->data.workshop.builtHere2 = workshop._editorOnly_builtHere2;
                    break;
                }

            case PropPrototypeId.StackableCrate:
                {
                    StackableCrateBehaviour preplacedStackable = preplacedProp.GetComponent<StackableCrateBehaviour>();
                    // The editor stack size is cast to byte, so it must lie in 0 to 255 to be
                    // stored as given.
                    newProp->data.stackable.stackSize = (byte)preplacedStackable._editorOnlyStartingStackSize;
                    break;
                }

            case PropPrototypeId.BrokenPipe:
                {
                    BrokenPipeBehaviour brokenPipe = preplacedProp.GetComponent<BrokenPipeBehaviour>();
                    newProp->data.junk.meshIndex = brokenPipe.meshIndex;
                    break;
                }

            case PropPrototypeId.TeleportPad:
                {
                    TeleportPadBehavior teleport = preplacedProp.GetComponent<TeleportPadBehavior>();
                    // Every connection point on every node of the pad gets the pad's required
                    // fluid as its static item type, and the pad's group is copied.
                    for (int i = 0; i < newProp->nodeCount; ++i)
                    {
                        Node* node = world.get(newProp->getNode(i));
                        for (int j = 0; j < node->connectionPointCount; ++j)
                        {
                            world.get(node->getConnectionPoint(j))->setStaticItemType(world, teleport.editorOnly_fluidRequired);
                        }
                    }
                    newProp->data.telepad.group = teleport.editorOnly_group;
                    break;
                }

            case PropPrototypeId.SourceMulti:
                {
                    SourceMultiBehaviour preplacedSource = preplacedProp.GetComponent<SourceMultiBehaviour>();
                    // SourceMulti sets the fluid type on all connection points of node 0, whereas
                    // SourceSmall and SourceSingle below set it only on connection point 0.
                    Node* node = world.get(newProp->getNode(0));
                    for (int j = 0; j < node->connectionPointCount; ++j)
                    {
                        world.get(node->getConnectionPoint(j))->setStaticItemType(world, preplacedSource.editorOnly_fluidType);
                    }
                    break;
                }

            case PropPrototypeId.SourceSpark:
            case PropPrototypeId.SourceMultiOperations:
                {
                    MultiSourceBehaviour preplacedSource = preplacedProp.GetComponent<MultiSourceBehaviour>();
                    // Each active editor flag both marks its part collected and sets the matching
                    // upgrade index; indices 0 and 1 are handled independently.
                    if (preplacedSource.editorOnly_firstSourceActive)
                    {
                        newProp->data.multiPart.setCollected(0, true);
                        newProp->setUpgraded(0, true);
                    }
                    if (preplacedSource.editorOnly_secondSourceActive)
                    {
                        newProp->data.multiPart.setCollected(1, true);
                        newProp->setUpgraded(1, true);
                    }
                    break;
                }

            case PropPrototypeId.SourceSmall:
                {
                    SourceSmallBehaviour preplacedSource = preplacedProp.GetComponent<SourceSmallBehaviour>();
                    Node* node = world.get(newProp->getNode(0));
                    world.get(node->getConnectionPoint(0))->setStaticItemType(world, preplacedSource.editorOnly_fluidType);
                    break;
                }

            case PropPrototypeId.SourceSingle:
                {
                    SourceSingleBehaviour preplacedSource = preplacedProp.GetComponent<SourceSingleBehaviour>();
                    Node* node = world.get(newProp->getNode(0));
                    world.get(node->getConnectionPoint(0))->setStaticItemType(world, preplacedSource.editorOnly_fluidType);
                    break;
                }

            case PropPrototypeId.ToolRack:
            case PropPrototypeId.OverheadLocker:
            case PropPrototypeId.OxyRack:
            case PropPrototypeId.LootablePanel:
            case PropPrototypeId.CanisterRack:
                {
                    RefreshableLootBehavior preplacedRefreshable = preplacedProp.GetComponent<RefreshableLootBehavior>();
                    newProp->data.refreshable.maxAmount = preplacedRefreshable.editorOnly_maxAmount;
                    newProp->data.refreshable.givenItem = preplacedRefreshable.editorOnly_itemGiven;
                    newProp->data.refreshable.amountPerPull = preplacedRefreshable.editorOnly_amountPerPull;
                    newProp->data.refreshable.requiredId = preplacedRefreshable.editorOnly_requiredId;
                    // Indices 0 to maxAmount-1 are marked collected, so maxAmount 3 sets entries
                    // 0, 1 and 2 and maxAmount 0 sets none. RefreshableBox and RefreshableTank
                    // below copy the same fields but leave the collected flags untouched.
                    for (int i = 0; i < newProp->data.refreshable.maxAmount; ++i)
                    {
                        newProp->data.refreshable.setCollected(i, true);
                    }
                    break;
                }

            case PropPrototypeId.RefreshableBox:
            case PropPrototypeId.RefreshableTank:
                {
                    RefreshableLootBehavior preplacedRefreshable = preplacedProp.GetComponent<RefreshableLootBehavior>();
                    newProp->data.refreshable.maxAmount = preplacedRefreshable.editorOnly_maxAmount;
                    newProp->data.refreshable.givenItem = preplacedRefreshable.editorOnly_itemGiven;
                    newProp->data.refreshable.amountPerPull = preplacedRefreshable.editorOnly_amountPerPull;
                    newProp->data.refreshable.requiredId = preplacedRefreshable.editorOnly_requiredId;
                    break;
                }

            case PropPrototypeId.CollectableGreenSlate:
            case PropPrototypeId.CollectableHackSpike:
            case PropPrototypeId.CollectableOverrideModule:
            case PropPrototypeId.CollectablePowerCell:
            case PropPrototypeId.CollectableStruct:
            case PropPrototypeId.CollectablePlasmaCell:
            case PropPrototypeId.CollectableComponent:
            case PropPrototypeId.CollectableGeneric:
            case PropPrototypeId.SecretCompartment:
            case PropPrototypeId.CollectableCart:
            case PropPrototypeId.CollectableChairBacked:
            case PropPrototypeId.CollectableChairControl:
            case PropPrototypeId.CollectableStool:
            case PropPrototypeId.CollectableScreen:
            case PropPrototypeId.CollectableKeyboard:
            case PropPrototypeId.CollectableCanisterLong:
            case PropPrototypeId.CollectableCanisterShort:
            case PropPrototypeId.PumpCapBox:
            case PropPrototypeId.RemovableVentGrill:
                {
                    CollectableItemBehavior preplacedCollectable = preplacedProp.GetComponent<CollectableItemBehavior>();
                    // All these prototypes share the collectable data block: the given item, its
                    // amount and the required research id.
                    newProp->data.collectable.givenItem = preplacedCollectable.editorOnly_givenItem;
                    newProp->data.collectable.amount = preplacedCollectable.editorOnly_amount;
                    newProp->data.collectable.requiredId = preplacedCollectable.editorOnly_requiredResearch;
                    break;
                }

            case PropPrototypeId.PanelCover2x1:
            case PropPrototypeId.PanelCover2x2:
            case PropPrototypeId.PanelCover2x3:
                {
                    SectorPanel preplacedPanel = preplacedProp.GetComponent<SectorPanel>();
                    // Panel covers reuse the collectable block and also store a sector id read
                    // from the SectorPanel component.
                    newProp->data.collectable.givenItem = preplacedPanel.editorOnly_givenItem;
                    newProp->data.collectable.amount = preplacedPanel.editorOnly_amount;
                    newProp->data.collectable.requiredId = preplacedPanel.editorOnly_requiredResearch;
                    newProp->data.collectable.sector = preplacedPanel._editorOnly_sectorId;
                    break;
                }

            case PropPrototypeId.JunkObject:
                {
                    JunkObjectBehavior preplacedJunk = preplacedProp.GetComponent<JunkObjectBehavior>();
                    newProp->data.junk.givenItem = preplacedJunk.editorOnly_givenItem;
                    newProp->data.junk.neededItem = preplacedJunk.editorOnly_neededItem;
                    newProp->data.junk.meshIndex = preplacedJunk.editorOnly_meshIndex;
                    break;
                }

            case PropPrototypeId.EndGoalSink:
                {
                    EndGoalSinkBehaviour preplacedSink = preplacedProp.GetComponent<EndGoalSinkBehaviour>();
                    Node* node = world.get(newProp->getNode(0));
                    // The sink's connection point 0 on node 0 takes the starting input as its
                    // static item type.
                    world.get(node->getConnectionPoint(0))->setStaticItemType(world, preplacedSink.editorOnly_startingInput);
                    break;
                }

            case PropPrototypeId.AccessServer:
                {
                    AccessServerBehavior preplacedServer = preplacedProp.GetComponent<AccessServerBehavior>();
                    newProp->data.accessServer.sector = preplacedServer._editorOnlySector;
                    // The first level-up is scheduled 2 × TICKS_PER_SECOND ticks after
                    // currentTick, and the cycle length and effort counters start at zero.
                    newProp->data.accessServer.nextLevelUpTick = world.data.currentTick + 2 * Constants.TICKS_PER_SECOND;
                    newProp->data.accessServer.lastCycleLength = 0;
                    newProp->data.accessServer.lastEffort = 0;
                    break;
                }
        }

        // Unity's Destroy takes effect later in the frame, so the object is deactivated first to
        // stop its components and rendering right away.
        preplacedProp.gameObject.SetActive(false);
        GameObject.Destroy(preplacedProp.gameObject);

        return newProp;
    }

    /// <summary>
    /// Builds an allocator for one player whose next prop, node and connection point ids continue
    /// past that player's highest perPlayerGeneration in each pool. If the player's props have
    /// generations 3, 7 and 5, nextPropId becomes 8. A player with no allocated entries in a pool
    /// starts that counter at 1. The three scans are independent, so each counter follows only its
    /// own pool.
    /// </summary>
    public static unsafe AllocatorContext buildAllocatorContext(World world, int playerIndex)
    {
        var allocator = new AllocatorContext();
        allocator.data.playerIndex = playerIndex;

        var maxPropGen = 0u;
        for (int i = 0; i < world.props.slabs.size; ++i)
        {
            Prop* prop = world.props.slabs.get(i);
            if (prop->slabHeader.allocated && prop->slabHeader.playerIndex == playerIndex)
            {
                maxPropGen = Math.Max(maxPropGen, prop->slabHeader.perPlayerGeneration);
            }
        }
        allocator.data.nextPropId = maxPropGen + 1;

        var maxNodeGen = 0u;
        for (int i = 0; i < world.nodes.slabs.size; ++i)
        {
            Node* node = world.nodes.slabs.get(i);
            if (node->slabHeader.allocated && node->slabHeader.playerIndex == playerIndex)
            {
                maxNodeGen = Math.Max(maxNodeGen, node->slabHeader.perPlayerGeneration);
            }
        }
        allocator.data.nextNodeId = maxNodeGen + 1;

        var maxCPGen = 0u;
        for (int i = 0; i < world.connectionPoints.slabs.size; ++i)
        {
            ConnectionPoint* cp = world.connectionPoints.slabs.get(i);
            if (cp->slabHeader.allocated && cp->slabHeader.playerIndex == playerIndex)
            {
                maxCPGen = Math.Max(maxCPGen, cp->slabHeader.perPlayerGeneration);
            }
        }
        allocator.data.nextConnectionPointId = maxCPGen + 1;

        return allocator;
    }

    /// <summary>
    /// Despawns the props currently inside the given LevelChunk's bounds (only spectator-owned
    /// ones when spectatorOwnedOnly is set), refunding the craft cost of refundable prototypes,
    /// then instantiates a fresh copy of the chunk's source prefab and converts those of its
    /// props whose world position falls inside the chunk's bounds via convertPreplacedProp.
    /// Logs the removed/added counts on completion.
    /// </summary>
    public unsafe void reloadLevelChunkProps(World world, LevelChunk chunk, bool spectatorOwnedOnly, out int removedCount, out int addedCount)
    {
        // Outputs are zeroed first, so every early return reports nothing removed or added.
        removedCount = 0;
        addedCount = 0;

        // The bounds and prefab path are checked before anything is deleted, so a misconfigured
        // chunk leaves the world unchanged.
        if (chunk.chunkBounds == null)
        {
            Debug.LogError($"SystemSync.reloadLevelChunkProps: LevelChunk '{chunk.gameObject.name}' has no chunkBounds set.");
            return;
        }
        if (string.IsNullOrEmpty(chunk.sourcePrefabPath))
        {
            Debug.LogError($"SystemSync.reloadLevelChunkProps: LevelChunk '{chunk.gameObject.name}' has no sourcePrefabPath set.");
            return;
        }

        var chunkPrefab = Resources.Load<GameObject>(chunk.sourcePrefabPath);
        if (chunkPrefab == null)
        {
            Debug.LogError($"SystemSync.reloadLevelChunkProps: LevelChunk '{chunk.gameObject.name}' - no prefab found at Resources path '{chunk.sourcePrefabPath}'.");
            return;
        }

        // Reloaded props are spectator-owned, with ids seeded past the existing spectator
        // generations.
        var allocator = buildAllocatorContext(world, Constants.SPECTATOR_PLAYER_INDEX);

        // Cache refundability per prototype to avoid resolving the prefab on every removal.
        var refundableCache = new Dictionary<PropPrototypeId, bool>();
        // A missing prefab, or one without a PropBehaviour, counts as not refundable. Both results
        // are cached, so each prototype's prefab is loaded at most once per call.
        bool isPrototypeRefundable(PropPrototypeId id)
        {
            if (!refundableCache.TryGetValue(id, out var cached))
            {
                var prefab = Resources.Load<GameObject>("PropPrefabs/" + id.ToString());
                cached = prefab != null && prefab.TryGetComponent<PropBehaviour>(out var behaviour) && behaviour.IsRefundable;
                refundableCache[id] = cached;
            }
            return cached;
        }

        // A prop is removed only when it is allocated and positioned inside the chunk, and, when
        // spectatorOwnedOnly is set, also owned by the spectator index.
        for (int i = 0; i < world.props.slabs.size; ++i)
        {
            Prop* prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated)
                continue;
            if (!chunk.ContainsPoint((Vector3)prop->position))
                continue;
            if (spectatorOwnedOnly && prop->slabHeader.playerIndex != Constants.SPECTATOR_PLAYER_INDEX)
                continue;

            var protoId = prop->prototypeId;

            // Removing an access server or decrypter marks the decrypter state dirty.
            if (protoId == PropPrototypeId.AccessServer || protoId == PropPrototypeId.Decrypter)
                world.data.decrypterDirty = true;

            // Before the refund, upgrade slots are cleared through PropLogic. For slot-crafter
            // prototypes, each slot's output is then collected and its input unset. Finally the
            // prototype's craft cost is added to the inventory: a prototype costing 5 of its craft
            // item raises that item's count by 5.
            if (isPrototypeRefundable(protoId))
            {
                var prototype = PropPrototypes.instance[protoId];

                for (int slotIndex = 0; slotIndex < prototype.upgradeSlots.Count; slotIndex++)
                    PropLogic.trySetUpgradeSlot(world, prop, slotIndex, false);

                if (Constants.slotCrafterRecipes.ContainsKey(protoId))
                {
                    for (int slotIndex = 0; slotIndex < prop->data.slotCrafter.slotCount; slotIndex++)
                    {
                        PropLogic.tryCollectSlotCrafterOutput(world, prop, slotIndex);
                        PropLogic.trySetSlotCrafterInput(world, prop, slotIndex, false);
                    }
                }

                world.data.inventory.adjustCount(prototype.craftCostItemId, prototype.craftCost);
            }

            // Every prop that passed the filters is deleted, whether or not it was refundable.
            PropLogic.deleteProp(world, prop);
            removedCount++;
        }

        // Instantiate a throwaway copy of the chunk prefab under an inactive parent, so the
        // copy's PropBehaviours can be enumerated with GetComponentsInChildren. Props of the
        // copy outside chunk.ContainsPoint are skipped.
        var instanceRoot = new GameObject();
        instanceRoot.SetActive(false);
        var instance = GameObject.Instantiate(chunkPrefab, instanceRoot.transform);
        // Passing true includes inactive objects, which here is the whole copy because its root is
        // inactive.
        var preplacedProps = instance.GetComponentsInChildren<PropBehaviour>(true);

        int skippedOutside = 0;
        // An empty prefab still completes after the warning and adds nothing.
        if (preplacedProps.Length == 0)
        {
            Debug.LogWarning($"SystemSync.reloadLevelChunkProps: prefab at '{chunk.sourcePrefabPath}' has no PropBehaviour content - check sourcePrefabPath is pointing at the right asset.");
        }
        foreach (var preplacedProp in preplacedProps)
        {
            // The new root sits at the origin, so the copy's world positions match the prefab's
            // own layout when tested against the chunk.
            if (!chunk.ContainsPoint(preplacedProp.transform.position))
            {
                skippedOutside++;
                continue;
            }
            convertPreplacedProp(world, preplacedProp, allocator);
            addedCount++;
        }
        if (skippedOutside > 0)
        {
            Debug.Log($"SystemSync.reloadLevelChunkProps: {skippedOutside} PropBehaviour(s) from the instantiated copy fell outside chunk.ContainsPoint and were skipped.");
        }

        // convertPreplacedProp already destroys each converted PropBehaviour's GameObject;
        // destroying the throwaway root removes the rest of the copy.
        GameObject.Destroy(instanceRoot);

        // A converted prop can land exactly where an unremoved prop of the same prototype sits,
        // for example a player-owned one when spectatorOwnedOnly is set; this pass keeps whichever
        // has the lower slab index.
        removeDuplicateProps(world);
        // Marks the world changed after both the deletions and the additions.
        world.data.dirty = true;

        Debug.Log($"SystemSync.reloadLevelChunkProps: reloaded '{chunk.gameObject.name}' - removed {removedCount} props, added {addedCount} props.");
    }

    /// <summary>
    /// Despawns all props of the given types whose world position falls inside the chunk's
    /// bounds, then re-instantiates those same types from the chunk's source prefab.
    /// </summary>
    public unsafe void reloadLevelChunkPropsOfType(World world, LevelChunk chunk, out int removedCount, out int addedCount, params PropPrototypeId[] prototypeIds)
    {
        // Unlike reloadLevelChunkProps, removal here filters only by prototype and position: it
        // ignores ownership, refunds nothing and does not set decrypterDirty.
        removedCount = 0;
        addedCount = 0;

        if (chunk.chunkBounds == null)
        {
            Debug.LogError($"SystemSync.reloadLevelChunkPropsOfType: LevelChunk '{chunk.gameObject.name}' has no chunkBounds set.");
            return;
        }
        if (string.IsNullOrEmpty(chunk.sourcePrefabPath))
        {
            Debug.LogError($"SystemSync.reloadLevelChunkPropsOfType: LevelChunk '{chunk.gameObject.name}' has no sourcePrefabPath set.");
            return;
        }

        var chunkPrefab = Resources.Load<GameObject>(chunk.sourcePrefabPath);
        if (chunkPrefab == null)
        {
            Debug.LogError($"SystemSync.reloadLevelChunkPropsOfType: LevelChunk '{chunk.gameObject.name}' - no prefab found at Resources path '{chunk.sourcePrefabPath}'.");
            return;
        }

        // The HashSet drops repeated ids from the params array. With no ids, nothing is removed or
        // added, though the prefab copy is still instantiated and destroyed.
        var typeSet = new HashSet<PropPrototypeId>(prototypeIds);

        var allocator = buildAllocatorContext(world, Constants.SPECTATOR_PLAYER_INDEX);

        for (int i = 0; i < world.props.slabs.size; ++i)
        {
            Prop* prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated)
                continue;
            if (!typeSet.Contains(prop->prototypeId))
                continue;
            if (!chunk.ContainsPoint((Vector3)prop->position))
                continue;

            PropLogic.deleteProp(world, prop);
            removedCount++;
        }

        var instanceRoot = new GameObject();
        instanceRoot.SetActive(false);
        var instance = GameObject.Instantiate(chunkPrefab, instanceRoot.transform);
        // Only props of the requested types inside the chunk are converted; the rest of the copy
        // goes away with instanceRoot.
        foreach (var preplacedProp in instance.GetComponentsInChildren<PropBehaviour>(true))
        {
            if (!typeSet.Contains(preplacedProp.PropPrototypeId))
                continue;
            if (!chunk.ContainsPoint(preplacedProp.transform.position))
                continue;
            convertPreplacedProp(world, preplacedProp, allocator);
            addedCount++;
        }
        GameObject.Destroy(instanceRoot);

        removeDuplicateProps(world);
        world.data.dirty = true;

        Debug.Log($"SystemSync.reloadLevelChunkPropsOfType: reloaded [{string.Join(", ", typeSet)}] in '{chunk.gameObject.name}' - removed {removedCount}, added {addedCount}.");
    }

    /// <summary>
    /// Keeps the first allocated prop in slab order for each prototype and position pair and
    /// deletes the rest, matching keys by the value tuple's equality. Three HabPanel7 props at one
    /// point in slabs 2, 5 and 9 leave only the one in slab 2.
    /// </summary>
    public static unsafe void removeDuplicateProps(World world)
    {
        var existing = new Dictionary<(PropPrototypeId, Vec3f), bool>();
        for (int i = 0; i < world.props.slabs.size; ++i)
        {
            Prop* prop = world.props.slabs.get(i);
            if (prop->slabHeader.allocated)
            {
                var key = (prop->prototypeId, prop->position);
                if (existing.ContainsKey(key))
                {
                    Debug.Log($"SystemSync: removing duplicate prop {prop->prototypeId} at {prop->position} - another {prop->prototypeId} already exists at this position");
                    PropLogic.deleteProp(world, prop);
                }
                else
                {
                    existing[key] = true;
                }
            }
        }
    }

    /// <summary>
    /// Allocates an IntermediatePipeSphere at the position and gives both connection points of its
    /// first node the pipe type; callers connect into point 0 and out of point 1.
    /// </summary>
    private unsafe static Prop* newSphere(World world, Vec3f position, PipeType pipeType, AllocatorContext allocator)
    {
        Prop* newProp = world.get(world.props.allocate(allocator));
        newProp->prototypeId = PropPrototypeId.IntermediatePipeSphere;
        newProp->position = position;
        PropLogic.setupProp(world, newProp, allocator);
        Node* node = world.get(newProp->getNode(0));
        ConnectionPoint* cp1 = world.get(node->getConnectionPoint(0));
        ConnectionPoint* cp2 = world.get(node->getConnectionPoint(1));
        cp1->pipeType = pipeType;
        cp2->pipeType = pipeType;

        return newProp;
    }
}
