using System.Collections.Generic;
using System;
using System.Security.Cryptography;
using Steamworks;
using UnityEngine;

public partial class Server : NetworkManager
{
    // Lane 0: unreliable, lane 1: reliable.
    private const int UNRELIABLE_LANE = 0;
    private const int RELIABLE_LANE = 1;

    // dump is supposed to be a consistent snapshot of the world
    bool newDumpRequested = false;

    byte[] lastDump; // only written when server is locked
    PlayerDataList lastPlayerDataList; // only written when server is locked

    byte[] worldData;
    List<PacketChunk> worldPackets;
    uint packetIndex = 0;
    long lastSendStartTimeMs = 0;
    const long updateIntervalMs = 32;

    ulong lastKnownServerTick;
    long lastDumpTimeMs = -10000;
    object mutex = new object();   // must lock before read/write of lastDump, lastPlayerDataList

    readonly List<PendingConnection> pendingConnections = new List<PendingConnection>();
    readonly List<ClientData> clients = new List<ClientData>();
    readonly List<BoxStruct<InputAction>> mergedInputActions = new List<BoxStruct<InputAction>>();

    ListenSocket steamListenSocket = ListenSocket.Invalid;
    PollGroup steamPollGroup = PollGroup.Invalid;

    ListenSocket gnsListenSocket = ListenSocket.Invalid;
    PollGroup gnsPollGroup = PollGroup.Invalid;

    nint[] messagePtrs = new nint[265];
    /// <summary>
    /// Index 0 holds the GNS poll group and index 1 the Steam one (set in loopStart). The Steam
    /// entry stays Invalid when Steam is not initialized.
    /// </summary>
    PollGroup[] pollGroups = new PollGroup[2];

    ulong serverToClientPacketIndex = 1;

    /// <summary>
    /// Filled with fresh random bytes in loopStart, only when Steam listening starts.
    /// </summary>
    byte[] authSecret = new byte[Constants.MULTIPLAYER_AUTH_KEY_LENGTH];

    /// <summary>
    /// Listening starts in the constructor, so connection callbacks can arrive as soon as it
    /// returns.
    /// </summary>
    public Server()
    {
        Debug.Log("Server is running...");
        loopStart();
    }

    /// <summary>
    /// Linear search that returns null when no client matches. Callers hold the lock on clients.
    /// </summary>
    ClientData getClientByConnectionId(ConnectionId connectionId)
    {
        foreach (ClientData client in clients)
        {
            if (client.connectionId == connectionId)
            {
                return client;
            }
        }
        return null;
    }

    // Number of clients currently connected, also holding the lock while reading the count.
    public int connectedClientCount {
        get {
            lock (clients) return clients.Count;
        }
    }

    // Per-client lag info for UI. Snapshot taken under the lock.
    public struct ClientLagInfo
    {
        public string name;
        public ulong ticksBehind; // clamped at 0
    }

    public List<ClientLagInfo> getClientLagSnapshot(ulong serverTick)
    {
        List<ClientLagInfo> result = new List<ClientLagInfo>();
        lock (clients)
        {
            foreach (var c in clients)
            {
                ulong clientTick = c.lastReceivedPacket.clientCurrentTick;
                // The counters are unsigned, so a client tick ahead of the server would wrap
                // around. For example, server 100 and client 105 gives 0, not a huge value.
                ulong behind = serverTick > clientTick ? serverTick - clientTick : 0UL;
                result.Add(new ClientLagInfo { name = c.lastReceivedPacket.playerData.getName(), ticksBehind = behind });
            }
        }
        return result;
    }


