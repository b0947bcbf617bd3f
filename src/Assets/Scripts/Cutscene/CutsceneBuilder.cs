/*
 * Replays the construction of a world as a cutscene. On the first update it records every
 * allocated prop, its connection points and the pipe links between them. In that same update it
 * queues a disconnect for each link touching a prop that will be removed, then a delete for each
 * of those props. Kept props are spectator-owned ones, platforms and sources. Each later step
 * walks breadth-first outward from the kept props' inputs and outputs and queues one placement or
 * one pipe. A prop placed in one step gets its upgrades and data back at the start of the next
 * update, before the step that pipes into it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Takes a snapshot of the world, tears down the player's structures and rebuilds them step by step along their connections.
/// </summary>
public class CutsceneBuilder {

    /// <summary>Amount of every item granted, so rebuilding never runs out of materials.</summary>
    private const int ITEM_GRANT = 9999;

    /// <summary>
    /// Snapshot is the enum's default value, so a new builder snapshots on its first update; Done
    /// is final.
    /// </summary>
    private enum Phase { Snapshot, Build, Done }

    /// <summary>
    /// Recorded state of one prop; the input actions name a prop by prototype id and position, so
    /// these two fields also find the live prop after it is rebuilt.
    /// </summary>
    private struct PropRecord {
        public PropPrototypeId prototypeId;
        public Vec3f position;
        public Vec3f eulerRotation;
        public PropExtraData data;
        /// <summary>
        /// One flag per upgrade slot of the prototype, or null when the prototype has no upgrade
        /// slots.
        /// </summary>
        public bool[] upgraded;
        /// <summary>
        /// True for every prop that is not spectator-owned, a platform or a source.
        /// </summary>
        public bool willDelete;
        /// <summary>
        /// Whether the prop exists now: it starts as the inverse of willDelete and is set when a
        /// step places the prop or a pipe creates it.
        /// </summary>
        public bool placed;

        /// <summary>
        /// Set only for an intermediate pipe sphere created by a pipe; liveConnectionIndex then
        /// gives its entry point index 0 and any other point index 1.
        /// </summary>
        public bool remapConnectionIndices;
        public int entryConnectionIndex;
    }

    /// <summary>
    /// A recorded connection point; its position in connectionPoints is the id used by segments,
    /// queue and propConnectionPoints.
    /// </summary>
    private struct ConnectionPointRecord {
        public int propIndex;
        public int nodeIndex;
        public int connectionIndex;
        public ConnectionPointType connectionType;
        /// <summary>
        /// Index into segments, or -1 when the point had no live partner at snapshot time.
        /// </summary>
        public int segmentIndex;
    }

    /// <summary>
    /// One recorded link, stored once per connected pair of points.
    /// </summary>
    private struct Segment {
        /// <summary>The endpoint with the lower connection point index.</summary>
        public int connectionPointA;
        /// <summary>The endpoint with the higher connection point index.</summary>
        public int connectionPointB;
        /// <summary>
        /// True when both end props were kept, or once a build step has piped the link.
        /// </summary>
        public bool built;
        /// <summary>
        /// Set once the walk has crossed this link, so a link reached from both ends is handled
        /// only once.
        /// </summary>
        public bool traversed;
    }



    private Phase phase;
    private readonly int stepIntervalTicks;
    private int ticksUntilNextStep;

    /// <summary>
    /// Filled by takeSnapshot and null before it; propConnectionPoints[i] lists the point indices
    /// of props[i] in node order, then connection order.
    /// </summary>
    private PropRecord[]            props;
    private ConnectionPointRecord[] connectionPoints;
    private Segment[]               segments;
    private List<int>[]             propConnectionPoints;
    /// <summary>
    /// Point indices to leave from, taken first-in first-out, so the rebuild spreads breadth-first
    /// from the kept props.
    /// </summary>
    private readonly List<int>      queue = new List<int>();

    /// <summary>Props placed during a build step whose upgrades and data are restored on the next update.</summary>
    private readonly List<int> pendingRestore = new List<int>();

    public CutsceneBuilder(float stepSeconds) {
        // stepSeconds is turned into whole ticks and clamped to at least 1, so a zero or negative
        // value makes every update a step.
        this.stepIntervalTicks = Mathf.Max(1, Mathf.RoundToInt(stepSeconds * Constants.TICKS_PER_SECOND));
    }
        
    public bool isRunning => phase != Phase.Done;

    public void doUpdate(World world, InputActionManager inputActionManager) {
        // Runs at the start of every update, ahead of any build step, so a prop placed by the
        // previous step is restored before the step that pipes into it.
        applyPendingRestores(world);

        if (phase == Phase.Done) return;

        // Refilled on every running update, so placements never run short of items.
        grantItems(world);

        // Snapshot and teardown share a single update, and the first build step waits a full
        // interval after it.
        if (phase == Phase.Snapshot) {
            takeSnapshot(world);
            tearDown(inputActionManager);
            phase = Phase.Build;
            ticksUntilNextStep = stepIntervalTicks;
            return;
        }

        // With an interval of 3, the counter goes from 3 to 2 to 1 to 0 over three updates, and
        // the step runs on the third.
        if (--ticksUntilNextStep > 0) return;
        ticksUntilNextStep = stepIntervalTicks;
        
        // False means the queue has run dry.
        if (!buildOneStep(inputActionManager)) {
            phase = Phase.Done;
            Debug.Log("CutsceneBuilder: rebuild finished");
        }
    }

    /// <summary>
    /// Props of these seven source prototypes are kept rather than deleted.
    /// </summary>
    private static bool isSource(PropPrototypeId id) {
        return id == PropPrototypeId.SourceSpark
            || id == PropPrototypeId.SourceFlux
            || id == PropPrototypeId.SourceMatter
            || id == PropPrototypeId.SourceMulti
            || id == PropPrototypeId.SourceSmall
            || id == PropPrototypeId.SourceSingle
            || id == PropPrototypeId.SourceMultiOperations;
    }

    /// <summary>A prop's own points (not the pass-through points of pipe spheres).</summary>
    private static bool isOwnPoint(ConnectionPointType type) {
        return type == ConnectionPointType.Input || type == ConnectionPointType.Output;
    }

    private static void grantItems(World world) {
        // Every enum member except the None and MAX_VALUE entries is set to ITEM_GRANT.
        foreach (InventoryItemPrototypeId id in Enum.GetValues(typeof(InventoryItemPrototypeId))) {
            switch (id) {
                case InventoryItemPrototypeId.None:
                case InventoryItemPrototypeId.MAX_VALUE: break;
                default: world.data.inventory.setCount(id, ITEM_GRANT); break;
            }
        }
    }

    //======== Snapshot ========

    private unsafe void takeSnapshot(World world) {
        // The first pass records each allocated prop and gives each of its connection points a
        // record index, in slab order, then node order, then connection order.
        var propList = new List<PropRecord>();
        var pointList = new List<ConnectionPointRecord>();
        var pointsPerProp = new List<List<int>>();

        //Maps each connection point handle to its record index.
        var pointIndexOf = new Dictionary<ConnectionPointHandle, int>();

        for (int i = 0; i < world.props.slabs.size; i++) {
            Prop* prop = world.props.slabs.get(i);
            if (!(*prop).slabHeader.allocated) continue;

            // A prop stays if it is spectator-owned, a platform or a source; every other prop is
            // deleted and rebuilt.
            bool deleted = !((*prop).getHandleToSelf().real.playerIndex == Constants.SPECTATOR_PLAYER_INDEX
                             || (*prop).prototypeId == PropPrototypeId.Platform
                             || isSource((*prop).prototypeId));

            PropPrototype prototype = PropPrototypes.instance[(*prop).prototypeId];
            bool[] upgraded = null;
            if (prototype.upgradeSlots.Count > 0) {
                upgraded = new bool[prototype.upgradeSlots.Count];
                for (int s = 0; s < upgraded.Length; s++) {
                    upgraded[s] = (*prop).getUpgraded(s);
                }
            }

            int propIndex = propList.Count;
            propList.Add(new PropRecord {
                prototypeId = (*prop).prototypeId,
                position = (*prop).position,
                eulerRotation = (*prop).eulerRotation,
                data = (*prop).data,
                upgraded = upgraded,
                willDelete = deleted,
                placed = !deleted
            });

            var pointIndices = new List<int>();
            pointsPerProp.Add(pointIndices);

            for (int n = 0; n < (*prop).nodeCount; n++) {
                Node* node = world.get((*prop).getNode(n));
                for (int c = 0; c < (*node).connectionPointCount; c++) {
                    ConnectionPointHandle handle = (*node).getConnectionPoint(c);
                    ConnectionPoint* cp = world.get(handle);

                    pointIndexOf[handle] = pointList.Count;
                    pointIndices.Add(pointList.Count);
                    pointList.Add(new ConnectionPointRecord {
                        propIndex = propIndex,
                        nodeIndex = n,
                        connectionIndex = c,
                        connectionType = (*cp).connectionType,
                        segmentIndex = -1
                    });
                }
            }
        }

        props = propList.ToArray();
        connectionPoints = pointList.ToArray();
        propConnectionPoints = pointsPerProp.ToArray();

        var segmentList = new List<Segment>();
        // The second pass runs only after all records exist, because a link needs the record index
        // of its far end, which may belong to a later prop.
        for (int i = 0; i < world.props.slabs.size; i++) {
            Prop* prop = world.props.slabs.get(i);
            if (!(*prop).slabHeader.allocated) continue;

            for (int n = 0; n < (*prop).nodeCount; n++) {
                Node* node = world.get((*prop).getNode(n));
                for (int c = 0; c < (*node).connectionPointCount; c++) {
                    ConnectionPointHandle handle = (*node).getConnectionPoint(c);
                    ConnectionPoint* cp = world.get(handle);
                    // Points with no live partner get no segment and keep segmentIndex -1.
                    if (world.tryGet((*cp).connectedTo) == null) continue;

                    int a = pointIndexOf[handle];
                    int b = pointIndexOf[(*cp).connectedTo];
                    // Example: linked points 4 and 9 are seen as 4→9 and as 9→4, and only 4→9
                    // makes a segment, so connectionPointA is the lower index.
                    if (a > b) continue; //Handle the connection only once.

                    // A link counts as built only if neither end will be deleted; all other links
                    // are torn down and rebuilt.
                    bool built = !props[connectionPoints[a].propIndex].willDelete
                                 && !props[connectionPoints[b].propIndex].willDelete;
                    connectionPoints[a].segmentIndex = segmentList.Count;
                    connectionPoints[b].segmentIndex = segmentList.Count;
                    segmentList.Add(new Segment { connectionPointA = a, connectionPointB = b, built = built });
                }
            }
        }
        segments = segmentList.ToArray();

        //Seed the build from the props that stay.
        for (int i = 0; i < props.Length; i++) {
            if (props[i].willDelete) continue;
            foreach (int c in propConnectionPoints[i]) {
                // Only input and output points that have a link are queued; pass-through points
                // are reached by the walk.
                if (isOwnPoint(connectionPoints[c].connectionType)
                    && connectionPoints[c].segmentIndex >= 0) {
                    queue.Add(c);
                }
            }
        }
    }

    private void tearDown(InputActionManager inputActionManager) {
        //Disconnect first, then delete the props.
        for (int i = 0; i < segments.Length; i++) {
            // Kept links are left alone; each other link is disconnected once, at its lower-index
            // end.
            if (segments[i].built) continue;
            
            // No prop has been remapped yet, so liveConnectionIndex returns the recorded index
            // here.
            inputActionManager.add(new DisconnectPipeData {
                point = new ConnectionPointNetworkIdentifier {
                    nodeNetworkIdentifier = new NodeNetworkIdentifier {
                        propNetworkIdentifier = new PropNetworkIdentifier {
                            propPrototypeId = props[connectionPoints[segments[i].connectionPointA].propIndex].prototypeId,
                            position = props[connectionPoints[segments[i].connectionPointA].propIndex].position
                        },
                        nodeIndex = connectionPoints[segments[i].connectionPointA].nodeIndex
                    },
                    connectionIndex = liveConnectionIndex(segments[i].connectionPointA)
                }
            });
        }
        for (int i = 0; i < props.Length; i++) {
            // Intermediate pipe spheres get no delete action, and the rebuild recreates them by
            // piping into them rather than by placing them.
            if (!props[i].willDelete || props[i].prototypeId == PropPrototypeId.IntermediatePipeSphere) continue;
            inputActionManager.add(new DeletePropData {
                prop = new PropNetworkIdentifier {
                    propPrototypeId = props[i].prototypeId,
                    position = props[i].position
                }
            });
        }
    }

    /// <summary>Applies one build step. Returns false once there is nothing left to build.</summary>
    private bool buildOneStep(InputActionManager inputActionManager) {
        // Links that already exist are crossed without returning, so one call keeps walking until
        // it queues exactly one action or empties the queue.
        while (queue.Count > 0) {
            int from = queue[0];
            queue.RemoveAt(0);
            
            int segmentIndex = connectionPoints[from].segmentIndex;
            // Points without a link, and links already crossed from the other end, are dropped.
            if (segmentIndex < 0 || segments[segmentIndex].traversed) continue;
            int to = segments[segmentIndex].connectionPointA == from ? segments[segmentIndex].connectionPointB
                                                                     : segments[segmentIndex].connectionPointA;

            if (segments[segmentIndex].built) { //Already present, so only traverse it.
                segments[segmentIndex].traversed = true;
                enqueueOnward(to);
                continue;
            }

            //Place a missing destination prop before piping into it.
            int destinationIndex = connectionPoints[to].propIndex;
            // A missing ordinary prop takes a whole step: only its placement is queued, and the
            // link is retried on the next step, after applyPendingRestores has run.
            if (!props[destinationIndex].placed && props[destinationIndex].prototypeId != PropPrototypeId.IntermediatePipeSphere) {
                inputActionManager.add(new PlacePropData {
                    propPrototypeId = props[destinationIndex].prototypeId,
                    position = props[destinationIndex].position,
                    eulerRotation = props[destinationIndex].eulerRotation
                });
                props[destinationIndex].placed = true;
                pendingRestore.Add(destinationIndex);
                // Putting the point back at the front makes the retry the next thing popped.
                queue.Insert(0, from); //Retry once the destination has been restored.
                return true;
            }

            if (!props[destinationIndex].placed) { //Intermediate pipe spheres are created by the pipe itself.
                inputActionManager.add(new PlacePipeData {
                    from = existingPointIdentifier(from),
                    to = (PipeTargetNetworkIdentifier)props[destinationIndex].position
                });
                props[destinationIndex].placed = true;
                props[destinationIndex].remapConnectionIndices = true; //The entry point gets index 0.
                // Example: a sphere entered through recorded index 1 maps point 1 to 0 and any
                // other point to 1.
                props[destinationIndex].entryConnectionIndex = connectionPoints[to].connectionIndex;
            } else {
                // Both ends exist, so the pipe joins two existing points, using remapped indices
                // for rebuilt spheres.
                inputActionManager.add(new PlacePipeData {
                    from = existingPointIdentifier(from),
                    to = existingPointIdentifier(to)
                });
            }

            segments[segmentIndex].built = true;
            segments[segmentIndex].traversed = true;
            enqueueOnward(to);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Names a point by its prop's prototype id and position, its node index and its live
    /// connection index.
    /// </summary>
    private PipeTargetNetworkIdentifier existingPointIdentifier(int connectionPointIndex) {
        return new PipeTargetNetworkIdentifier {
            isExistingPoint = true,
            u = new PipeTargetNetworkIdentifierUnion {
                connectionPoint = new ConnectionPointNetworkIdentifier {
                    nodeNetworkIdentifier = new NodeNetworkIdentifier {
                        propNetworkIdentifier = new PropNetworkIdentifier {
                            propPrototypeId = props[connectionPoints[connectionPointIndex].propIndex].prototypeId,
                            position = props[connectionPoints[connectionPointIndex].propIndex].position
                        },
                        nodeIndex = connectionPoints[connectionPointIndex].nodeIndex
                    },
                    connectionIndex = liveConnectionIndex(connectionPointIndex)
                }
            }
        };
    }

    /// <summary>
    /// Queues the next points to leave from after the walk crosses into arrivedAtConnectionPoint.
    /// </summary>
    private void enqueueOnward(int arrivedAtConnectionPoint) {
        int propIndex = connectionPoints[arrivedAtConnectionPoint].propIndex;
        
        //Intermediate points only pass on to the other points of their own node.
        if (connectionPoints[arrivedAtConnectionPoint].connectionType == ConnectionPointType.IntermediateConnection) {
            // Points of the same node are queued whatever their type; those without a link are
            // dropped when popped.
            foreach (int c in propConnectionPoints[propIndex]) {
                if (c != arrivedAtConnectionPoint
                    && connectionPoints[c].nodeIndex == connectionPoints[arrivedAtConnectionPoint].nodeIndex) {
                    queue.Add(c);
                }
            }
            return;
        }

        // Every own point of the prop is queued, including the arrival point, which is then
        // dropped because its link is already traversed.
        foreach (int c in propConnectionPoints[propIndex]) {
            if (isOwnPoint(connectionPoints[c].connectionType)) {
                queue.Add(c);
            }
        }
    }
    
    /// <summary>Restores the upgrades and data of recreated props. Must run before any build step connects into them.</summary>
    private unsafe void applyPendingRestores(World world) {
        foreach (int propIndex in pendingRestore) {
            PropNetworkIdentifier id = new PropNetworkIdentifier {
                propPrototypeId = props[propIndex].prototypeId,
                position = props[propIndex].position
            };
            // The prop is found again by prototype id and position; the release assert requires
            // that the placement queued in an earlier update has happened.
            Prop* prop = id.tryGet(world);
            SUtil.ReleaseAssert(prop != null, "");

            if (props[propIndex].upgraded != null) {
                for (int s = 0; s < props[propIndex].upgraded.Length; s++) {
                    PropLogic.trySetUpgradeSlot(world, prop, s, props[propIndex].upgraded[s]);
                }
            }
            (*prop).data = props[propIndex].data;
            world.data.dirty = true;
        }
        // Cleared so that each placed prop is restored only once.
        pendingRestore.Clear();
    }

    /// <summary>The connection index a point has on its prop after the prop was rebuilt.</summary>
    private int liveConnectionIndex(int connectionPointIndex) {
        PropRecord rebuilt = props[connectionPoints[connectionPointIndex].propIndex];
        // A prop that has not been remapped, including during tearDown, keeps its recorded index.
        if (!rebuilt.remapConnectionIndices) return connectionPoints[connectionPointIndex].connectionIndex;
        return connectionPoints[connectionPointIndex].connectionIndex == rebuilt.entryConnectionIndex ? 0 : 1;
    }
}
