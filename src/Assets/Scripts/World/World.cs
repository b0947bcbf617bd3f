using System;
using System.Collections.Generic;

/// <summary>
/// The whole simulated game: the allocators holding every prop, node and connection point, the world data, and the
/// collections derived from them (rebuilt when the node graph changes). Handles resolve through the global
/// <c>PiperMain.p.game.world</c>.
/// </summary>
public unsafe class World
{
    public WorldData data;

    public PropAllocator props = new PropAllocator();
    public NodeAllocator nodes = new NodeAllocator();
    public ConnectionPointAllocator connectionPoints = new ConnectionPointAllocator();

    // Derived from the node graph by NodeLogic.updateIfNeeded.
    public HashSet<ConnectionPair> directedConnections = new HashSet<ConnectionPair>();
    public List<PipeLine> pipeLines = new List<PipeLine>();
    public HashSet<int> scratchIntSet1 = new HashSet<int>();
    public HashSet<int> scratchIntSet2 = new HashSet<int>();
    public List<int> scratchIntList = new List<int>();

    // Derived from the props by the PropLogic recalculate* functions.
    public List<PropHandle> goals = new List<PropHandle>();
    public Dictionary<PropHandle, PropHandle> goalSinkToGoalMap = new Dictionary<PropHandle, PropHandle>();
    public Dictionary<PropHandle, PropHandle> decrypterToServerMap = new Dictionary<PropHandle, PropHandle>();
    public Dictionary<PropHandle, PropHandle> coldNeederToZoneMap = new Dictionary<PropHandle, PropHandle>();
    public Dictionary<PropHandle, PropHandle> areaFluidSourceOccupants = new Dictionary<PropHandle, PropHandle>();
    public List<PropHandle> fridgeZones = new List<PropHandle>();
    public List<PropHandle> areaFluidSources = new List<PropHandle>();
    public int[] maxDoorAccessLevelPerSector = new int[WorldData.SECTOR_COUNT];

    public bool resetSyncerOnNextLoad;

    /// <summary>
    /// A new world starts with every dirty flag set, so the first update builds all derived state.
    /// </summary>
    public World()
    {
        data.goalData.lifeSupportPointsRemaining = Constants.lifeSupportInitialTimeRemaining;
        data.dirty = true;
        data.unpackerDirty = true;
        data.decrypterDirty = true;
    }

    // ─── Access ───────────────────────────────────────────────────────────────

    public Prop* get(PropHandle handle) => props.get(handle);
    public Node* get(NodeHandle handle) => nodes.get(handle);
    public ConnectionPoint* get(ConnectionPointHandle handle) => connectionPoints.get(handle);

    public Prop* tryGet(PropHandle handle) => props.tryGet(handle);
    public Node* tryGet(NodeHandle handle) => nodes.tryGet(handle);
    public ConnectionPoint* tryGet(ConnectionPointHandle handle) => connectionPoints.tryGet(handle);

    /// <summary> The prop, or null when the handle is invalid or the prop is of another kind. </summary>
    public Prop* tryGet(PropHandle handle, PropPrototypeId expected)
    {
        Prop* prop = props.tryGet(handle);
        return prop != null && prop->prototypeId == expected ? prop : null;
    }

    /// <summary> Frees the prop and any nodes (with their connection points) it still has. </summary>
    public void free(PropHandle handle)
    {
        Prop* prop = props.get(handle);
        for (int i = 0; i < prop->nodeCount; i++)
        {
            NodeHandle node = prop->getNode(i);
            // A node may already be gone, so only live ones go through NodeLogic.removeNode.
            if (nodes.tryGet(node) != null)
                NodeLogic.removeNode(this, node);
        }
        props.free(handle);
        // The node graph changed, so derived state is rebuilt on the next update.
        data.dirty = true;
    }

    public void free(NodeHandle handle) => nodes.free(handle);
    public void free(ConnectionPointHandle handle) => connectionPoints.free(handle);

    // ─── Sectors ──────────────────────────────────────────────────────────────