    /// <summary>
    /// Order per tick: publish the player list, merge local then client actions, apply them, record
    /// the replay, advance the world, then maybe dump and send. The dump must follow world.update
    /// so it reflects the actions just applied.
    /// </summary>
    public override void update(World world, InputActionManager inputActionManager)
    {
        lock (mutex)
        {
            lastPlayerDataList = world.data.players;
        }
        {
            PlayerData ourPlayerData = new PlayerData(PiperMain.p.game.playerId, PiperMain.p.game.playerName, PiperMain.p.game.playerObject);
            updatePlayerData(world, ourPlayerData);
        }
        loadAllocatorStateIfNeeded(world);
        foreach (BoxStruct<InputAction> a in inputActionManager.myInputActions)
        {
            mergedInputActions.Add(a);
        }
        inputActionManager.myInputActions.Clear();
        lock (clients)
        {
            foreach (ClientData client in clients)
            {
                // Skips clients that have not yet sent any player data.
                if (client.lastReceivedPacket.playerData.id == NetUid.Empty)
                {
                    continue;
                }
                updatePlayerData(world, client.lastReceivedPacket.playerData);
                for (int i = 0; i < ClientToServerPacket.MAX_ACTIONS; i++)
                {
                    // could be empty at the end if there were fewer actions than the buffer size
                    var action = client.lastReceivedPacket[i];
                    if (action.type == InputActionType.Nil)
                    {
                        // break at the first empty entry we find
                        break;
                    }
                    // The same last packet is re-read every tick until a newer one arrives, so
                    // only sequence numbers above the high-water mark are merged. For example,
                    // with a mark of 7 and a packet holding 5..9, only 8 and 9 are added. An entry
                    // lower than an earlier one in the same packet is also dropped.
                    if (action.sequenceNumber > client.lastActionReceivedByServerIndex)
                    {
                        client.lastActionReceivedByServerIndex = action.sequenceNumber;
                        mergedInputActions.Add(new BoxStruct<InputAction>(action));
                    }
                }
            }
        }
        // The replay recorder must see the same list that was applied, before it is cleared for
        // the next tick.
        InputActionManager.apply(world, mergedInputActions);
        if (PiperMain.p.game.replayRecorder != null)
        {
            PiperMain.p.game.replayRecorder.update(world, mergedInputActions);
        }
        mergedInputActions.Clear();
        world.update();
        lastKnownServerTick = world.data.currentTick;

        long now = getTimeMs();
        long timeSinceLastDump = now - lastDumpTimeMs;

        // create a new dump if one was requested,
        // or if no client is connected and it's been more than 2 seconds
        if (newDumpRequested || (clients.Count == 0 && timeSinceLastDump > 2 * 1000))
        {
            lastDumpTimeMs = now;
            // The world is saved outside the locks, so the locks are held only for the swap.
            var newDump = world.save();

            // Lock order is mutex, then clients. Any code taking both must use the same order to
            // avoid deadlock.
            lock (mutex)
            {
                lock (clients)
                {
                    foreach (var client in clients)
                    {
                        // Every action received so far was applied before world.save, so the new
                        // dump already contains their effects.
                        client.lastActionProcessedByServerIndex = client.lastActionReceivedByServerIndex;
                    }
                    lastDump = newDump;
                }
            }
            newDumpRequested = false;
        }
        updateLoopBody();
    }

    void loopStart()
    {
        // Always listen on plain GNS (UDP).
        gnsListenSocket = NetworkingBackend.gns.createListenSocketIP(1337);
        gnsPollGroup = NetworkingBackend.gns.createPollGroup();
        Debug.Log($"GNS listening on port 1337");

        // If Steam is initialized, also listen via Steam. Both listen sockets feed the
        // same connectionStatusChangedCallback, which dispatches by bOnSteam.
        if (SteamManagerStatic.initialized)
        {
            steamListenSocket = NetworkingBackend.steam.createListenSocketP2P(1337);
            steamPollGroup = NetworkingBackend.steam.createPollGroup();

            // Generate a new auth secret on every server start.
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(authSecret);
            }

            string rawKey = Convert.ToBase64String(authSecret);
            // '/' is swapped so the key does not add a path separator to the connect string. '+'
            // and '=' are left as they are.
            rawKey = rawKey.Replace('/', '_');
            string connectString = $"+connect steamNetP2P://{SteamUser.GetSteamID()}/{rawKey}";
            Steamworks.SteamFriends.SetRichPresence("connect", connectString);

            Debug.Log($"Steam P2P listening as {SteamUser.GetSteamID()}");
        }

        pollGroups[0] = gnsPollGroup;
        pollGroups[1] = steamPollGroup;

