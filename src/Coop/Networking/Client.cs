/*
 * Runs the client side of a co-op session. The constructor picks a transport and peer from the
 * host string's scheme and starts connecting. Each frame `update` queues new local input actions,
 * then receives and sends. `handleReceive` takes the latest world snapshot, player data and
 * acknowledgement indices under `mutex`. It loads the snapshot if it is new, drops actions the
 * server has acknowledged, replays the rest on top of the world and steps it. `handleSend`
 * rebuilds the outgoing packet under the same lock from the last loaded snapshot and the actions
 * the server has not yet received.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Piper;

using GnsConnection = GameNetworkingSockets.HSteamNetConnection;

public partial class Client : NetworkManager
{
    /// <summary>
    /// Most recent reassembled world snapshot. It is taken and set to null under `mutex`, so each
    /// one is consumed at most once.
    /// </summary>
    ReassemblyBuffer.ReassembledPacketData lastWorldPacket = null;
    /// <summary>
    /// `uint.MaxValue` means no snapshot has been loaded yet; `handleSend` reports 0 in that case.
    /// </summary>
    uint lastWorldPacketLoaded = uint.MaxValue;
    ulong latestServerTick = 0;
    /// <summary>
    /// The difference is clamped to zero, so a loaded tick ahead of the latest tick never
    /// underflows. For example, latest 105 and loaded 100 give 5; latest 100 and loaded 105 give 0.
    /// </summary>
    public ulong getTicksBehind() => latestServerTick > lastLoadedServerTick ? latestServerTick - lastLoadedServerTick : 0;
    ulong lastLoadedServerTick = 0;
    /// <summary>
    /// Guards the snapshot, player data, acknowledgement indices and outgoing packet that are
    /// handed between this class and its other methods.
    /// </summary>
    object mutex = new object();
    ClientConnection clientConnection = ClientConnection.Invalid;
    IntPtr[] messagePtrs = new IntPtr[256 + 1];
    List<BoxStruct<InputAction>> lagCompensationTempActions = new List<BoxStruct<InputAction>>();
    /// <summary>
    /// Highest sequence number already replayed on the current world. It resets to 0 when a
    /// snapshot loads, so every still-pending action is reapplied to the fresh state.
    /// </summary>
    int lastActionAppliedForLagCompensationIndex = 0;

    byte[] authSecret = new byte[Constants.MULTIPLAYER_AUTH_KEY_LENGTH];

    // These are saved across reconnects under the assumption that they were just queued up
    List<BoxStruct<InputAction>> actionsNotYetReceivedByServer = new List<BoxStruct<InputAction>>();
    /// <summary>
    /// Removed only once the server reports it has processed the action, which can be later than
    /// receipt. Until then it is replayed locally on each new snapshot.
    /// </summary>
    List<BoxStruct<InputAction>> actionsNotYetProcessedByServer = new List<BoxStruct<InputAction>>();

    /// <summary>
    /// Single-element array, rebuilt from scratch on every `handleSend`.
    /// </summary>
    ClientToServerPacket[] clientPacket = new ClientToServerPacket[1];
    /// <summary>
    /// Highest action sequence numbers acknowledged as received and as processed; `handleReceive`
    /// drops queued actions at or below these.
    /// </summary>
    int lastActionReceivedByServerIndex = 0;
    int lastActionProcessedByServerIndex = 0;
    ulong lastServerToClientPacketIndex = 0;
    BasicPlayerDataList lastPlayerDataList;

    ReassemblyBuffer reassemblyBuffer = new ReassemblyBuffer();
    long lastSendTimeMs = 0;
    const long updateIntervalMs = 8;

    /// <summary>
    /// Clears the "connect" rich presence set for peer-to-peer joins and stops listening for status
    /// changes. The connection is closed only if it is valid, and is then marked invalid so a
    /// second `Dispose` does not close it again.
    /// </summary>
    public override void Dispose()
    {
        Steamworks.SteamFriends.SetRichPresence("connect", null);
        NetworkingBackend.connectionStatusChanged -= connectionStatusChangedCallback;

        UnityEngine.Debug.Log("CLIENT worker end");
        if (!clientConnection.isInvalid)
        {
            NetworkingBackend.closeClientConnection(clientConnection, "disconnect");
            clientConnection = ClientConnection.Invalid;
        }
    }
    public Client(string host)
    {
        UnityEngine.Debug.Log("Connecting to " + host);
        handleSend();
        if (!host.Contains("://"))
        {
            clientConnection = NetworkingBackend.gns.connectByIP(host, 1337);
        }
        else if (host.StartsWith("ip://"))
        {
            clientConnection = NetworkingBackend.gns.connectByIP(host.Substring("ip://".Length), 1337);

        }
        else if (host.StartsWith("steamNetIp://"))
        {
            clientConnection = NetworkingBackend.steam.connectByIP(host.Substring("steamNetIp://".Length), 1337);
        }
        else if (host.StartsWith("steamNetP2P://"))
        {
            // The peer-to-peer form is "<steam id>/<auth secret>", so exactly two parts are
            // required. The id is parsed as a `ulong` and the secret is decoded from base64.
            string[] parts = host.Substring("steamNetP2P://".Length).Split('/');
            SUtil.ReleaseAssert(parts.Length == 2);

            string authSecretB64 = parts[1];
            // Fix base64 as url
            authSecretB64 = authSecretB64.Replace('_', '/');
            authSecret = System.Convert.FromBase64String(authSecretB64);
            SUtil.ReleaseAssert(authSecret.Length == Constants.MULTIPLAYER_AUTH_KEY_LENGTH);

            Steamworks.CSteamID steamID = new Steamworks.CSteamID(ulong.Parse(parts[0]));
            Steamworks.SteamNetworkingIdentity identity = new();
            identity.SetSteamID(steamID);
            clientConnection = NetworkingBackend.steam.connectP2P(identity, 1337);

            // Publishes the join string so friends can connect through Steam; `Dispose` clears it.
            Steamworks.SteamFriends.SetRichPresence("connect", "+connect " + host);
        }
        else
        {
            throw new NotImplementedException("Unknown host URI scheme");
        }

        NetworkingBackend.connectionStatusChanged += connectionStatusChangedCallback;
        this.playerIndex = 1;
    }

    public override void update(World world, InputActionManager inputActionManager)
    {
        // Local actions are queued for sending only while a player index is assigned. The source
        // list is cleared either way, so nothing builds up while unassigned.
        if (allocatorContextData.playerIndex != -1)
        {
            for (int i = 0; i < inputActionManager.myInputActions.Count; i++)
            {
                actionsNotYetReceivedByServer.Add(inputActionManager.myInputActions[i]);
                actionsNotYetProcessedByServer.Add(inputActionManager.myInputActions[i]);
            }
        }

        inputActionManager.myInputActions.Clear();
        handleReceive(world);
        handleSend();
        netUpdateLoopBody();
    }

    void handleReceive(World world)
    {
        ReassemblyBuffer.ReassembledPacketData worldPacket = null;
        BasicPlayerDataList myPlayerDataList;
        int myLastActionReceivedByServerIndex, myLastActionProcessedByServerIndex;
        lock (mutex)
        {
            worldPacket = lastWorldPacket;
            lastWorldPacket = null;
            myPlayerDataList = lastPlayerDataList;
            myLastActionReceivedByServerIndex = lastActionReceivedByServerIndex;
            myLastActionProcessedByServerIndex = lastActionProcessedByServerIndex;
        }

        // Comparing `packetIndex` stops the same snapshot from being loaded twice.
        if (worldPacket != null && worldPacket.packetIndex != lastWorldPacketLoaded)
        {
            world.load(worldPacket.data);
            loadAllocatorStateIfNeeded(world);
            lastWorldPacketLoaded = worldPacket.packetIndex;
            lastLoadedServerTick = world.data.currentTick;
            this.lastActionAppliedForLagCompensationIndex = 0;
        }

        // `RemoveAt` shifts later items down, so `i--` rechecks the same slot. With received index
        // 7 and queued sequences 6, 7, 8, only 8 remains.
        for (int i = 0; i < actionsNotYetReceivedByServer.Count; i++)
        {
            if (actionsNotYetReceivedByServer[i].v.sequenceNumber <= myLastActionReceivedByServerIndex)
            {
                actionsNotYetReceivedByServer.RemoveAt(i);
                i--;
            }
        }
        for (int i = 0; i < actionsNotYetProcessedByServer.Count; i++)
        {
            if (actionsNotYetProcessedByServer[i].v.sequenceNumber <= myLastActionProcessedByServerIndex)
            {
                actionsNotYetProcessedByServer.RemoveAt(i);
                i--;
            }
        }

        // Time to actually update the world
        for (int j = 0; j < actionsNotYetProcessedByServer.Count; j++)
        {
            BoxStruct<InputAction> action = actionsNotYetProcessedByServer[j];
            // Skips actions already replayed since the last load, because the world keeps their
            // effect between frames. After a load (index 0) with pending 6 and 7, both are applied
            // and the index becomes 7. Next frame a new action 8 is the only one applied.
            if (action.v.sequenceNumber > this.lastActionAppliedForLagCompensationIndex)
            {
                lagCompensationTempActions.Add(action);
                this.lastActionAppliedForLagCompensationIndex = action.v.sequenceNumber;
            }
        }

        for (int j = 0; j < BasicPlayerDataList.COUNT; j++)
        {
            // Overwrites `basicData` for each listed player found in the world; ids with no
            // matching player (`indexOf` returns -1) are skipped.
            BasicPlayerData pd = myPlayerDataList.get(j);
            int playerIndex = world.data.players.indexOf(pd.id);
            if (playerIndex != -1)
            {
                PlayerData d = world.data.players.get(playerIndex);
                d.basicData = pd;
                world.data.players.set(playerIndex, d);
            }
        }

        InputActionManager.apply(world, lagCompensationTempActions);
        lagCompensationTempActions.Clear();

        // Steps the world only after the snapshot, replayed actions and player data are in place.
        world.update();
    }

    void handleSend()
    {
        // Construct my message
        lock (mutex)
        {
            clientPacket[0] = new();
            clientPacket[0].packetType = PacketType.ClientToServer;
            clientPacket[0].lastWorldPacketIndex = lastWorldPacketLoaded != uint.MaxValue ? lastWorldPacketLoaded : 0;
            clientPacket[0].clientCurrentTick = lastLoadedServerTick;
            clientPacket[0].playerData = new PlayerData(PiperMain.p.game.playerId, PiperMain.p.game.playerName, PiperMain.p.game.playerObject);
            // Sends at most `MAX_ACTIONS` of the oldest unreceived actions. Later ones go out in
            // later packets as acknowledgements shrink the list.
            for (int i = 0; i < Math.Min(actionsNotYetReceivedByServer.Count, ClientToServerPacket.MAX_ACTIONS); i++)
            {
                clientPacket[0][i] = actionsNotYetReceivedByServer[i].v;
            }
        }
    }

}
