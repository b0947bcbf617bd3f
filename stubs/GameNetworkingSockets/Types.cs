// Stand-in for the GameNetworkingSockets flat binding (Valve's open-source GameNetworkingSockets): handles, callback structs and enums.
using System;
using System.Runtime.InteropServices;

namespace GameNetworkingSockets
{
    public delegate void FnSteamNetConnectionStatusChanged(IntPtr pCallback);

    public enum EResult
    {
        k_EResultNone = 0,
        k_EResultOK = 1,
        k_EResultFail = 2,
        k_EResultNoConnection = 3,
        k_EResultInvalidParam = 8,
        k_EResultInvalidState = 11,
        k_EResultLimitExceeded = 25,
    }

    public struct HSteamNetConnection : IEquatable<HSteamNetConnection>
    {
        public static readonly HSteamNetConnection Invalid = new HSteamNetConnection(0);
        public uint m_HSteamNetConnection;
        public HSteamNetConnection(uint value) { m_HSteamNetConnection = value; }
        public override string ToString() => m_HSteamNetConnection.ToString();
        public bool Equals(HSteamNetConnection other) => m_HSteamNetConnection == other.m_HSteamNetConnection;
        public override bool Equals(object other) => other is HSteamNetConnection o && Equals(o);
        public override int GetHashCode() => m_HSteamNetConnection.GetHashCode();
        public static bool operator ==(HSteamNetConnection x, HSteamNetConnection y) => x.m_HSteamNetConnection == y.m_HSteamNetConnection;
        public static bool operator !=(HSteamNetConnection x, HSteamNetConnection y) => !(x == y);
    }

    public struct HSteamListenSocket : IEquatable<HSteamListenSocket>
    {
        public static readonly HSteamListenSocket Invalid = new HSteamListenSocket(0);
        public uint m_HSteamListenSocket;
        public HSteamListenSocket(uint value) { m_HSteamListenSocket = value; }
        public override string ToString() => m_HSteamListenSocket.ToString();
        public bool Equals(HSteamListenSocket other) => m_HSteamListenSocket == other.m_HSteamListenSocket;
        public override bool Equals(object other) => other is HSteamListenSocket o && Equals(o);
        public override int GetHashCode() => m_HSteamListenSocket.GetHashCode();
        public static bool operator ==(HSteamListenSocket x, HSteamListenSocket y) => x.m_HSteamListenSocket == y.m_HSteamListenSocket;
        public static bool operator !=(HSteamListenSocket x, HSteamListenSocket y) => !(x == y);
    }

    public struct HSteamNetPollGroup : IEquatable<HSteamNetPollGroup>
    {
        public static readonly HSteamNetPollGroup Invalid = new HSteamNetPollGroup(0);
        public uint m_HSteamNetPollGroup;
        public HSteamNetPollGroup(uint value) { m_HSteamNetPollGroup = value; }
        public override string ToString() => m_HSteamNetPollGroup.ToString();
        public bool Equals(HSteamNetPollGroup other) => m_HSteamNetPollGroup == other.m_HSteamNetPollGroup;
        public override bool Equals(object other) => other is HSteamNetPollGroup o && Equals(o);
        public override int GetHashCode() => m_HSteamNetPollGroup.GetHashCode();
        public static bool operator ==(HSteamNetPollGroup x, HSteamNetPollGroup y) => x.m_HSteamNetPollGroup == y.m_HSteamNetPollGroup;
        public static bool operator !=(HSteamNetPollGroup x, HSteamNetPollGroup y) => !(x == y);
    }

    public enum ESteamNetworkingConnectionState
    {
        k_ESteamNetworkingConnectionState_None = 0,
        k_ESteamNetworkingConnectionState_Connecting = 1,
        k_ESteamNetworkingConnectionState_FindingRoute = 2,
        k_ESteamNetworkingConnectionState_Connected = 3,
        k_ESteamNetworkingConnectionState_ClosedByPeer = 4,
        k_ESteamNetworkingConnectionState_ProblemDetectedLocally = 5,
    }

    public enum ESteamNetworkingConfigValue
    {
        k_ESteamNetworkingConfig_Invalid = 0,
        k_ESteamNetworkingConfig_SendBufferSize = 9,
        k_ESteamNetworkingConfig_SendRateMin = 10,
        k_ESteamNetworkingConfig_SendRateMax = 11,
        k_ESteamNetworkingConfig_RecvBufferSize = 47,
        k_ESteamNetworkingConfig_RecvBufferMessages = 48,
    }

    /// <summary>
    /// Only the listen socket and state are carried, while the real struct has many more fields
    /// before and between them, so these two don't sit at their native offsets.
    /// </summary>
    public struct SteamNetConnectionInfo_t
    {
        public HSteamListenSocket m_hListenSocket;
        public ESteamNetworkingConnectionState m_eState;
    }

    public struct SteamNetConnectionStatusChangedCallback_t
    {
        public HSteamNetConnection m_hConn;
        public SteamNetConnectionInfo_t m_info;
        public ESteamNetworkingConnectionState m_eOldState;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct SteamNetworkingIPAddr
    {
        public fixed byte m_ipv6[16];
        public ushort m_port;
    }

    // Message header in native memory, read and written by pointer; the data follows it in the same block (see GameNetworkingSocketsNative.SteamAPI_ISteamNetworkingUtils_AllocateMessage).
    [StructLayout(LayoutKind.Sequential)]
    public struct SteamNetworkingMessage_t
    {
        public IntPtr m_pData;
        public int m_cbSize;
        public HSteamNetConnection m_conn;
        /// <summary>
        /// The real header has peer identity, user data and receive time between m_conn and this
        /// field, and free/release function pointers and a channel after it, so from here on these
        /// offsets differ from a native message.
        /// </summary>
        public long m_nMessageNumber;
        public int m_nFlags;
        public ushort m_idxLane;
        public ushort _pad1__;
    }
}
