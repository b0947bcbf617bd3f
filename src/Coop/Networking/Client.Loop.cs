/*
 * Drains every message the server has queued: world-dump chunks go into reassembly, and the newest
 * state packet is kept. Then, on a timer, it sends the latest client packet unreliably. The fields
 * other code reads (lastWorldPacket, lastPlayerDataList, the two action indices, latestServerTick)
 * and clientPacket are touched only under mutex. When the peer closes the connection or a local
 * problem is detected, the connection is closed and marked invalid, and the game returns to the
 * main menu.
 */
using System;
using UnityEngine;

namespace Piper;

public partial class Client
{
    // Called every tick after handleSend: take in what the server sent (world chunks, state), and every
    // updateIntervalMs send it clientPacket[0].
    void netUpdateLoopBody()
    {
        if (clientConnection.isInvalid)
        {
            return;
        }

        int count;
        // A batch that fills messagePtrs completely may mean more messages are waiting, so another
        // batch is fetched; a shorter batch ends the draining for this tick.
        do
        {
            count = NetworkingBackend.receiveMessagesOnConnection(clientConnection, messagePtrs);
            for (int i = 0; i < count; i++)
            {
                NetworkingBackend.readMessage(clientConnection.type, messagePtrs[i], out byte[] buffer, out int length, out ConnectionId sender);
                NetworkingBackend.releaseMessage(clientConnection.type, messagePtrs[i]);
                handleMessage(buffer, length);
            }
        } while (count == messagePtrs.Length);

        long now = getTimeMs();
        // For example, with an interval of 32 and the last send at 1000, a tick at 1020 sends
        // nothing, and a tick at 1035 sends and moves lastSendTimeMs to 1035.
        if (now - lastSendTimeMs >= updateIntervalMs)
        {
            lastSendTimeMs = now;
            byte[] bytes;
            lock (mutex)
            {
                // The packet is serialized under the lock so it can't change halfway through the
                // copy; the send itself happens outside the lock.
                bytes = PacketSerializer.toBytes(clientPacket[0]);
            }
            NetworkingBackend.sendBytes(clientConnection, bytes, bytes.Length, 0, PacketFlags.Unreliable);
        }
    }

    void handleMessage(byte[] buffer, int length)
    {
        // The length check guards the read of the type byte; any message that is not a chunk is
        // tried as a state packet, and one that fits neither is dropped.
        if (length > 0 && buffer[0] == (byte)PacketType.WorldChunk)
        {
            if (PacketChunk.tryDeserialize(buffer, length, out PacketChunk chunk))
            {
                ReassemblyBuffer.ReassembledPacketData whole = reassemblyBuffer.addChunk(chunk);
                // Stays null until the last missing chunk of a dump arrives, so lastWorldPacket
                // only ever holds a complete dump.
                if (whole != null)
                {
                    lock (mutex)
                    {
                        lastWorldPacket = whole;
                    }
                }
            }
        }
        else if (PacketSerializer.tryFromBytes(buffer, length, PacketType.ServerToClient, out ServerToClientPacket packet))
        {
            // unreliable: an older one arriving late is dropped
            if (packet.packetIndex > lastServerToClientPacketIndex)
            {
                lastServerToClientPacketIndex = packet.packetIndex;
                lock (mutex)
                {
                    lastPlayerDataList = packet.players;
                    lastActionReceivedByServerIndex = packet.lastActionReceivedByServerIndex;
                    lastActionProcessedByServerIndex = packet.lastActionProcessedByServerIndex;
                    latestServerTick = packet.serverTick;
                }
            }
        }
    }

    void connectionStatusChangedCallback(ConnectionStatusChangedEvent data)
    {
        // Ignores events for other connections and any that arrive after this one was dropped.
        if (clientConnection.isInvalid || data.connection != clientConnection)
        {
            return;
        }
        Debug.Log($"Client connection status change: {data.oldState} -> {data.newState}");
        if (data.newState == ConnectionState.Connected)
        {
            // a Steam P2P host lets in only those who know its secret (from its connect string)
            if (clientConnection.type == NetworkingBackendType.Steam)
            {
                NetworkingBackend.sendBytes(clientConnection, authSecret, authSecret.Length, 0, PacketFlags.Reliable);
            }
        }
        else if (data.newState == ConnectionState.ClosedByPeer || data.newState == ConnectionState.ProblemDetectedLocally)
        {
            Debug.Log($"Disconnected from server ({data.newState}), leaving to the main menu");
            NetworkingBackend.closeClientConnection(clientConnection, "connection closed");
            // Marking the connection invalid makes netUpdateLoopBody return at once and makes
            // later status events for it ignored.
            clientConnection = ClientConnection.Invalid;
            PiperMain.p.goToMainMenu();
        }
    }
}
