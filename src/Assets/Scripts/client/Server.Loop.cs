/*
 * Runs the server's network work for one tick. It drains every valid poll group and routes each
 * message through handleMessage, which either records a known client's latest packet or checks a
 * pending connection's auth secret. Pending connections are then admitted or timed out. At most
 * once per updateIntervalMs it sends the newest world dump and a state packet to each client.
 * lastDump and lastPlayerDataList are read under mutex, while clients and their fields are touched
 * under a lock on clients. newDumpRequested is raised by admitClient, and also once every client
 * reports the current packetIndex.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;

public partial class Server
{
    // A Steam peer that hasn't sent the auth secret within this time is dropped.
    const long authTimeoutMs = 10 * 1000;

    // Called every tick after the world update:
    // receive from both poll groups, let pending connections in, and every updateIntervalMs send each client
    // the newest world dump (in chunks, reliable) if it hasn't had it yet and the players' state (unreliable).
    void updateLoopBody()
    {
        // One timestamp serves the receive, timeout and send checks, so every step in this call
        // judges time the same way.
        long now = getTimeMs();

        foreach (PollGroup pollGroup in pollGroups)
        {
            if (pollGroup.isInvalid)
            {
                continue;
            }
            int count;
            // A batch that fills messagePtrs may mean more are queued, so receiving repeats until
            // a batch comes back shorter than the array.
            do
            {
                count = NetworkingBackend.receiveMessagesOnPollGroup(pollGroup, messagePtrs);
                for (int i = 0; i < count; i++)
                {
                    NetworkingBackend.readMessage(pollGroup.type, messagePtrs[i], out byte[] buffer, out int length, out ConnectionId sender);
                    // readMessage has already filled buffer, length and sender by this point, and
                    // the native message is released before handling.
                    NetworkingBackend.releaseMessage(pollGroup.type, messagePtrs[i]);
                    handleMessage(sender, buffer, length, now);
                }
            } while (count == messagePtrs.Length);
        }

        // The loop walks backwards because admitClient and RemoveAt both remove entries, and going
        // from the end keeps the indices still to be visited valid.
        for (int i = pendingConnections.Count - 1; i >= 0; i--)
        {
            PendingConnection pending = pendingConnections[i];
            if (pending.skipAuth)
            {
                // Connections flagged skipAuth are admitted on the first tick they are seen here.
                admitClient(pending, now);
            }
            else if (now - pending.connectionTimeMs > authTimeoutMs)
            {
                Debug.Log($"Client did not authenticate in time, closing {pending.connectionId}");
                NetworkingBackend.closeConnection(pending.connectionId, "authentication timed out");
                pendingConnections.RemoveAt(i);
            }
        }

        if (now - lastSendStartTimeMs < updateIntervalMs)
        {
            return;
        }
        // The send time is taken before sending, so the interval runs from one send's start to the
        // next.
        lastSendStartTimeMs = now;

        byte[] dump;
        PlayerDataList playerDataList;
        // Only the references are taken under mutex, and everything below works on these local
        // copies.
        lock (mutex)
        {
            dump = lastDump;
            playerDataList = lastPlayerDataList;
        }

        lock (clients)
        {
            if (clients.Count == 0)
            {
                // With no clients, nothing is split or sent, and packetIndex and newDumpRequested
                // stay as they were.
                return;
            }

            // This is a reference comparison: only a new dump array bumps packetIndex, and it is
            // split once and shared by all clients.
            if (dump != null && dump != worldData)
            {
                worldData = dump;
                packetIndex++;
                worldPackets = PacketChunk.split(worldData, packetIndex);
            }

            ServerToClientPacket statePacket = new ServerToClientPacket();
            statePacket.packetType = PacketType.ServerToClient;
            // The index rises once per send round, and every client gets the same value in that
            // round.
            statePacket.packetIndex = serverToClientPacketIndex++;
            statePacket.serverTick = lastKnownServerTick;
            for (int i = 0; i < Constants.MAX_PLAYER_COUNT; i++)
            {
                statePacket.players.set(i, playerDataList.get(i).basicData);
            }

            bool allClientsHaveLatestWorld = true;
            foreach (ClientData client in clients)
            {
                // a requested dump replaces the current one at the next tick: wait for it
                if (!newDumpRequested && worldPackets != null && client.lastWorldPacketSentIndex != packetIndex)
                {
                    foreach (PacketChunk chunk in worldPackets)
                    {
                        byte[] chunkBytes = chunk.serialize();
                        NetworkingBackend.sendBytes(client.connectionId, chunkBytes, chunkBytes.Length, RELIABLE_LANE, PacketFlags.Reliable);
                    }
                    client.lastWorldPacketSentIndex = packetIndex;
                }
                // This uses the index the client reported in its last packet, not what was sent to
                // it, so a dump counts only once a client says it has it.
                if (client.lastReceivedPacket.lastWorldPacketIndex != packetIndex)
                {
                    allClientsHaveLatestWorld = false;
                }

                // The shared statePacket is overwritten with this client's fields before each
                // serialization.
                statePacket.lastActionReceivedByServerIndex = client.lastActionReceivedByServerIndex;
                statePacket.lastActionProcessedByServerIndex = client.lastActionProcessedByServerIndex;
                byte[] stateBytes = PacketSerializer.toBytes(statePacket);
                NetworkingBackend.sendBytes(client.connectionId, stateBytes, stateBytes.Length, UNRELIABLE_LANE, PacketFlags.Unreliable);
            }

            // every client has loaded the newest dump: take the next one, which carries everyone's actions since
            if (allClientsHaveLatestWorld && worldPackets != null)
            {
                newDumpRequested = true;
            }
        }
    }

    void handleMessage(ConnectionId sender, byte[] buffer, int length, long now)
    {
        // A known client's packet replaces lastReceivedPacket only if it parses as a
        // ClientToServerPacket; anything else is dropped.
        ClientData client = getClientByConnectionId(sender);
        if (client != null)
        {
            if (PacketSerializer.tryFromBytes(buffer, length, PacketType.ClientToServer, out ClientToServerPacket packet))
            {
                lock (clients)
                {
                    client.lastReceivedPacket = packet;
                    client.lastMessageReceivedMs = now;
                }
            }
            return;
        }

        PendingConnection pending = pendingConnections.Find(p => p.connectionId == sender);
        // Unknown senders are ignored, and so are skipAuth connections, which the loop admits.
        if (pending == null || pending.skipAuth)
        {
            return;
        }
        // until the secret comes, the client's regular packets are ignored
        if (length != Constants.MULTIPLAYER_AUTH_KEY_LENGTH)
        {
            return;
        }
        // FixedTimeEquals takes the same time wherever the bytes differ. A wrong secret of the
        // right length closes the connection, while a wrong length is just ignored.
        if (CryptographicOperations.FixedTimeEquals(new ReadOnlySpan<byte>(buffer, 0, length), authSecret))
        {
            admitClient(pending, now);
        }
        else
        {
            Debug.Log($"Client failed authentication, closing {sender}");
            NetworkingBackend.closeConnection(sender, "authentication failed");
            pendingConnections.Remove(pending);
        }
    }

    void admitClient(PendingConnection pending, long now)
    {
        // The connection leaves pendingConnections before joining clients, so its later messages
        // take the client path.
        pendingConnections.Remove(pending);
        lock (clients)
        {
            clients.Add(new ClientData
            {
                connectionId = pending.connectionId,
                lastMessageReceivedMs = now,
            });
        }
        // the new client needs a world
        newDumpRequested = true;
        Debug.Log($"Client {pending.connectionId} joined");
    }
}
