/*
 * Wraps the handles of both networking backends in small tagged structs. Each struct holds a type
 * and one handle field per backend, and only the field for its type is set while the other stays
 * default. Equality, hashing and isInvalid look at the type first and then only that type's field.
 * ClientConnection converts to ConnectionId so the client can send on it and match status events.
 * MessageWrapper writes flags, connection and lane into a native message: on Steam through a
 * marshalled copy written back, and on GameNetworkingSockets through a direct pointer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using GnsConnection = GameNetworkingSockets.HSteamNetConnection;
using GnsSocket = GameNetworkingSockets.HSteamListenSocket;
using GnsPollGroup = GameNetworkingSockets.HSteamNetPollGroup;

public enum NetworkingBackendType
{
    /// <summary>
    /// Steam is the first member, so a default-initialised handle struct, including every Invalid,
    /// has type Steam and a zero handle.
    /// </summary>
    Steam,
    NonSteam,
}

public enum ConnectionState
{
    None,
    Connecting,
    FindingRoute,
    Connected,
    ClosedByPeer,
    ProblemDetectedLocally,
    Other,
}

/// Send flags, the values of k_nSteamNetworkingSend_*.
[Flags]
public enum PacketFlags
{
    /// <summary>
    /// Unreliable is zero, meaning no flag is set, and values combine bitwise: Reliable | NoNagle
    /// is 9.
    /// </summary>
    Unreliable = 0,
    NoNagle = 1,
    NoDelay = 4,
    Reliable = 8,
}

/// A connection as the server sees it (a peer on one of its listen sockets), on either backend.
/// A handle of 0 is the invalid handle on both backends.
public struct ConnectionId
{
    public NetworkingBackendType type;
    public Steamworks.HSteamNetConnection steamConnection;
    public GnsConnection gnsConnection;

    /// <summary>
    /// Invalid is simply default, so its type is Steam, and isInvalid is true for it as well as for
    /// a zero GNS handle.
    /// </summary>
    public static readonly ConnectionId Invalid = default;

    public ConnectionId(Steamworks.HSteamNetConnection c)
    {
        type = NetworkingBackendType.Steam;
        steamConnection = c;
        gnsConnection = default;
    }

    public ConnectionId(GnsConnection c)
    {
        type = NetworkingBackendType.NonSteam;
        steamConnection = default;
        gnsConnection = c;
    }

    /// <summary>
    /// Only the handle of the active type is tested; the other field is ignored.
    /// </summary>
    public bool isInvalid => type == NetworkingBackendType.Steam
        ? EqualityComparer<Steamworks.HSteamNetConnection>.Default.Equals(steamConnection, default)
        : EqualityComparer<GnsConnection>.Default.Equals(gnsConnection, default);

    public static bool operator ==(ConnectionId a, ConnectionId b)
    {
        // A Steam id and a NonSteam id never compare equal, even when both hold a zero handle.
        if (a.type != b.type) return false;
        return a.type == NetworkingBackendType.Steam
            ? EqualityComparer<Steamworks.HSteamNetConnection>.Default.Equals(a.steamConnection, b.steamConnection)
            : EqualityComparer<GnsConnection>.Default.Equals(a.gnsConnection, b.gnsConnection);
    }
    public static bool operator !=(ConnectionId a, ConnectionId b) => !(a == b);
    public override bool Equals(object obj) => obj is ConnectionId o && this == o;
    /// <summary>
    /// The hash uses only the active handle, which matches ==, so equal ids hash alike as
    /// dictionary keys.
    /// </summary>
    public override int GetHashCode() => type == NetworkingBackendType.Steam ? steamConnection.GetHashCode() : gnsConnection.GetHashCode();
    /// <summary>
    /// Prefixes the backend type name to the active handle's own text.
    /// </summary>
    public override string ToString() => $"{type}:{(type == NetworkingBackendType.Steam ? steamConnection.ToString() : gnsConnection.ToString())}";
}

public struct ListenSocket
{
    public NetworkingBackendType type;
    public Steamworks.HSteamListenSocket steamListen;
    public GnsSocket gnsListen;

    public static readonly ListenSocket Invalid = default;

    public ListenSocket(Steamworks.HSteamListenSocket s)
    {
        type = NetworkingBackendType.Steam;
        steamListen = s;
        gnsListen = default;
    }

    public ListenSocket(GnsSocket s)
    {
        type = NetworkingBackendType.NonSteam;
        steamListen = default;
        gnsListen = s;
    }

    public bool isInvalid => type == NetworkingBackendType.Steam
        ? EqualityComparer<Steamworks.HSteamListenSocket>.Default.Equals(steamListen, default)
        : EqualityComparer<GnsSocket>.Default.Equals(gnsListen, default);

    /// <summary>
    /// The same rule as for ConnectionId applies: a type mismatch is unequal, and otherwise only
    /// the active handle is compared.
    /// </summary>
    public static bool operator ==(ListenSocket a, ListenSocket b)
    {
        if (a.type != b.type) return false;
        return a.type == NetworkingBackendType.Steam
            ? EqualityComparer<Steamworks.HSteamListenSocket>.Default.Equals(a.steamListen, b.steamListen)
            : EqualityComparer<GnsSocket>.Default.Equals(a.gnsListen, b.gnsListen);
    }
    public static bool operator !=(ListenSocket a, ListenSocket b) => !(a == b);
    public override bool Equals(object obj) => obj is ListenSocket o && this == o;
    public override int GetHashCode() => type == NetworkingBackendType.Steam ? steamListen.GetHashCode() : gnsListen.GetHashCode();
}

public struct PollGroup
{
    public NetworkingBackendType type;
    public Steamworks.HSteamNetPollGroup steamPoll;
    public GnsPollGroup gnsPoll;

    public static readonly PollGroup Invalid = default;

    public PollGroup(Steamworks.HSteamNetPollGroup g)
    {
        type = NetworkingBackendType.Steam;
        steamPoll = g;
        gnsPoll = default;
    }

    public PollGroup(GnsPollGroup g)
    {
        type = NetworkingBackendType.NonSteam;
        steamPoll = default;
        gnsPoll = g;
    }

    /// <summary>
    /// PollGroup declares no == or !=, so checking isInvalid is how callers tell a group is unset,
    /// as the server loop does.
    /// </summary>
    public bool isInvalid => type == NetworkingBackendType.Steam
        ? EqualityComparer<Steamworks.HSteamNetPollGroup>.Default.Equals(steamPoll, default)
        : EqualityComparer<GnsPollGroup>.Default.Equals(gnsPoll, default);
}

/// The client's own connection to the server, on either backend.
public struct ClientConnection
{
    public NetworkingBackendType type;
    public Steamworks.HSteamNetConnection steamConn;
    public GnsConnection gnsConn;

    public static readonly ClientConnection Invalid = default;

    public ClientConnection(Steamworks.HSteamNetConnection c)
    {
        type = NetworkingBackendType.Steam;
        steamConn = c;
        gnsConn = default;
    }

    public ClientConnection(GnsConnection c)
    {
        type = NetworkingBackendType.NonSteam;
        steamConn = default;
        gnsConn = c;
    }

    public bool isInvalid => type == NetworkingBackendType.Steam
        ? EqualityComparer<Steamworks.HSteamNetConnection>.Default.Equals(steamConn, default)
        : EqualityComparer<GnsConnection>.Default.Equals(gnsConn, default);

    // The same connection as a ConnectionId, to send on it and to match status events against it.
    public static implicit operator ConnectionId(ClientConnection c)
    {
        // The result keeps both the backend type and the handle, so it compares equal to the
        // ConnectionId that the backend reports for the same connection.
        return c.type == NetworkingBackendType.Steam ? new ConnectionId(c.steamConn) : new ConnectionId(c.gnsConn);
    }
}

public struct ConnectionStatusChangedEvent
{
    public NetworkingBackendType BackendType;
    public ConnectionId connection;
    public ListenSocket listenSocket;   // Invalid for a connection we opened ourselves
    public ConnectionState oldState;
    public ConnectionState newState;
}

/// A message allocated by a backend, not yet sent. The setters write straight into the native message,
/// since sending passes only msgPtr.
public struct MessageWrapper
{
    public NetworkingBackendType type;
    public IntPtr msgPtr;

    public PacketFlags flags
    {
        set
        {
            if (type == NetworkingBackendType.Steam)
            {
                // The Steam message is read into a struct value, changed and written back with
                // Marshal.StructureToPtr; without the write-back the change would stay in the
                // local value.
                var m = Steamworks.SteamNetworkingMessage_t.FromIntPtr(msgPtr);
                m.m_nFlags = (int)value;
                Marshal.StructureToPtr(m, msgPtr, false);
            }
            else
            {
                // On the GameNetworkingSockets side the field is written in place through the
                // pointer, so no write-back is needed.
                unsafe { ((GameNetworkingSockets.SteamNetworkingMessage_t*)msgPtr)->m_nFlags = (int)value; }
            }
        }
    }

    public ConnectionId connection
    {
        set
        {
            // The connection must belong to the same backend as the message, since only that
            // backend's handle field is written.
            SUtil.ReleaseAssert(value.type == type);
            if (type == NetworkingBackendType.Steam)
            {
                var m = Steamworks.SteamNetworkingMessage_t.FromIntPtr(msgPtr);
                m.m_conn = value.steamConnection;
                Marshal.StructureToPtr(m, msgPtr, false);
            }
            else
            {
                unsafe { ((GameNetworkingSockets.SteamNetworkingMessage_t*)msgPtr)->m_conn = value.gnsConnection; }
            }
        }
    }

    public ushort lane
    {
        set
        {
            if (type == NetworkingBackendType.Steam)
            {
                var m = Steamworks.SteamNetworkingMessage_t.FromIntPtr(msgPtr);
                m.m_idxLane = value;
                Marshal.StructureToPtr(m, msgPtr, false);
            }
            else
            {
                unsafe { ((GameNetworkingSockets.SteamNetworkingMessage_t*)msgPtr)->m_idxLane = value; }
            }
        }
    }

    /// <summary>
    /// Returns the native payload pointer; the message still belongs to the backend that allocated
    /// it.
    /// </summary>
    public IntPtr getDataIntPtr()
    {
        if (type == NetworkingBackendType.Steam)
        {
            return Steamworks.SteamNetworkingMessage_t.FromIntPtr(msgPtr).m_pData;
        }
        unsafe { return ((GameNetworkingSockets.SteamNetworkingMessage_t*)msgPtr)->m_pData; }
    }
}
