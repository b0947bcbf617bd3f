/*
 * Wraps the native GameNetworkingSockets library for the non-Steam backend. `init` creates the
 * shared instance and calls `setup`. `setup` starts the library, fetches its sockets and utils
 * interfaces, registers a global status callback and sets global buffer and send-rate limits.
 * Status changes arrive through a static native callback and are translated into backend-neutral
 * states before being fired on `NetworkingBackend`. Every handle-taking method asserts that its
 * handle belongs to the non-Steam backend. Received messages come back as native pointers:
 * `readMessage` copies one out and `releaseMessage` frees it. Sending allocates a native message,
 * fills it and passes it to `SendMessages`.
 */
using System;
using System.Runtime.InteropServices;
using static Steamworks.InteropHelp;

using GnsConnection = GameNetworkingSockets.HSteamNetConnection;
using GnsSocket = GameNetworkingSockets.HSteamListenSocket;
using GnsPollGroup = GameNetworkingSockets.HSteamNetPollGroup;
using GnsMessage = uint; // GnsSteamNetworkingMessage_t *, needs to be uint because of Steamworks.NET
using GnsMsgPtr = System.IntPtr;
using System.Net;
using System.Linq;

namespace Piper;

public partial class GNSNetworkBackend
{
    /// <summary>
    /// Native interface pointers. They stay zero until `setup` and after `cleanup`, which
    /// `runCallbacks` checks.
    /// </summary>
    IntPtr sockets;
    IntPtr utils;
    /// <summary>
    /// Holding the delegate in a static field keeps it from being garbage collected while native
    /// code keeps its function pointer.
    /// </summary>
    static GameNetworkingSockets.FnSteamNetConnectionStatusChanged statusChangedDelegate;

    public static void init()
    {
        NetworkingBackend.gns = new GNSNetworkBackend();
        NetworkingBackend.gns.setup();
    }

    /// <summary>
    /// Any state not listed here, including other closing states, maps to `Other`.
    /// </summary>
    static ConnectionState mapState(GameNetworkingSockets.ESteamNetworkingConnectionState s)
    {
        switch (s)
        {
            case GameNetworkingSockets.ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_None:
                return ConnectionState.None;
            case GameNetworkingSockets.ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting:
                return ConnectionState.Connecting;
            case GameNetworkingSockets.ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_FindingRoute:
                return ConnectionState.FindingRoute;
            case GameNetworkingSockets.ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connected:
                return ConnectionState.Connected;
            case GameNetworkingSockets.ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_ClosedByPeer:
                return ConnectionState.ClosedByPeer;
            case GameNetworkingSockets.ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_ProblemDetectedLocally:
                return ConnectionState.ProblemDetectedLocally;
        }
        return ConnectionState.Other;
    }

    /// <summary>
    /// The attribute and the static method are what Unity AOT builds need for native code to call
    /// back into managed code.
    /// </summary>
    [AOT.MonoPInvokeCallback(typeof(GameNetworkingSockets.FnSteamNetConnectionStatusChanged))]
    unsafe static void onConnectionStatusChanged(IntPtr pCallback)
    {
        // Copies the callback struct out of native memory, since the pointer is only valid during
        // this call.
        GameNetworkingSockets.SteamNetConnectionStatusChangedCallback_t callback = *(GameNetworkingSockets.SteamNetConnectionStatusChangedCallback_t*)pCallback;

        // A connection with no listen socket maps to `ListenSocket.Invalid` rather than wrapping
        // the invalid native handle.
        NetworkingBackend.fireConnectionStatusChanged(new(){
            BackendType = NetworkingBackendType.NonSteam,
            connection = new ConnectionId(callback.m_hConn),
            listenSocket = callback.m_info.m_hListenSocket == GameNetworkingSockets.HSteamListenSocket.Invalid ? ListenSocket.Invalid : new ListenSocket(callback.m_info.m_hListenSocket),
            oldState = mapState(callback.m_eOldState),
            newState = mapState(callback.m_info.m_eState),
        });
    }