        // hook callback manually and inform it of both listen sockets
        NetworkingBackend.connectionStatusChanged += connectionStatusChangedCallback;
    }

    void connectionStatusChangedCallback(ConnectionStatusChangedEvent data)
    {
        Debug.Log($"Connection status change: {data.newState}");
        // Verify we're dealing with a connection on one of our two listen sockets
        bool bOnSteam = !steamListenSocket.isInvalid && data.listenSocket == steamListenSocket;
        bool bOnPlainGNS = !gnsListenSocket.isInvalid && data.listenSocket == gnsListenSocket;
        // Every event must belong to exactly one of our listen sockets.
        SUtil.ReleaseAssert(bOnSteam ^ bOnPlainGNS);
        // Only the None to Connecting transition is treated as a new incoming client.
        if (data.oldState == ConnectionState.None && data.newState == ConnectionState.Connecting)
        {
            // client connected
            Debug.Log($"Client connected!");

            // accept connection
            NetworkingBackend.acceptConnection(data.connection);

            // add it to the poll group appropriate to its backend
            var pollGroup = bOnSteam ? steamPollGroup : gnsPollGroup;
            NetworkingBackend.setConnectionPollGroup(data.connection, pollGroup);

            // Configure the new connection's lanes, same shape for both backends.
            NetworkingBackend.configureConnectionLanes(data.connection, 2,
                lanePriorities: new int[] { UNRELIABLE_LANE, RELIABLE_LANE },
                laneWeights: new ushort[] { 1, 1 });

            Debug.Log($"Client connection accepted, waiting for auth (skipAuth={bOnPlainGNS})");
            // Plain GNS connections skip auth. Steam connections must authenticate before being
            // promoted to clients.
            pendingConnections.Add(new PendingConnection
            {
                connectionId = data.connection,
                connectionTimeMs = getTimeMs(),
                skipAuth = bOnPlainGNS,
            });
        }
        else if (data.newState == ConnectionState.ClosedByPeer || data.newState == ConnectionState.ProblemDetectedLocally)
        {
            lock (clients)
            {
                var client = getClientByConnectionId(data.connection);
                if (client == null)
                {
                    Debug.Log($"Connection not found!");
                    return;
                }

                Debug.Log($"Client disconnected! {data.newState}");
                // The connection is closed locally as well so its handle is released before the
                // client is dropped.
                NetworkingBackend.closeConnection(data.connection, "client disconnected");
                clients.Remove(client);
            }
        }
    }

    public override void Dispose() {
        loopEnd();
    }

    void loopEnd()
    {
        // close all connections
        NetworkingBackend.connectionStatusChanged -= connectionStatusChangedCallback;
        foreach (var client in clients)
        {
            NetworkingBackend.closeConnection(client.connectionId, $"server stopped");
        }
        if (!steamPollGroup.isInvalid)
        {
            NetworkingBackend.destroyPollGroup(steamPollGroup);
            steamPollGroup = PollGroup.Invalid;
        }
        if (!gnsPollGroup.isInvalid)
        {
            NetworkingBackend.destroyPollGroup(gnsPollGroup);
            gnsPollGroup = PollGroup.Invalid;
        }
        if (!steamListenSocket.isInvalid)
        {
            NetworkingBackend.closeListenSocket(steamListenSocket);
            steamListenSocket = ListenSocket.Invalid;
            // Clears the join string so friends are no longer offered a server that has stopped.
            Steamworks.SteamFriends.SetRichPresence("connect", null);
        }
        if (!gnsListenSocket.isInvalid)
        {
            NetworkingBackend.closeListenSocket(gnsListenSocket);
            gnsListenSocket = ListenSocket.Invalid;
        }

        Debug.Log($"SERVER worker stopped");
    }

    class ClientData
    {
        public ConnectionId connectionId;
        public uint lastWorldPacketSentIndex = 0;
        public ClientToServerPacket lastReceivedPacket;
        // we've processed all actions through this index
        public int lastActionProcessedByServerIndex = 0;
        // we've received all actions through this index
        public int lastActionReceivedByServerIndex = 0;
        public long lastMessageReceivedMs = -1;
    }

    class PendingConnection
    {
        public ConnectionId connectionId;
        public long connectionTimeMs;
        public bool skipAuth;    // if true, skip auth and go straight to world dump
    }
}