    /// <summary> 0..7: how far the sector's access server has been decrypted (7 with the access cheat). </summary>
    public int getSectorAccessLevel(SectorId sector)
    {
        if (data.goalData.debugAccessCheat) return 7;
        return data.getSectorAccessLevel(sector);
    }

    public int getHighestOpenedDoorAccessLevel(SectorId sector) => data.getHighestOpenedDoorAccessLevel(sector);

    public void setHighestOpenedDoorAccessLevel(SectorId sector, int level) => data.setHighestOpenedDoorAccessLevel(sector, level);

    /// <summary> True when the sector's Access Server has its firewall cracked (upgrade slot 0). </summary>
    public bool IsAccessServerCracked(SectorId sector)
    {
        for (int i = 0; i < props.slabs.size; i++)
        {
            Prop* prop = props.slabs.get(i);
            if (prop->slabHeader.allocated && prop->prototypeId == PropPrototypeId.AccessServer
                && prop->data.accessServer.sector == sector && prop->getUpgraded(0))
                return true;
        }
        return false;
    }

    // ─── Simulation ───────────────────────────────────────────────────────────

    /// <summary>
    /// One tick (1/60 s) of the simulation. Run identically by the server and every client.
    /// </summary>
    public void update()
    {
        data.currentTick++;
        // Reapplied from GoalData every tick, so the cheat follows the flag within one tick.
        data.researchData.setAllUnlockedCheat(data.goalData.debugTechCheat);
        // Taken before the recalculation so updateAccessServers still learns the decrypters
        // changed. The flag is cleared only afterwards, since recalculateDerivedIfNeeded leaves it
        // set.
        bool decrypterWasDirty = data.decrypterDirty;
        recalculateDerivedIfNeeded();
        data.decrypterDirty = false;

        updateResearch();
        // An unlock in updateResearch sets dirty, so the graph is rebuilt in the same tick, before
        // production reads node states.
        if (data.dirty)
            recalculateDerivedIfNeeded();

        // The per-tick gain is the per-second rate over 60, capped at 1000, where a substrate can
        // be claimed.
        data.goalData.researchPointsProduced = Math.Min(1000f,
            data.goalData.researchPointsProduced + PropLogic.calculateResearchPointsProducedPerSecond(this) / TICKS_PER_SECOND);
        // Life support only drains while a LifeSupport prop is among the goals, and never below 0.
        if (hasLifeSupport())
            data.goalData.lifeSupportPointsRemaining = Math.Max(0.0,
                data.goalData.lifeSupportPointsRemaining - PropLogic.calculateLifeSupportDecayPerSecond(this) / TICKS_PER_SECOND);

        updateAccessServers(decrypterWasDirty);
        updateProduction();
        // Cleared only after production, so it stays set through this tick's
        // updateUnpackerPlatform calls.
        data.unpackerDirty = false;
    }