    public void setup()
    {
        // Buffer for the native error text. It is freed in `finally` even when init fails and
        // throws.
        IntPtr errMsg = Marshal.AllocHGlobal(1024);
        try
        {
            if (!GameNetworkingSockets.GameNetworkingSocketsNative.GameNetworkingSockets_Init(IntPtr.Zero, errMsg))
            {
                string message = Marshal.PtrToStringAnsi(errMsg);
                throw new Exception("GameNetworkingSockets_Init failed: " + message);
            }
        }
        finally
        {
            Marshal.FreeHGlobal(errMsg);
        }


        // Versioned flat-API accessors for the sockets and utils interfaces that every later call
        // uses.
        sockets = GameNetworkingSockets.GameNetworkingSocketsNative.SteamAPI_SteamNetworkingSockets_v009();
        utils = GameNetworkingSockets.GameNetworkingSocketsNative.SteamAPI_SteamNetworkingUtils_v003();

        statusChangedDelegate = new GameNetworkingSockets.FnSteamNetConnectionStatusChanged(onConnectionStatusChanged);
        GameNetworkingSockets.GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingUtils_SetGlobalCallback_SteamNetConnectionStatusChanged(utils, statusChangedDelegate);

        // Increase from default of 524288 to 100MB
        int kBufferSize = 1024 * 1024 * 100;

        // Send rate in bytes per second. Setting it as both minimum and maximum pins the rate at
        // 256 KB/s.
        int kTransmitRate = 256 * 1024;

        // Allow saves to transfer quickly..
        setGlobalConfigInt(GameNetworkingSockets.ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_SendBufferSize, kBufferSize);
        setGlobalConfigInt(GameNetworkingSockets.ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_SendRateMin, kTransmitRate);
        setGlobalConfigInt(GameNetworkingSockets.ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_SendRateMax, kTransmitRate);

        setGlobalConfigInt(GameNetworkingSockets.ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_RecvBufferSize, kBufferSize);
        // Raises how many received messages the library will queue before dropping, alongside the
        // larger byte buffer.
        setGlobalConfigInt(GameNetworkingSockets.ESteamNetworkingConfigValue.k_ESteamNetworkingConfig_RecvBufferMessages, 10000);
    }

    public void cleanup()
    {
        GameNetworkingSockets.GameNetworkingSocketsNative.GameNetworkingSockets_Kill();
        statusChangedDelegate = null; // Make it a new unique delegate if we feel like re-init later
        sockets = IntPtr.Zero;
        utils = IntPtr.Zero;
    }

    public void runCallbacks()
    {
        // Status callbacks are delivered only from inside `RunCallbacks`, so this must be called
        // regularly. It does nothing after `cleanup`.
        if (sockets != IntPtr.Zero)
            GameNetworkingSockets.GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_RunCallbacks(sockets);
    }


    public ListenSocket createListenSocketIP(ushort port)
    {
        GameNetworkingSockets.SteamNetworkingIPAddr addr = new();
        // After `Clear` only the port is set, so the socket listens on every local address.
        GameNetworkingSockets.GameNetworkingSocketsNative.SteamAPI_SteamNetworkingIPAddr_Clear(ref addr);
        addr.m_port = port;
        return new ListenSocket(GameNetworkingSockets.GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_CreateListenSocketIP(sockets, ref addr, 0, IntPtr.Zero));
    }

    public PollGroup createPollGroup()
    {
        return new PollGroup(GameNetworkingSockets.GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_CreatePollGroup(sockets));
    }

    /// start connecting
    public ClientConnection connectByIP(string addressString, ushort port)
    {
        // Uses the first IPv4 result. `First` throws if the host has no IPv4 address.
        var resolved = Dns.GetHostAddresses(addressString).First(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
        byte[] addr4UInt8 = resolved.GetAddressBytes();
        // `GetAddressBytes` is in network order. Reversing bytes b0 b1 b2 b3 and reading them
        // little-endian gives the value b0b1b2b3 in host order, which `SetIPv4` expects.
        Array.Reverse(addr4UInt8);

        uint addr4 = BitConverter.ToUInt32(addr4UInt8, 0);

        GameNetworkingSockets.SteamNetworkingIPAddr networkAddr = new();
        GameNetworkingSockets.GameNetworkingSocketsNative.SteamAPI_SteamNetworkingIPAddr_SetIPv4(ref networkAddr, addr4, port);
        // Returns as soon as connecting starts; the outcome arrives later through the status
        // callback.
        return new ClientConnection(GameNetworkingSockets.GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_ConnectByIPAddress(sockets, ref networkAddr, 0, IntPtr.Zero));
    }

    public void closeListenSocket(ListenSocket s)
    {
        SUtil.ReleaseAssert(s.type == NetworkingBackendType.NonSteam);
        GameNetworkingSockets.GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_CloseListenSocket(sockets, s.gnsListen);
    }

    public void destroyPollGroup(PollGroup g)
    {
        SUtil.ReleaseAssert(g.type == NetworkingBackendType.NonSteam);
        GameNetworkingSockets.GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_DestroyPollGroup(sockets, g.gnsPoll);
    }

    public void closeConnection(ConnectionId c, string reason)
    {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.NonSteam);
        // Closes with reason code 0 and no linger, so queued unsent data is not kept waiting for.
        GameNetworkingSockets.GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_CloseConnection(sockets, c.gnsConnection, 0, reason, false);
    }

