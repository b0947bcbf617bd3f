// Stand-in for the GameNetworkingSockets flat binding (libGameNetworkingSockets): the calls the game makes, done in managed code over TCP sockets.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace GameNetworkingSockets
{
    // Each connection is one TCP stream carrying frames: int32 payload size, byte kind, uint16 lane, int32 send flags, payload.
    // Reliable and unreliable messages both go over the stream, in order. Socket I/O runs on background threads; state changes
    // queued by them are applied, and reported through the global status callback, in RunCallbacks.
    public static unsafe class GameNetworkingSocketsNative
    {
        const int maxMessageSize = 512 * 1024;   // k_cbMaxSteamNetworkingSocketsMessageSizeSend
        const int headerSize = 11;
        const byte frameData = 0, frameAccepted = 1, frameClosed = 2;

        enum EventKind { Transition, PeerAccepted, PeerClosed, Problem }

        struct Event
        {
            public uint conn;
            public EventKind kind;
            public ESteamNetworkingConnectionState oldState, newState;
        }

        struct Received
        {
            public long order;
            public byte[] data;
            public int flags;
            public ushort lane;
            public long number;
        }

        sealed class Connection
        {
            public uint handle;
            public uint listenSocket;
            public uint pollGroup;
            public ESteamNetworkingConnectionState state;
            public int laneCount = 1;
            public long nextSendNumber = 1;
            public long nextReceiveNumber = 1;
            public bool closedLocally;
            public Socket socket;
            public Thread writer;
            public readonly Queue<Received> incoming = new Queue<Received>();
            public readonly BlockingCollection<byte[]> outgoing = new BlockingCollection<byte[]>();
            public readonly ManualResetEventSlim readerDone = new ManualResetEventSlim(false);
        }

        sealed class Listener
        {
            public uint handle;
            public Socket socket;
        }

        static readonly object gate = new object();
        static bool initialized;
        static uint nextHandle = 1;
        static long nextReceiveOrder = 1;
        static FnSteamNetConnectionStatusChanged statusChanged;
        static readonly Dictionary<uint, Connection> connections = new Dictionary<uint, Connection>();
        static readonly Dictionary<uint, Listener> listeners = new Dictionary<uint, Listener>();
        static readonly HashSet<uint> pollGroups = new HashSet<uint>();
        static readonly Queue<Event> events = new Queue<Event>();

        // The interface pointers are only tokens: nothing reads through them.
        static readonly IntPtr socketsInterface = (IntPtr)0x5001, utilsInterface = (IntPtr)0x5002;

        /// <summary>
        /// The identity and the error buffer are ignored and initialization always succeeds in this
        /// stub, whereas the library can fail and then writes the reason into the error buffer.
        /// </summary>
        public static bool GameNetworkingSockets_Init(IntPtr pIdentity, IntPtr errMsg)
        {
            lock (gate)
                initialized = true;
            return true;
        }

        public static void GameNetworkingSockets_Kill()
        {
            List<Thread> writers = new List<Thread>();
            lock (gate)
            {
                foreach (Listener l in listeners.Values)
                    l.socket.Dispose();
                listeners.Clear();
                foreach (Connection c in new List<Connection>(connections.Values))
                {
                    closeLocally(c);
                    if (c.writer != null)
                        writers.Add(c.writer);
                }
                pollGroups.Clear();
                events.Clear();
                statusChanged = null;
                initialized = false;
            }
            // Let the close frames go out before the process ends (a second at most).
            DateTime deadline = DateTime.UtcNow.AddSeconds(1);
            foreach (Thread t in writers)
                t.Join(TimeSpan.FromTicks(Math.Max(0, (deadline - DateTime.UtcNow).Ticks)));
        }

        public static IntPtr SteamAPI_SteamNetworkingSockets_v009()
        {
            lock (gate)
                return initialized ? socketsInterface : IntPtr.Zero;
        }

        public static IntPtr SteamAPI_SteamNetworkingUtils_v003()
        {
            lock (gate)
                return initialized ? utilsInterface : IntPtr.Zero;
        }

        public static bool SteamAPI_ISteamNetworkingUtils_SetGlobalCallback_SteamNetConnectionStatusChanged(IntPtr self, FnSteamNetConnectionStatusChanged fnCallback)
        {
            lock (gate)
                statusChanged = fnCallback;
            return true;
        }

        // Config values are accepted; buffers and rates don't limit anything here.
        public static bool SteamAPI_ISteamNetworkingUtils_SetGlobalConfigValueInt32(IntPtr self, ESteamNetworkingConfigValue eValue, int val)
        {
            return true;
        }

        public static void SteamAPI_SteamNetworkingIPAddr_Clear(ref SteamNetworkingIPAddr self)
        {
            for (int i = 0; i < 16; i++)
                self.m_ipv6[i] = 0;
            self.m_port = 0;
        }

        // nIP is in host byte order; it is stored as an IPv4-mapped IPv6 address.
        public static void SteamAPI_SteamNetworkingIPAddr_SetIPv4(ref SteamNetworkingIPAddr self, uint nIP, ushort nPort)
        {
            SteamAPI_SteamNetworkingIPAddr_Clear(ref self);
            self.m_ipv6[10] = 0xff;
            self.m_ipv6[11] = 0xff;
            self.m_ipv6[12] = (byte)(nIP >> 24);
            self.m_ipv6[13] = (byte)(nIP >> 16);
            self.m_ipv6[14] = (byte)(nIP >> 8);
            self.m_ipv6[15] = (byte)nIP;
            self.m_port = nPort;
        }

        static IPAddress toIPAddress(ref SteamNetworkingIPAddr addr)
        {
            byte[] bytes = new byte[16];
            bool allZero = true;
            for (int i = 0; i < 16; i++)
            {
                bytes[i] = addr.m_ipv6[i];
                allZero &= bytes[i] == 0;
            }
            if (allZero)
                return null;
            IPAddress ip = new IPAddress(bytes);
            return ip.IsIPv4MappedToIPv6 ? ip.MapToIPv4() : ip;
        }

        /// <summary>
        /// The option count and option array are ignored in this stub, whereas the library applies
        /// the given configuration options to the listen socket.
        /// </summary>
        public static HSteamListenSocket SteamAPI_ISteamNetworkingSockets_CreateListenSocketIP(IntPtr self, ref SteamNetworkingIPAddr localAddress, int nOptions, IntPtr pOptions)
        {
            IPAddress ip = toIPAddress(ref localAddress) ?? IPAddress.Any;
            Socket socket = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Bind(new IPEndPoint(ip, localAddress.m_port));
                socket.Listen(16);
            }
            catch (SocketException)
            {
                socket.Dispose();
                return HSteamListenSocket.Invalid;
            }
            Listener listener;
            lock (gate)
            {
                listener = new Listener { handle = nextHandle++, socket = socket };
                listeners.Add(listener.handle, listener);
            }
            startThread(() => acceptLoop(listener), "GNS accept");
            return new HSteamListenSocket(listener.handle);
        }

        static void acceptLoop(Listener listener)
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = listener.socket.Accept();
                }
                catch (Exception)
                {
                    return;   // the listen socket was closed
                }
                socket.NoDelay = true;
                Connection c;
                lock (gate)
                {
                    if (!listeners.ContainsKey(listener.handle))
                    {
                        socket.Dispose();
                        return;
                    }
                    c = newConnection(listener.handle, ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting);
                    c.socket = socket;
                    // The server sees Connecting for a new incoming connection and must accept it.
                    queueTransition(c, ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_None, c.state);
                    c.writer = startThread(() => writeLoop(c, null), "GNS write");
                }
                startThread(() => readLoop(c), "GNS read");
            }
        }

        /// <summary>
        /// The option count and option array are ignored in this stub, whereas the library applies
        /// the given configuration options to the new connection.
        /// </summary>
        public static HSteamNetConnection SteamAPI_ISteamNetworkingSockets_ConnectByIPAddress(IntPtr self, ref SteamNetworkingIPAddr address, int nOptions, IntPtr pOptions)
        {
            IPAddress ip = toIPAddress(ref address);
            if (ip == null || address.m_port == 0)
                return HSteamNetConnection.Invalid;
            IPEndPoint endPoint = new IPEndPoint(ip, address.m_port);
            lock (gate)
            {
                Connection c = newConnection(0, ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting);
                queueTransition(c, ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_None, c.state);
                c.writer = startThread(() => writeLoop(c, endPoint), "GNS connect");
                return new HSteamNetConnection(c.handle);
            }
        }

        public static bool SteamAPI_ISteamNetworkingSockets_CloseListenSocket(IntPtr self, HSteamListenSocket hSocket)
        {
            lock (gate)
            {
                if (!listeners.Remove(hSocket.m_HSteamListenSocket, out Listener listener))
                    return false;
                listener.socket.Dispose();
                // Connections accepted through it are closed with it.
                foreach (Connection c in new List<Connection>(connections.Values))
                {
                    if (c.listenSocket == listener.handle)
                        closeLocally(c);
                }
                return true;
            }
        }

        public static HSteamNetPollGroup SteamAPI_ISteamNetworkingSockets_CreatePollGroup(IntPtr self)
        {
            lock (gate)
            {
                uint handle = nextHandle++;
                pollGroups.Add(handle);
                return new HSteamNetPollGroup(handle);
            }
        }

        public static bool SteamAPI_ISteamNetworkingSockets_DestroyPollGroup(IntPtr self, HSteamNetPollGroup hPollGroup)
        {
            lock (gate)
            {
                if (!pollGroups.Remove(hPollGroup.m_HSteamNetPollGroup))
                    return false;
                foreach (Connection c in connections.Values)
                {
                    if (c.pollGroup == hPollGroup.m_HSteamNetPollGroup)
                        c.pollGroup = 0;
                }
                return true;
            }
        }

        public static bool SteamAPI_ISteamNetworkingSockets_SetConnectionPollGroup(IntPtr self, HSteamNetConnection hConn, HSteamNetPollGroup hPollGroup)
        {
            lock (gate)
            {
                if (!connections.TryGetValue(hConn.m_HSteamNetConnection, out Connection c))
                    return false;
                uint poll = hPollGroup.m_HSteamNetPollGroup;
                if (poll != 0 && !pollGroups.Contains(poll))
                    return false;
                c.pollGroup = poll;
                return true;
            }
        }

        public static EResult SteamAPI_ISteamNetworkingSockets_AcceptConnection(IntPtr self, HSteamNetConnection hConn)
        {
            lock (gate)
            {
                if (!connections.TryGetValue(hConn.m_HSteamNetConnection, out Connection c) || c.listenSocket == 0)
                    return EResult.k_EResultInvalidParam;
                if (c.state != ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting)
                    return EResult.k_EResultInvalidState;
                c.state = ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connected;
                queueTransition(c, ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting, c.state);
                c.outgoing.Add(frame(frameAccepted, 0, 0, IntPtr.Zero, 0));
                return EResult.k_EResultOK;
            }
        }

        // The handle is freed at once: no more callbacks or messages for it. The peer sees ClosedByPeer.
        public static bool SteamAPI_ISteamNetworkingSockets_CloseConnection(IntPtr self, HSteamNetConnection hPeer, int nReason, string pszDebug, bool bEnableLinger)
        {
            // The reason code and debug text are not passed to the peer, and the linger flag is
            // ignored in this stub. In the library, the peer's status callback carries that reason
            // and debug text.
            lock (gate)
            {
                if (!connections.TryGetValue(hPeer.m_HSteamNetConnection, out Connection c))
                    return false;
                closeLocally(c);
                return true;
            }
        }

        // Lanes are kept; all lanes share the one ordered stream.
        public static EResult SteamAPI_ISteamNetworkingSockets_ConfigureConnectionLanes(IntPtr self, HSteamNetConnection hConn, int nNumLanes, int[] pLanePriorities, ushort[] pLaneWeights)
        {
            lock (gate)
            {
                if (!connections.TryGetValue(hConn.m_HSteamNetConnection, out Connection c))
                    return EResult.k_EResultNoConnection;
                if (nNumLanes < 1 || nNumLanes > 255 || (pLanePriorities != null && pLanePriorities.Length < nNumLanes) || (pLaneWeights != null && pLaneWeights.Length < nNumLanes))
                    return EResult.k_EResultInvalidParam;
                // The priorities and weights are checked only for length and then dropped in this
                // stub, whereas the library uses them to schedule sends across lanes.
                c.laneCount = nNumLanes;
                return EResult.k_EResultOK;
            }
        }

        public static int SteamAPI_ISteamNetworkingSockets_ReceiveMessagesOnConnection(IntPtr self, HSteamNetConnection hConn, IntPtr[] ppOutMessages, int nMaxMessages)
        {
            lock (gate)
            {
                if (!connections.TryGetValue(hConn.m_HSteamNetConnection, out Connection c))
                    return -1;
                int max = Math.Min(nMaxMessages, ppOutMessages.Length);
                int n = 0;
                while (n < max && c.incoming.Count > 0)
                    ppOutMessages[n++] = nativeMessage(c, c.incoming.Dequeue());
                return n;
            }
        }

        // Messages of all the group's connections, in the order they arrived.
        public static int SteamAPI_ISteamNetworkingSockets_ReceiveMessagesOnPollGroup(IntPtr self, HSteamNetPollGroup hPollGroup, IntPtr[] ppOutMessages, int nMaxMessages)
        {
            lock (gate)
            {
                if (!pollGroups.Contains(hPollGroup.m_HSteamNetPollGroup))
                    return -1;
                List<Connection> members = new List<Connection>();
                foreach (Connection c in connections.Values)
                {
                    if (c.pollGroup == hPollGroup.m_HSteamNetPollGroup)
                        members.Add(c);
                }
                int max = Math.Min(nMaxMessages, ppOutMessages.Length);
                int n = 0;
                while (n < max)
                {
                    Connection next = null;
                    foreach (Connection c in members)
                    {
                        if (c.incoming.Count > 0 && (next == null || c.incoming.Peek().order < next.incoming.Peek().order))
                            next = c;
                    }
                    if (next == null)
                        break;
                    ppOutMessages[n++] = nativeMessage(next, next.incoming.Dequeue());
                }
                return n;
            }
        }

        static IntPtr nativeMessage(Connection c, Received r)
        {
            IntPtr block = allocateMessage(r.data.Length);
            SteamNetworkingMessage_t* msg = (SteamNetworkingMessage_t*)block;
            msg->m_conn = new HSteamNetConnection(c.handle);
            msg->m_nMessageNumber = r.number;
            msg->m_nFlags = r.flags;
            msg->m_idxLane = r.lane;
            if (r.data.Length > 0)
                Marshal.Copy(r.data, 0, msg->m_pData, r.data.Length);
            return block;
        }

        // Header and data in one native block; m_pData points just past the header.
        static IntPtr allocateMessage(int cbAllocateBuffer)
        {
            int size = Math.Max(cbAllocateBuffer, 0);
            IntPtr block = Marshal.AllocHGlobal(sizeof(SteamNetworkingMessage_t) + size);
            SteamNetworkingMessage_t* msg = (SteamNetworkingMessage_t*)block;
            *msg = default;
            msg->m_pData = size > 0 ? block + sizeof(SteamNetworkingMessage_t) : IntPtr.Zero;
            msg->m_cbSize = size;
            return block;
        }

        public static IntPtr SteamAPI_ISteamNetworkingUtils_AllocateMessage(IntPtr self, int cbAllocateBuffer)
        {
            return allocateMessage(cbAllocateBuffer);
        }

        public static void SteamAPI_SteamNetworkingMessage_t_Release(IntPtr pMsg)
        {
            if (pMsg != IntPtr.Zero)
                Marshal.FreeHGlobal(pMsg);
        }

        // Takes ownership of every message (it is released here, sent or not). Each result is the message number, or -EResult.
        public static void SteamAPI_ISteamNetworkingSockets_SendMessages(IntPtr self, int nMessages, IntPtr[] pMessages, long[] pOutMessageNumberOrResult)
        {
            for (int i = 0; i < nMessages; i++)
            {
                long result = send((SteamNetworkingMessage_t*)pMessages[i]);
                SteamAPI_SteamNetworkingMessage_t_Release(pMessages[i]);
                if (pOutMessageNumberOrResult != null)
                    pOutMessageNumberOrResult[i] = result;
            }
        }

        static long send(SteamNetworkingMessage_t* msg)
        {
            lock (gate)
            {
                if (!connections.TryGetValue(msg->m_conn.m_HSteamNetConnection, out Connection c))
                    return -(long)EResult.k_EResultInvalidParam;
                if (msg->m_cbSize < 0 || msg->m_cbSize > maxMessageSize || msg->m_idxLane >= c.laneCount)
                    return -(long)EResult.k_EResultInvalidParam;
                switch (c.state)
                {
                    case ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connected:
                        break;
                    case ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting:
                        // A client may send while connecting (queued until the stream is up); a server must accept first.
                        if (c.listenSocket != 0)
                            return -(long)EResult.k_EResultInvalidState;
                        break;
                    default:
                        return -(long)EResult.k_EResultNoConnection;
                }
                c.outgoing.Add(frame(frameData, msg->m_idxLane, msg->m_nFlags, msg->m_pData, msg->m_cbSize));
                return c.nextSendNumber++;
            }
        }

        public static void SteamAPI_ISteamNetworkingSockets_RunCallbacks(IntPtr self)
        {
            int count;
            lock (gate)
                count = events.Count;
            for (int i = 0; i < count; i++)
            {
                SteamNetConnectionStatusChangedCallback_t info;
                FnSteamNetConnectionStatusChanged callback;
                lock (gate)
                {
                    if (events.Count == 0 || !apply(events.Dequeue(), out info))
                        continue;
                    callback = statusChanged;
                }
                callback?.Invoke((IntPtr)(&info));
            }
        }

        // Under gate. Applies a queued change to its connection; false if there is nothing to report.
        static bool apply(Event e, out SteamNetConnectionStatusChangedCallback_t info)
        {
            info = default;
            if (!connections.TryGetValue(e.conn, out Connection c))
                return false;   // closed locally since: no callbacks for a freed handle
            ESteamNetworkingConnectionState oldState = e.oldState, newState = e.newState;
            bool open = c.state == ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting
                || c.state == ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connected;
            switch (e.kind)
            {
                case EventKind.PeerAccepted:
                    if (c.state != ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting)
                        return false;
                    oldState = c.state;
                    newState = ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connected;
                    break;
                case EventKind.PeerClosed:
                case EventKind.Problem:
                    if (!open)
                        return false;
                    oldState = c.state;
                    newState = e.kind == EventKind.PeerClosed
                        ? ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_ClosedByPeer
                        : ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_ProblemDetectedLocally;
                    break;
            }
            c.state = newState;
            // The stub fills only the handle, the old state, the listen socket and the new state.
            // The end reason, debug text, remote address and remote identity stay default, whereas
            // the library fills them, for example with the reason given to CloseConnection when
            // the state is ClosedByPeer.
            info.m_hConn = new HSteamNetConnection(c.handle);
            info.m_eOldState = oldState;
            info.m_info.m_hListenSocket = new HSteamListenSocket(c.listenSocket);
            info.m_info.m_eState = newState;
            return true;
        }

        // Under gate.
        static Connection newConnection(uint listenSocket, ESteamNetworkingConnectionState state)
        {
            Connection c = new Connection { handle = nextHandle++, listenSocket = listenSocket, state = state };
            connections.Add(c.handle, c);
            return c;
        }

        // Under gate.
        static void queueTransition(Connection c, ESteamNetworkingConnectionState oldState, ESteamNetworkingConnectionState newState)
        {
            events.Enqueue(new Event { conn = c.handle, kind = EventKind.Transition, oldState = oldState, newState = newState });
        }

        static void queueEvent(Connection c, EventKind kind)
        {
            lock (gate)
            {
                if (!c.closedLocally)
                    events.Enqueue(new Event { conn = c.handle, kind = kind });
            }
        }

        // Under gate.
        static void closeLocally(Connection c)
        {
            connections.Remove(c.handle);
            c.closedLocally = true;
            c.incoming.Clear();
            if (!c.outgoing.IsAddingCompleted)
            {
                c.outgoing.Add(frame(frameClosed, 0, 0, IntPtr.Zero, 0));
                c.outgoing.CompleteAdding();
            }
        }

        static byte[] frame(byte kind, ushort lane, int flags, IntPtr data, int size)
        {
            byte[] f = new byte[headerSize + size];
            BinaryPrimitives.WriteInt32LittleEndian(f.AsSpan(0), size);
            f[4] = kind;
            BinaryPrimitives.WriteUInt16LittleEndian(f.AsSpan(5), lane);
            BinaryPrimitives.WriteInt32LittleEndian(f.AsSpan(7), flags);
            if (size > 0)
                Marshal.Copy(data, f, headerSize, size);
            return f;
        }

        static Thread startThread(ThreadStart body, string name)
        {
            Thread t = new Thread(body) { IsBackground = true, Name = name };
            t.Start();
            return t;
        }

        // Connects (client side), then writes the queued frames in order until the connection is closed locally.
        static void writeLoop(Connection c, IPEndPoint connectTo)
        {
            bool readerStarted = connectTo == null;
            try
            {
                if (connectTo != null)
                {
                    Socket socket = new Socket(connectTo.AddressFamily, SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
                    c.socket = socket;
                    socket.Connect(connectTo);
                    startThread(() => readLoop(c), "GNS read");
                    readerStarted = true;
                }
                foreach (byte[] f in c.outgoing.GetConsumingEnumerable())
                {
                    int sent = 0;
                    while (sent < f.Length)
                        sent += c.socket.Send(f, sent, f.Length - sent, SocketFlags.None);
                }
                c.socket.Shutdown(SocketShutdown.Send);
            }
            catch (Exception)
            {
                queueEvent(c, EventKind.Problem);
            }
            // Closed locally (or failed): give the reader a moment to see the peer's end, then drop the socket.
            if (readerStarted)
                c.readerDone.Wait(5000);
            c.socket?.Dispose();
        }

        static void readLoop(Connection c)
        {
            byte[] header = new byte[headerSize];
            bool peerClosed = false;
            try
            {
                while (readExactly(c.socket, header, headerSize))
                {
                    int size = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(0));
                    byte kind = header[4];
                    if (size < 0 || size > maxMessageSize)
                        throw new InvalidOperationException("bad frame");
                    byte[] data = new byte[size];
                    if (!readExactly(c.socket, data, size))
                        break;
                    if (peerClosed)
                        continue;
                    if (kind == frameData)
                    {
                        lock (gate)
                        {
                            if (!c.closedLocally)
                            {
                                c.incoming.Enqueue(new Received
                                {
                                    order = nextReceiveOrder++,
                                    data = data,
                                    lane = BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(5)),
                                    flags = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(7)),
                                    number = c.nextReceiveNumber++,
                                });
                            }
                        }
                    }
                    else if (kind == frameAccepted)
                    {
                        queueEvent(c, EventKind.PeerAccepted);
                    }
                    else if (kind == frameClosed)
                    {
                        peerClosed = true;
                        queueEvent(c, EventKind.PeerClosed);
                    }
                }
                // The stream ended without a close from the peer (its process ended): as a timeout in GNS.
                if (!peerClosed)
                    queueEvent(c, EventKind.Problem);
            }
            catch (Exception)
            {
                if (!peerClosed)
                    queueEvent(c, EventKind.Problem);
            }
            c.readerDone.Set();
        }

        static bool readExactly(Socket socket, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = socket.Receive(buffer, read, count - read, SocketFlags.None);
                if (n == 0)
                    return false;
                read += n;
            }
            return true;
        }
    }
}