    /// <summary>
    /// The timed production of props: item makers, slot crafters, refreshable loot (and its auto-close) and unpacker
    /// platforms.
    /// </summary>
    private void updateProduction()
    {
        for (int i = 0; i < props.slabs.size; i++)
        {
            Prop* prop = props.slabs.get(i);
            if (!prop->slabHeader.allocated)
                continue;
            switch (prop->prototypeId)
            {
                case PropPrototypeId.Consolidator:
                {
                    // One Obtainium every 1800 / connections * 0.8 ticks, x0.8 with the upgrade (its tooltip's rule).
                    ref ItemMakerExtraData maker = ref prop->data.itemMaker;
                    maker.connectionCount = 0;
                    for (int n = 0; n < prop->nodeCount; n++)
                        if (get(prop->getNode(n))->satisfied)
                            maker.connectionCount++;
                    // 1800 / count is integer division before the 0.8. 3 satisfied nodes give 600
                    // * 0.8 = 480 ticks (384 upgraded); 7 give 257 * 0.8 = 205. No satisfied node
                    // gives 0, which stops the timer.
                    int period = maker.connectionCount == 0 ? 0 : (int)(1800 / maker.connectionCount * 0.8f);
                    if (prop->getUpgraded(0))
                        period = (int)(period * 0.8f);
                    // period > 0 is part of running because a zero period would fire on every
                    // tick. The timer also idles while storage is full.
                    if (timerFires(ref maker.nextMakeTick, period > 0 && maker.storedCount < maker.maxStored, period))
                        maker.storedCount++;
                    break;
                }
                case PropPrototypeId.Sublimator:
                {
                    ref ItemMakerExtraData maker = ref prop->data.itemMaker;
                    bool running = get(prop->getNode(0))->satisfied && maker.storedCount < maker.maxStored;
                    if (timerFires(ref maker.nextMakeTick, running, Constants.sublimatorTicksPerSlate))
                        maker.storedCount++;
                    break;
                }
                case PropPrototypeId.Fabricator:
                case PropPrototypeId.Keysmith:
                case PropPrototypeId.SocketStation:
                case PropPrototypeId.Recycler:
                case PropPrototypeId.TankDrainer:
                case PropPrototypeId.Compressor:
                case PropPrototypeId.Splicer:
                case PropPrototypeId.Crimper:
                {
                    // Crafts the filled input slots one after the other while the machine's node is satisfied.
                    ref SlotCrafterExtraData crafter = ref prop->data.slotCrafter;
                    bool pending = false;
                    for (int s = 0; s < crafter.slotCount; s++)
                        pending |= crafter.getInput(s) && !crafter.getOutput(s);
                    Constants.slotCrafterRecipes.TryGetValue(prop->prototypeId, out var recipes);
                    bool running = pending && crafter.recipe >= 0 && PropLogic.slotCrafterNodesSatisfied(this, prop);
                    // The period is only computed while running; timerFires ignores it otherwise.
                    int period = running ? PropLogic.getSlotCrafterCraftTime(this, prop, recipes[crafter.recipe]) : 0;
                    if (timerFires(ref crafter.nextMakeTick, running, period))
                        crafter.setOutput(PropLogic.getActiveSlotCrafterSlot(prop), true);
                    break;
                }
                case PropPrototypeId.ToolRack:
                case PropPrototypeId.OverheadLocker:
                case PropPrototypeId.OxyRack:
                case PropPrototypeId.LootablePanel:
                case PropPrototypeId.CanisterRack:
                case PropPrototypeId.RefreshableBox:
                case PropPrototypeId.RefreshableTank:
                {
                    // A taken item grows back after 1800 ticks per item it gives (its tooltip's rule), one at a time.
                    ref RefreshableItemExtraData loot = ref prop->data.refreshable;
                    int missing = -1;
                    // The downward scan leaves missing at the lowest slot whose collected flag is
                    // clear, or at -1 when all are set.
                    for (int s = loot.maxAmount - 1; s >= 0; s--)
                        if (!loot.getCollected(s))
                            missing = s;
                    // For example, amountPerPull 2 gives 3600 ticks (60 s) per slot.
                    if (timerFires(ref loot.nextRefreshTick, missing >= 0, 1800 * loot.amountPerPull))
                        loot.setCollected(missing, true);
                    // An opened locker or panel closes by itself (lastOpened holds when).
                    if (prop->getUpgraded(0) && data.currentTick >= loot.lastOpened)
                        PropLogic.trySetUpgradeSlot(this, prop, 0, false);
                    break;
                }
                case PropPrototypeId.UnpackerPlatform:
                    PropLogic.updateUnpackerPlatform(this, prop);
                    break;
            }
        }
    }

    /// <summary>
    /// A production timer: idle (MaxValue) while not running, otherwise due every period ticks. True on the tick it is
    /// due, when the next one is scheduled.
    /// </summary>
    private bool timerFires(ref ulong nextTick, bool running, int period)
    {
        // Stopping discards progress: a timer that starts again waits a full period before its
        // first firing.
        if (!running)
        {
            nextTick = ulong.MaxValue;
            return false;
        }
        if (nextTick == ulong.MaxValue)
            nextTick = data.currentTick + (ulong)period;
        if (data.currentTick < nextTick)
            return false;
        // Rescheduled from the current tick, so there is at most one firing per tick. A zero
        // period fires on every running tick.
        nextTick = data.currentTick + (ulong)period;
        return true;
    }