    public void closeClientConnection(ClientConnection c, string reason)
    {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.NonSteam);
        GameNetworkingSockets.GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_CloseConnection(sockets, c.gnsConn, 0, reason, false);
    }

    public void acceptConnection(ConnectionId c)
    {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.NonSteam);
        GameNetworkingSockets.EResult r = GameNetworkingSockets.GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_AcceptConnection(sockets, c.gnsConnection);
        // Accepting fails, for example, if the connection is no longer pending. That is treated as
        // fatal.
        SUtil.ReleaseAssert(r == GameNetworkingSockets.EResult.k_EResultOK, "acceptConnection failed: " + r.ToString());
    }

    public void setConnectionPollGroup(ConnectionId c, PollGroup g)
    {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.NonSteam && g.type == NetworkingBackendType.NonSteam);
        GameNetworkingSockets.GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_SetConnectionPollGroup(sockets, c.gnsConnection, g.gnsPoll);
    }

    public void configureConnectionLanes(ConnectionId c, int nLanes, int[] lanePriorities, ushort[] laneWeights)
    {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.NonSteam);
        GameNetworkingSockets.EResult r = GameNetworkingSockets.GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_ConfigureConnectionLanes(sockets, c.gnsConnection, nLanes, lanePriorities, laneWeights);
        SUtil.ReleaseAssert(r == GameNetworkingSockets.EResult.k_EResultOK, "configureConnectionLanes failed: " + r.ToString());
    }

    public int receiveMessagesOnPollGroup(PollGroup g, GnsMsgPtr[] outMessages)
    {
        SUtil.ReleaseAssert(g.type == NetworkingBackendType.NonSteam);
        // Fills up to `outMessages.Length` pointers and returns how many were filled. Each one
        // must later be passed to `releaseMessage`.
        return GameNetworkingSockets.GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_ReceiveMessagesOnPollGroup(sockets, g.gnsPoll, outMessages, outMessages.Length);
    }

    public int receiveMessagesOnConnection(ClientConnection c, GnsMsgPtr[] outMessages)
    {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.NonSteam);
        return GameNetworkingSockets.GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_ReceiveMessagesOnConnection(sockets, c.gnsConn, outMessages, outMessages.Length);
    }

    /// <summary>
    /// Copies the payload into a new managed array, so the native message can be released right
    /// after this call.
    /// </summary>
    public unsafe void readMessage(GnsMsgPtr msgPtr, out byte[] buffer, out int length, out ConnectionId sender)
    {
        var nativeMsg = (GameNetworkingSockets.SteamNetworkingMessage_t*)msgPtr;
        buffer = new byte[nativeMsg->m_cbSize];
        fixed (byte* dst = buffer)
        {
            NativeFuncs.memcpy((IntPtr)dst, nativeMsg->m_pData, nativeMsg->m_cbSize);
        }
        length = nativeMsg->m_cbSize;
        sender = new(nativeMsg->m_conn);
    }

    public void releaseMessage(GnsMsgPtr msgPtr)
    {
        GameNetworkingSockets.GameNetworkingSocketsNative.SteamAPI_SteamNetworkingMessage_t_Release(msgPtr);
    }

    public MessageWrapper allocateMessage(int length)
    {
        return new()
        {
            type = NetworkingBackendType.NonSteam,
            msgPtr = GameNetworkingSockets.GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingUtils_AllocateMessage(utils, length),
        };
    }

    /// <summary>
    /// The library takes ownership of each message passed to `SendMessages`. The per-message
    /// results are not examined.
    /// </summary>
    public void sendMessages(MessageWrapper[] messages)
    {
        var ptrs = new IntPtr[messages.Length];
        for (int i = 0; i < messages.Length; i++)
        {
            SUtil.ReleaseAssert(messages[i].type == NetworkingBackendType.NonSteam);
            ptrs[i] = messages[i].msgPtr;
        }
        var results = new long[messages.Length];
        GameNetworkingSockets.GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_SendMessages(sockets, messages.Length, ptrs, results);
    }
    public void sendMessage(MessageWrapper message)
    {
        SUtil.ReleaseAssert(message.type == NetworkingBackendType.NonSteam);
        var results = new long[1];
        GameNetworkingSockets.GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingSockets_SendMessages(sockets, 1, new IntPtr[] { message.msgPtr }, results);
    }

    /// <summary>
    /// Allocates a native message of exactly `length` bytes and copies the buffer's first `length`
    /// bytes into it. The lane number is truncated to `ushort`.
    /// </summary>
    public void sendBytes(ConnectionId c, byte[] buffer, int length, int lane, PacketFlags flags)
    {
        SUtil.ReleaseAssert(c.type == NetworkingBackendType.NonSteam);
        MessageWrapper msg = allocateMessage(length);
        msg.flags = flags;
        msg.connection = c;
        msg.lane = (ushort)lane;
        unsafe
        {
            fixed (byte* src = buffer)
            {
                NativeFuncs.memcpy(msg.getDataIntPtr(), (IntPtr)src, length);
            }
        }
        sendMessage(msg);
    }
}
