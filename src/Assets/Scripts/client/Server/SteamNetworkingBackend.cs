/*
 * Adapts the Steamworks networking sockets API to the game's own handle types (ListenSocket,
 * PollGroup, ConnectionId, ClientConnection, MessageWrapper). setup must run first: it opens relay
 * access, registers the status callback and applies buffer and rate settings, and cleanup
 * unregisters that callback. Steam connection status changes become ConnectionStatusChangedEvent
 * values passed on through NetworkingBackend.fireConnectionStatusChanged. Each method that takes a
 * wrapped handle or message asserts it belongs to the Steam backend before unwrapping it. Received
 * messages arrive as native pointers, are copied into managed arrays by readMessage and must then
 * be freed with releaseMessage; outgoing data is written into Steam-allocated messages and handed
 * to SendMessages.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Steamworks;
using UnityEngine;

/// <summary>
/// Live in-game backend that wraps the raw Steamworks API.
/// Fires status-changed events as calls come in.
/// </summary>
public partial class SteamNetworkingBackend
{
    /// <summary>
    /// Holds the registration created in setup; it keeps steamForwardCallback receiving status
    /// changes until cleanup disposes it.
    /// </summary>
    Callback<SteamNetConnectionStatusChangedCallback_t> steamCallback;

    /// <summary>
    /// Translates Steam's connection states into the game's enum; any state not listed here becomes
    /// ConnectionState.Other.
    /// </summary>
    static ConnectionState mapState(ESteamNetworkingConnectionState s) => s switch
    {
        ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_None                   => ConnectionState.None,
        ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting             => ConnectionState.Connecting,
        ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_FindingRoute           => ConnectionState.FindingRoute,
        ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connected              => ConnectionState.Connected,
        ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_ClosedByPeer           => ConnectionState.ClosedByPeer,
        ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_ProblemDetectedLocally => ConnectionState.ProblemDetectedLocally,
        _                                                                                        => ConnectionState.Other,
    };

    /// <summary>
    /// Runs for each Steam connection status change and republishes it tagged as a Steam event,
    /// with both the old and new state mapped through mapState.
    /// </summary>
    void steamForwardCallback(SteamNetConnectionStatusChangedCallback_t data)
    {
        // An invalid Steam listen-socket handle is turned into ListenSocket.Invalid rather than
        // wrapped, so handlers can compare against that one value.
        NetworkingBackend.fireConnectionStatusChanged(new ConnectionStatusChangedEvent
        {
            BackendType = NetworkingBackendType.Steam,
            connection = new ConnectionId(data.m_hConn),
            listenSocket = data.m_info.m_hListenSocket == HSteamListenSocket.Invalid ? ListenSocket.Invalid : new ListenSocket (data.m_info.m_hListenSocket),
            oldState = mapState(data.m_eOldState),
            newState = mapState(data.m_info.m_eState),
        });
    }


    /// <summary>
    /// Must run before the other calls here, and cleanup relies on the callback this creates.
    /// </summary>
    public void setup()
    {
        SteamNetworkingUtils.InitRelayNetworkAccess();
        steamCallback = Callback<SteamNetConnectionStatusChangedCallback_t>.Create(steamForwardCallback);

        // 104857600 bytes is 100 MiB for each buffer; 262144 bytes per second is 256 KiB/s.
        int bufferSizeBytes = 104857600,
            sendRateBytesPerSec = 262144;

        // Per-connection send buffer.
        SetConfigValue(ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_SendBufferSize, bufferSizeBytes);

        // Send rate limits.
        SetConfigValue(ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_SendRateMin, sendRateBytesPerSec);
        // Minimum and maximum get the same value, so the send rate has no range to move within and
        // stays at 262144 bytes per second.
        SetConfigValue(ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_SendRateMax, sendRateBytesPerSec);

        // Per-connection receive buffer.
        SetConfigValue(ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_RecvBufferSize, bufferSizeBytes);

        // Max number of messages buffered on receive.
        SetConfigValue(ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_RecvBufferMessages, 10000);
    }

    /// <summary>
    /// Unregisters the status callback; calling it without a prior setup dereferences a null field
    /// and throws.
    /// </summary>
    public void cleanup()
    {
        steamCallback.Dispose();
        steamCallback = null;
    }

    public ListenSocket createListenSocketIP(ushort port)
    {
        SteamNetworkingIPAddr localAddr = new SteamNetworkingIPAddr();
        // Clear resets every field, so the port set next is the only value given and the local
        // address stays unspecified.
        localAddr.Clear();
        localAddr.m_port = port;
        // The zero and null arguments pass no extra configuration options.
        HSteamListenSocket socket = SteamNetworkingSockets.CreateListenSocketIP(ref localAddr, 0, null);
        return new ListenSocket(socket);
    }

    /// <summary>
    /// Listens for peer-to-peer connections on a virtual port instead of an IP port, again with no
    /// extra options.
    /// </summary>
    public ListenSocket createListenSocketP2P(int virtualPort)
    {
        HSteamListenSocket listen = SteamNetworkingSockets.CreateListenSocketP2P(virtualPort, 0, null);
        return new ListenSocket(listen);
    }

    public PollGroup createPollGroup()
    {
        HSteamNetPollGroup poll = SteamNetworkingSockets.CreatePollGroup();
        return new PollGroup(poll);
    }
    public ClientConnection connectByIP(string addressString, ushort port)
    {
        // Resolves the name and keeps the first IPv4 result; First throws
        // InvalidOperationException when no IPv4 address comes back, and resolution failures
        // surface as exceptions from Dns.
        byte[] ipv4 = Dns.GetHostAddresses(addressString)
           .First(x => x.AddressFamily == AddressFamily.InterNetwork)
           .GetAddressBytes();
        Array.Reverse(ipv4);   // SetIPv4 expects the address in host byte order
        uint ip = BitConverter.ToUInt32(ipv4, 0);

        SteamNetworkingIPAddr address = new SteamNetworkingIPAddr();
        address.SetIPv4(ip, port);
        HSteamNetConnection steamConn = SteamNetworkingSockets.ConnectByIPAddress(ref address, 0, null);
        return new ClientConnection(steamConn);
    }

    public ClientConnection connectP2P(SteamNetworkingIdentity identity, int virtualPort)
    {
        HSteamNetConnection steamConn = SteamNetworkingSockets.ConnectP2P(ref identity, virtualPort, 0, null);
        return new ClientConnection(steamConn);
    }

    public void closeListenSocket(ListenSocket s)
    {
        SUtil.ReleaseAssert(s.type == NetworkingBackendType.Steam);
        SteamNetworkingSockets.CloseListenSocket(s.steamListen);
    }
    public void destroyPollGroup(PollGroup g)
    {
        SUtil.ReleaseAssert(g.type == NetworkingBackendType.Steam);
        SteamNetworkingSockets.DestroyPollGroup(g.steamPoll);
    }
    /// <summary>
    /// Passes 0 as the reason code and false for the linger flag.
    /// </summary>
    public void closeConnection(ConnectionId c, string reason)
    {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.Steam);
        SteamNetworkingSockets.CloseConnection(c.steamConnection, 0, reason, false);
    }
    /// <summary>
    /// Same close as closeConnection, but for a connection opened from this side through
    /// connectByIP or connectP2P.
    /// </summary>
    public void closeClientConnection(ClientConnection c, string reason)
    {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.Steam);
        SteamNetworkingSockets.CloseConnection(c.steamConn, 0, reason, false);
    }
    /// <summary>
    /// Any result other than OK fails the release assert, with the result in the message.
    /// </summary>
    public void acceptConnection(ConnectionId c)
    {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.Steam);
        EResult result = SteamNetworkingSockets.AcceptConnection(c.steamConnection);
        SUtil.ReleaseAssert(result == EResult.k_EResultOK, $"acceptConnection failed: {result}");
    }
    /// <summary>
    /// Both handles must be Steam ones; afterwards the connection's messages are read through
    /// receiveMessagesOnPollGroup.
    /// </summary>
    public void setConnectionPollGroup(ConnectionId c, PollGroup g)
    {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.Steam && g.type == NetworkingBackendType.Steam);
        SteamNetworkingSockets.SetConnectionPollGroup(c.steamConnection, g.steamPoll);
    }
    /// <summary>
    /// nLanes is passed straight through, so both arrays are expected to hold at least that many
    /// entries; a non-OK result fails the assert.
    /// </summary>
    public void configureConnectionLanes(ConnectionId c, int nLanes, int[] lanePriorities, ushort[] laneWeights)
    {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.Steam);
        EResult result = SteamNetworkingSockets.ConfigureConnectionLanes(c.steamConnection, nLanes, lanePriorities, laneWeights);
        SUtil.ReleaseAssert(result == EResult.k_EResultOK, $"configureConnectionLanes failed: {result}");
    }

    /// <summary>
    /// Fills outMessages with up to its length of native message pointers and returns how many were
    /// written; each one must then go through readMessage and releaseMessage.
    /// </summary>
    public int receiveMessagesOnPollGroup(PollGroup g, IntPtr[] outMessages)
    {
        SUtil.ReleaseAssert(g.type == NetworkingBackendType.Steam);
        return SteamNetworkingSockets.ReceiveMessagesOnPollGroup(g.steamPoll, outMessages, outMessages.Length);
    }

    /// <summary>
    /// Same as the poll-group version, but for one client connection.
    /// </summary>
    public int receiveMessagesOnConnection(ClientConnection c, IntPtr[] outMessages )
    {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.Steam);
        return SteamNetworkingSockets.ReceiveMessagesOnConnection(c.steamConn, outMessages, outMessages.Length);
    }

    /// <summary>
    /// Copies the payload into a new managed array of exactly m_cbSize bytes, so the data stays
    /// usable after releaseMessage frees the native message; sender comes from the message's
    /// connection handle.
    /// </summary>
    public unsafe void readMessage(IntPtr msgPtr, out byte[] buffer, out int length, out ConnectionId sender)
    {
        SteamNetworkingMessage_t msg = SteamNetworkingMessage_t.FromIntPtr(msgPtr);
        buffer = new byte[msg.m_cbSize];
        // fixed pins the array so the garbage collector cannot move it during the native copy.
        fixed (byte* ptr = buffer)
        {
            NativeFuncs.memcpy((IntPtr)ptr, msg.m_pData, msg.m_cbSize);
        }
        length = msg.m_cbSize;
        sender = new ConnectionId(msg.m_conn);
    }
    /// <summary>
    /// Frees a message returned by a receive call, so call it only after readMessage has copied
    /// what is needed.
    /// </summary>
    public void releaseMessage(IntPtr msgPtr)
    {
        SteamNetworkingMessage_t.Release(msgPtr);
    }
    /// <summary>
    /// Allocates a Steam message with a payload of length bytes; the caller fills in the data and
    /// target before sending.
    /// </summary>
    public MessageWrapper allocateMessage(int length)
    {
        IntPtr ptr = SteamNetworkingUtils.AllocateMessage(length);
        return new MessageWrapper
        {
            type = NetworkingBackendType.Steam,
            msgPtr = ptr,
        };
    }

    /// <summary>
    /// Gathers the raw pointers and sends them in one call; the per-message numbers Steam writes
    /// into outMessageNumbers are not used.
    /// </summary>
    public void sendMessages(MessageWrapper[] messages)
    {
        IntPtr[] msgPtrs = new IntPtr[messages.Length];
        for (int i = 0; i < messages.Length; i++)
        {
            SUtil.ReleaseAssert(messages[i].type == NetworkingBackendType.Steam);
            msgPtrs[i] = messages[i].msgPtr;
        }
        long[] outMessageNumbers = new long[messages.Length];
        SteamNetworkingSockets.SendMessages(messages.Length, msgPtrs, outMessageNumbers);
    }

    public void sendMessage(MessageWrapper message)
    {
        SUtil.ReleaseAssert(message.type == NetworkingBackendType.Steam);
        long[] outMessageNumbers = new long[1];
        SteamNetworkingSockets.SendMessages(1, new IntPtr[] { message.msgPtr }, outMessageNumbers);
    }

    /// <summary>
    /// buffer must hold at least length bytes, because exactly length bytes are copied into the new
    /// message's data area.
    /// </summary>
    public unsafe void sendBytes(ConnectionId c, byte[] buffer, int length, int lane, PacketFlags flags)
    {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.Steam);
        MessageWrapper msg = allocateMessage(length);
        msg.flags = flags;
        msg.connection = c;
        // The lane index is narrowed to ushort, so values outside 0 to 65535 wrap.
        msg.lane = (ushort)lane;

        fixed (byte* ptr = buffer)
        {
            NativeFuncs.memcpy(msg.getDataIntPtr(), (IntPtr)ptr, length);
        }

        sendMessage(msg);
    }
}