    private const float TICKS_PER_SECOND = Constants.TICKS_PER_SECOND;

    /// <summary>
    /// A Research Node unlocks its research (for good) once it holds a Substrate, the research it requires is
    /// unlocked and every fluid input of its node is satisfied.
    /// </summary>
    private void updateResearch()
    {
        for (int i = 0; i < props.slabs.size; i++)
        {
            Prop* prop = props.slabs.get(i);
            // getNode(0) below needs at least one node.
            if (!prop->slabHeader.allocated || prop->prototypeId != PropPrototypeId.ResearchNode || prop->nodeCount == 0)
                continue;
            ResearchId research = prop->data.researchNode.researchId;
            // Out-of-range ids are skipped because setUnlocked asserts on them; already unlocked
            // ones need no work.
            if (research == ResearchId.None || research >= ResearchId.MAX_VALUE || data.researchData.getUnlocked(research))
                continue;
            if (!prop->getUpgraded(0))
                continue;
            // Without a description entry there is no prerequisite to check.
            Constants.researchDescriptions.TryGetValue(research, out ResearchInfo info);
            if (info != null && !data.researchData.getUnlocked(info.requiredResearch))
                continue;

            Node* node = get(prop->getNode(0));
            bool fed = true;
            // Inputs with no static item type don't count, and the scan stops at the first
            // unsatisfied one.
            for (int c = 0; c < node->connectionPointCount && fed; c++)
            {
                ConnectionPoint* point = get(node->getConnectionPoint(c));
                if (point->connectionType == ConnectionPointType.Input && point->staticItemType != FluidPrototypeId.None && !point->satisfied)
                    fed = false;
            }
            if (!fed)
                continue;

            data.researchData.setUnlocked(research, true);
            data.dirty = true; // research node outputs follow the unlocked state
        }
    }

