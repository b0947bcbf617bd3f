// Client, GNSNetworkBackend and MusicManager are declared in namespace Piper; their users don't import it.
global using Piper;

using System;

/// <summary>
/// The two transports the game talks through: Steam (P2P and Steam's own IP sockets) and plain GameNetworkingSockets (UDP).
/// Handles carry their backend type, and the calls below go to the backend that made the handle.
/// </summary>
public static class NetworkingBackend
{
    /// <summary>
    /// Both must be set before any call that reaches them. Each call routes on the handle's type:
    /// Steam goes to steam and any other type goes to gns.
    /// </summary>
    public static GNSNetworkBackend gns;
    public static SteamNetworkingBackend steam;

    /// <summary>
    /// Raised only through fireConnectionStatusChanged; with no subscriber, the null-conditional
    /// invoke does nothing.
    /// </summary>
    public static event Action<ConnectionStatusChangedEvent> connectionStatusChanged;

    public static void fireConnectionStatusChanged(ConnectionStatusChangedEvent e)
    {
        connectionStatusChanged?.Invoke(e);
    }

    public static void acceptConnection(ConnectionId c)
    {
        if (c.type == NetworkingBackendType.Steam) steam.acceptConnection(c);
        else gns.acceptConnection(c);
    }

    public static void closeConnection(ConnectionId c, string reason)
    {
        if (c.type == NetworkingBackendType.Steam) steam.closeConnection(c, reason);
        else gns.closeConnection(c, reason);
    }

    /// <summary>
    /// This takes the client's own connection rather than a ConnectionId seen by a server.
    /// </summary>
    public static void closeClientConnection(ClientConnection c, string reason)
    {
        if (c.type == NetworkingBackendType.Steam) steam.closeClientConnection(c, reason);
        else gns.closeClientConnection(c, reason);
    }

    public static void closeListenSocket(ListenSocket s)
    {
        if (s.type == NetworkingBackendType.Steam) steam.closeListenSocket(s);
        else gns.closeListenSocket(s);
    }

    public static void destroyPollGroup(PollGroup g)
    {
        if (g.type == NetworkingBackendType.Steam) steam.destroyPollGroup(g);
        else gns.destroyPollGroup(g);
    }

    public static void setConnectionPollGroup(ConnectionId c, PollGroup g)
    {
        if (c.type == NetworkingBackendType.Steam) steam.setConnectionPollGroup(c, g);
        else gns.setConnectionPollGroup(c, g);
    }

    public static void configureConnectionLanes(ConnectionId c, int nLanes, int[] lanePriorities, ushort[] laneWeights)
    {
        if (c.type == NetworkingBackendType.Steam) steam.configureConnectionLanes(c, nLanes, lanePriorities, laneWeights);
        else gns.configureConnectionLanes(c, nLanes, lanePriorities, laneWeights);
    }

    /// <summary>
    /// Returns the number of message pointers written into outMessages; the server loop calls again
    /// while that count equals the array length.
    /// </summary>
    public static int receiveMessagesOnPollGroup(PollGroup g, IntPtr[] outMessages)
    {
        if (g.type == NetworkingBackendType.Steam) return steam.receiveMessagesOnPollGroup(g, outMessages);
        return gns.receiveMessagesOnPollGroup(g, outMessages);
    }

    public static int receiveMessagesOnConnection(ClientConnection c, IntPtr[] outMessages)
    {
        if (c.type == NetworkingBackendType.Steam) return steam.receiveMessagesOnConnection(c, outMessages);
        return gns.receiveMessagesOnConnection(c, outMessages);
    }

    /// <summary>
    /// A raw message pointer carries no backend, so the caller passes the type of the poll group or
    /// connection it came from, as the server loop does with pollGroup.type.
    /// </summary>
    public static void readMessage(NetworkingBackendType type, IntPtr msgPtr, out byte[] buffer, out int length, out ConnectionId sender)
    {
        if (type == NetworkingBackendType.Steam) steam.readMessage(msgPtr, out buffer, out length, out sender);
        else gns.readMessage(msgPtr, out buffer, out length, out sender);
    }

    /// <summary>
    /// Needs the same type that readMessage was given for this pointer, so the message goes back to
    /// the backend that allocated it.
    /// </summary>
    public static void releaseMessage(NetworkingBackendType type, IntPtr msgPtr)
    {
        if (type == NetworkingBackendType.Steam) steam.releaseMessage(msgPtr);
        else gns.releaseMessage(msgPtr);
    }

    /// <summary>
    /// Lane and flags pass through unchanged: the server sends world chunks on RELIABLE_LANE with
    /// Reliable and state on UNRELIABLE_LANE with Unreliable.
    /// </summary>
    public static void sendBytes(ConnectionId c, byte[] buffer, int length, int lane, PacketFlags flags)
    {
        if (c.type == NetworkingBackendType.Steam) steam.sendBytes(c, buffer, length, lane, flags);
        else gns.sendBytes(c, buffer, length, lane, flags);
    }
}
