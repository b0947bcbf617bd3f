// Stand-in for Steamworks.NET (Steam client API): ids, handles, callback structs and enums.
using System;
using System.Runtime.InteropServices;

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>
    {
        public static readonly CSteamID Nil = new CSteamID();
        public ulong m_SteamID;
        public CSteamID(ulong ulSteamID) { m_SteamID = ulSteamID; }
        public override string ToString() => m_SteamID.ToString();
        public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
        public override bool Equals(object other) => other is CSteamID o && Equals(o);
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public static bool operator ==(CSteamID x, CSteamID y) => x.m_SteamID == y.m_SteamID;
        public static bool operator !=(CSteamID x, CSteamID y) => !(x == y);
    }

    public struct AppId_t : IEquatable<AppId_t>
    {
        public static readonly AppId_t Invalid = new AppId_t(0);
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public override string ToString() => m_AppId.ToString();
        public bool Equals(AppId_t other) => m_AppId == other.m_AppId;
        public override bool Equals(object other) => other is AppId_t o && Equals(o);
        public override int GetHashCode() => m_AppId.GetHashCode();
        public static bool operator ==(AppId_t x, AppId_t y) => x.m_AppId == y.m_AppId;
        public static bool operator !=(AppId_t x, AppId_t y) => !(x == y);
    }

    public struct CGameID
    {
        public ulong m_GameID;
        public CGameID(ulong GameID) { m_GameID = GameID; }
        public AppId_t AppID() => new AppId_t((uint)(m_GameID & 0xFFFFFF));
    }

    public struct FriendGameInfo_t
    {
        public CGameID m_gameID;
        public uint m_unGameIP;
        public ushort m_usGamePort;
        public ushort m_usQueryPort;
        public CSteamID m_steamIDLobby;
    }

    public enum EFriendFlags
    {
        k_EFriendFlagNone = 0x00,
        k_EFriendFlagBlocked = 0x01,
        k_EFriendFlagFriendshipRequested = 0x02,
        k_EFriendFlagImmediate = 0x04,
        k_EFriendFlagAll = 0xFFFF,
    }

    public struct GameRichPresenceJoinRequested_t
    {
        public CSteamID m_steamIDFriend;
        public string m_rgchConnect;
    }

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

    public struct SteamNetworkingConfigValue_t
    {
        /// <summary>
        /// There is no data-type field and only the int64 member of the real value union, so only
        /// integer settings can be expressed here.
        /// </summary>
        public ESteamNetworkingConfigValue m_eValue;
        public long m_int64;
    }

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

        public void Clear()
        {
            for (int i = 0; i < 16; i++)
                m_ipv6[i] = 0;
            m_port = 0;
        }

        // IPv4 as an IPv4-mapped IPv6 address; nIP is in host byte order.
        public void SetIPv4(uint nIP, ushort nPort)
        {
            Clear();
            m_ipv6[10] = 0xff;
            m_ipv6[11] = 0xff;
            m_ipv6[12] = (byte)(nIP >> 24);
            m_ipv6[13] = (byte)(nIP >> 16);
            m_ipv6[14] = (byte)(nIP >> 8);
            m_ipv6[15] = (byte)nIP;
            m_port = nPort;
        }
    }

    public struct SteamNetworkingIdentity
    {
        /// <summary>
        /// Only the 64-bit id is kept: SetSteamID records no identity type or size, unlike the real
        /// struct, which marks itself a SteamID identity.
        /// </summary>
        public ulong m_steamID64;
        public void SetSteamID(CSteamID steamID) { m_steamID64 = steamID.m_SteamID; }
    }

    // Message header in native memory; the data follows it in the same block (see SteamNetworkingUtils.AllocateMessage).
    [StructLayout(LayoutKind.Sequential)]
    public struct SteamNetworkingMessage_t
    {
        public IntPtr m_pData;
        public int m_cbSize;
        public HSteamNetConnection m_conn;
        /// <summary>
        /// The real header has identity, user data, a timestamp and callbacks around this field, so
        /// from here on these offsets differ from a native message.
        /// </summary>
        public long m_nMessageNumber;
        public int m_nFlags;
        public ushort m_idxLane;
        public ushort _pad1__;

        public static SteamNetworkingMessage_t FromIntPtr(IntPtr msg) => Marshal.PtrToStructure<SteamNetworkingMessage_t>(msg);

        /// <summary>
        /// The whole block is freed with Marshal.FreeHGlobal and a zero pointer is ignored, where
        /// Steamworks.NET calls the library's release, which frees the data through the message's
        /// own callbacks, so a message here must come from one AllocHGlobal block.
        /// </summary>
        public static void Release(IntPtr pMsg)
        {
            if (pMsg != IntPtr.Zero)
                Marshal.FreeHGlobal(pMsg);
        }
    }
}