    private bool hasLifeSupport()
    {
        foreach (PropHandle goal in goals)
        {
            Prop* prop = tryGet(goal);
            if (prop != null && prop->prototypeId == PropPrototypeId.LifeSupport)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Cracked Access Servers decrypt their sector one level (up to 7) per cycle. The cycle length follows the
    /// effort of their Decrypters, rechecked every ACCESS_SERVER_RECHECK_TICKS and when the decrypters changed;
    /// a change of pace keeps the progress made so far. Too little effort halts the server.
    /// </summary>
    private void updateAccessServers(bool recheckAll)
    {
        // Counted from tick 0, so all servers recheck on the same ticks.
        bool recheckTick = data.currentTick % Constants.ACCESS_SERVER_RECHECK_TICKS == 0;
        for (int i = 0; i < props.slabs.size; i++)
        {
            Prop* prop = props.slabs.get(i);
            if (!prop->slabHeader.allocated || prop->prototypeId != PropPrototypeId.AccessServer)
                continue;
            ref AccessServerExtraData server = ref prop->data.accessServer;
            // Uses the raw level rather than World.getSectorAccessLevel, so the access cheat
            // doesn't halt decryption. It is 0 for an out-of-range sector, which is checked next.
            int level = data.getSectorAccessLevel(server.sector);
            // Not decryptable: the timer is cleared, so a later crack starts a fresh cycle.
            if (server.sector < 0 || (int)server.sector >= WorldData.SECTOR_COUNT || !prop->getUpgraded(0) || level >= 7)
            {
                server.nextLevelUpTick = ulong.MaxValue;
                continue;
            }

            if (server.nextLevelUpTick != ulong.MaxValue && data.currentTick >= server.nextLevelUpTick)
            {
                data.setSectorAccessLevel(server.sector, level + 1);
                server.nextLevelUpTick = ulong.MaxValue;
                // Below 7 it goes on with the new level, and the cleared timer makes the recheck
                // below start the next level's cycle at once.
                if (level + 1 >= 7)
                    continue;
                level++;
            }

            // A running cycle is only recomputed on recheck ticks or after the decrypters changed.
            if (!recheckAll && !recheckTick && server.nextLevelUpTick != ulong.MaxValue)
                continue;

            int effort = PropLogic.calculateDecrypterEffort(this, prop);
            int cycle = PropLogic.calculateAccessServerCycleLength(Constants.accessServerLevelConfigs[(int)server.sector][level], effort);
            server.lastEffort = effort;
            // A negative cycle length means too little effort. The server halts and loses its
            // progress.
            if (cycle < 0)
            {
                server.nextLevelUpTick = ulong.MaxValue;
                server.lastCycleLength = 0;
                continue;
            }

            if (server.nextLevelUpTick == ulong.MaxValue || server.lastCycleLength <= 0)
            {
                server.nextLevelUpTick = data.currentTick + (ulong)cycle;
            }
            else if (cycle != server.lastCycleLength)
            {
                // Scales what is left to the new pace: with 400 of a 1000-tick cycle left and a
                // new cycle of 2000, this gives 0.4 * 2000 = 800 ticks. An overdue timer counts as
                // 0 left.
                double remaining = server.nextLevelUpTick > data.currentTick ? server.nextLevelUpTick - data.currentTick : 0;
                double fractionLeft = Math.Min(1.0, remaining / server.lastCycleLength);
                server.nextLevelUpTick = data.currentTick + (ulong)Math.Ceiling(fractionLeft * cycle);
            }
            server.lastCycleLength = cycle;
        }
    }

    /// <summary> Rebuilds the node graph's state and the derived maps when the graph or the decrypters changed. </summary>
    private void recalculateDerivedIfNeeded()
    {
        if (data.dirty)
        {
            NodeLogic.updateIfNeeded(this);
            PropLogic.recalculateGoalAssignments(this);
            PropLogic.recalculateFridgeZoneAssignments(this);
            PropLogic.recalculateAreaFluidSourceAssignments(this);
            PropLogic.recalculateMaxDoorAccessLevels(this);
        }

        // Left set here. After a load the flag survives until the first update, which then
        // rechecks every Access Server.
        if (data.decrypterDirty)
        {
            PropLogic.recalculateDecrypterAssignments(this);
        }
    }

    // ─── Save / load ──────────────────────────────────────────────────────────
    // Layout: [int version][int sizeof(WorldData)][WorldData]
    //         [int n][n bytes of prop slabs][int n][node slabs][int n][connection point slabs]
    // The slabs are raw struct images, so any layout change of Prop, Node, ConnectionPoint or PropExtraData is a
    // save version bump.

    private const int HEADER_SIZE = 8;

    public byte[] save()
    {
        int size = HEADER_SIZE + sizeof(WorldData)
                   + 4 + props.sizeInBytes + 4 + nodes.sizeInBytes + 4 + connectionPoints.sizeInBytes;
        byte[] bytes = new byte[size];
        int offset = 0;
        writeInt(bytes, ref offset, Constants.saveVersion);
        writeInt(bytes, ref offset, sizeof(WorldData));
        fixed (byte* p = bytes)
            *(WorldData*)(p + offset) = data;
        offset += sizeof(WorldData);

        writeInt(bytes, ref offset, props.sizeInBytes);
        props.writeToBytes(bytes, offset);
        offset += props.sizeInBytes;
        writeInt(bytes, ref offset, nodes.sizeInBytes);
        nodes.writeToBytes(bytes, offset);
        offset += nodes.sizeInBytes;
        writeInt(bytes, ref offset, connectionPoints.sizeInBytes);
        connectionPoints.writeToBytes(bytes, offset);
        offset += connectionPoints.sizeInBytes;

        SUtil.ReleaseAssert(offset == size, "save size mismatch");
        return bytes;
    }

    /// <summary>
    /// Replaces the whole state with a save (or a server snapshot). With allowMigration, a save of the previous
    /// version gets its nodes and connections rebuilt from the current prototypes, and a current one gets the
    /// props whose prototype has changed shape rebuilt.
    /// </summary>
    public void load(byte[] bytes, bool allowMigration = false)
    {
        SUtil.ReleaseAssert(TryReadSaveVersion(bytes, out int version, out int dataOffset), "not a save file");
        // Only an allowMigration load accepts the migratable version; otherwise only the current
        // version loads.
        bool rebuildAll = allowMigration && version == Constants.migratableSaveVersion;
        SUtil.ReleaseAssert(version == Constants.saveVersion || rebuildAll, $"can't load a save of version {version}");

        // Offset 4 is inside the 8 bytes TryReadSaveVersion checked.
        int dataSize = BitConverter.ToInt32(bytes, 4);
        // A migrated save's WorldData may differ in size. The copy takes the shorter length,
        // leaving new trailing fields zero or dropping extra ones.
        SUtil.ReleaseAssert(dataSize == sizeof(WorldData) || rebuildAll, "world data size mismatch");
        SUtil.ReleaseAssert(dataSize >= 0 && bytes.Length >= dataOffset + dataSize, "truncated save");
        WorldData loaded = default;
        fixed (byte* p = bytes)
            Buffer.MemoryCopy(p + dataOffset, &loaded, sizeof(WorldData), Math.Min(dataSize, sizeof(WorldData)));
        data = loaded;

        // The file's data size, not sizeof(WorldData), locates the slabs, so the slabs of a
        // migrated save are still found.
        int offset = dataOffset + dataSize;
        loadSlabs(props, bytes, ref offset);
        loadSlabs(nodes, bytes, ref offset);
        loadSlabs(connectionPoints, bytes, ref offset);

        // The derived collections hold handles into the replaced state, so they are emptied before
        // the rebuild.
        directedConnections.Clear();
        pipeLines.Clear();
        goals.Clear();
        goalSinkToGoalMap.Clear();
        decrypterToServerMap.Clear();
        coldNeederToZoneMap.Clear();
        areaFluidSourceOccupants.Clear();
        fridgeZones.Clear();
        areaFluidSources.Clear();
        Array.Clear(maxDoorAccessLevelPerSector);

        // The saved flag values are overridden so everything derived is rebuilt for the loaded
        // state.
        data.dirty = true;
        data.unpackerDirty = true;
        data.decrypterDirty = true;

        if (rebuildAll)
            SaveMigration.RebuildAllNodesAndConnections(this);
        else if (allowMigration)
            SaveMigration.MigrateDriftedProps(this);

        // Reapplied before the recalculation, so it sees the loaded cheat state.
        data.researchData.setAllUnlockedCheat(data.goalData.debugTechCheat);
        recalculateDerivedIfNeeded();
    }

    /// <summary> Reads a save's version and where its WorldData starts; false if the bytes are too short to be a save. </summary>
    public static bool TryReadSaveVersion(byte[] bytes, out int version, out int dataOffset)
    {
        version = 0;
        dataOffset = HEADER_SIZE;
        if (bytes == null || bytes.Length < HEADER_SIZE) return false;
        version = BitConverter.ToInt32(bytes, 0);
        return true;
    }

    private static void writeInt(byte[] bytes, ref int offset, int value)
    {
        BitConverter.TryWriteBytes(new Span<byte>(bytes, offset, 4), value);
        offset += 4;
    }

    private static void loadSlabs<T>(SlabAllocator<T> allocator, byte[] bytes, ref int offset) where T : unmanaged
    {
        SUtil.ReleaseAssert(bytes.Length >= offset + 4, "truncated save");
        int size = BitConverter.ToInt32(bytes, offset);
        offset += 4;
        // The size must be a whole number of T slabs.
        SUtil.ReleaseAssert(size >= 0 && size % sizeof(T) == 0 && bytes.Length >= offset + size, "bad slab section in save");
        allocator.loadFromBytes(bytes, offset, size);
        offset += size;
    }
}
