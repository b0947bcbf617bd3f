using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// First byte of every message between server and client.
public enum PacketType : byte
{
    Nil = 0,
    ClientToServer,     // ClientToServerPacket, client → server, unreliable
    ServerToClient,     // ServerToClientPacket, server → client, unreliable lane 0
    WorldChunk,         // PacketChunk, server → client, reliable lane 1
}

/// What a client tells the server, sent every few milliseconds: which world dump it has loaded, its tick,
/// its player and the first 15 of its actions the server hasn't acknowledged yet (unused slots are Nil).
[StructLayout(LayoutKind.Explicit, Size = 1328)]
public unsafe struct ClientToServerPacket
{
    public const int MAX_ACTIONS = 15;

    [FieldOffset(0)] public PacketType packetType;
    [FieldOffset(4)] public uint lastWorldPacketIndex;
    [FieldOffset(8)] public ulong clientCurrentTick;
    [FieldOffset(16)] public PlayerData playerData;
    // InputAction[15]; InputAction can't be a fixed-buffer element
    [FieldOffset(128)] fixed byte actions[MAX_ACTIONS * 80];

    public InputAction this[int i]
    {
        get
        {
            SUtil.ReleaseAssert(i >= 0 && i < MAX_ACTIONS);
            fixed (byte* p = actions)
            {
                return ((InputAction*)p)[i];
            }
        }
        set
        {
            SUtil.ReleaseAssert(i >= 0 && i < MAX_ACTIONS);
            fixed (byte* p = actions)
            {
                ((InputAction*)p)[i] = value;
            }
        }
    }
}

/// What the server tells each client every 32 ms: its tick, every player's position, and how far it has
/// received and processed (put into a world dump) this client's actions. Numbered so a client drops stale ones.
[StructLayout(LayoutKind.Sequential)]
public struct ServerToClientPacket
{
    public PacketType packetType;
    public ulong packetIndex;
    public ulong serverTick;
    public int lastActionReceivedByServerIndex;
    public int lastActionProcessedByServerIndex;
    public BasicPlayerDataList players;
}

/// Raw copies of the packet structs to and from message bytes.
public static unsafe class PacketSerializer
{
    public static byte[] toBytes<T>(in T packet) where T : unmanaged
    {
        byte[] bytes = new byte[sizeof(T)];
        fixed (byte* dst = bytes)
        fixed (T* src = &packet)
        {
            NativeFuncs.memcpy((IntPtr)dst, (IntPtr)src, sizeof(T));
        }
        return bytes;
    }

    /// false if the message isn't exactly one T of the given type
    public static bool tryFromBytes<T>(byte[] buffer, int length, PacketType type, out T packet) where T : unmanaged
    {
        packet = default;
        if (length != sizeof(T) || buffer.Length < length || buffer[0] != (byte)type)
        {
            return false;
        }
        fixed (byte* src = buffer)
        fixed (T* dst = &packet)
        {
            NativeFuncs.memcpy((IntPtr)dst, (IntPtr)src, sizeof(T));
        }
        return true;
    }
}

/// One slice of a world dump. A dump (numbered packetIndex) is sent as chunkCount chunks; each carries
/// its place (offset) in the totalSize bytes.
public class PacketChunk
{
    public const int MAX_CHUNK_SIZE = 32 * 1024;
    // type byte, 3 padding, packetIndex, chunkIndex, chunkCount, totalSize, offset
    public const int HEADER_SIZE = 24;

    public uint packetIndex;
    public int chunkIndex;
    public int chunkCount;
    public int totalSize;
    public int offset;
    public byte[] data;

    public static List<PacketChunk> split(byte[] whole, uint packetIndex)
    {
        int chunkCount = Math.Max(1, (whole.Length + MAX_CHUNK_SIZE - 1) / MAX_CHUNK_SIZE);
        var chunks = new List<PacketChunk>(chunkCount);
        for (int i = 0; i < chunkCount; i++)
        {
            int offset = i * MAX_CHUNK_SIZE;
            int size = Math.Min(MAX_CHUNK_SIZE, whole.Length - offset);
            byte[] data = new byte[size];
            Buffer.BlockCopy(whole, offset, data, 0, size);
            chunks.Add(new PacketChunk
            {
                packetIndex = packetIndex,
                chunkIndex = i,
                chunkCount = chunkCount,
                totalSize = whole.Length,
                offset = offset,
                data = data,
            });
        }
        return chunks;
    }

    public byte[] serialize()
    {
        byte[] bytes = new byte[HEADER_SIZE + data.Length];
        bytes[0] = (byte)PacketType.WorldChunk;
        BitConverter.TryWriteBytes(new Span<byte>(bytes, 4, 4), packetIndex);
        BitConverter.TryWriteBytes(new Span<byte>(bytes, 8, 4), chunkIndex);
        BitConverter.TryWriteBytes(new Span<byte>(bytes, 12, 4), chunkCount);
        BitConverter.TryWriteBytes(new Span<byte>(bytes, 16, 4), totalSize);
        BitConverter.TryWriteBytes(new Span<byte>(bytes, 20, 4), offset);
        Buffer.BlockCopy(data, 0, bytes, HEADER_SIZE, data.Length);
        return bytes;
    }

    /// false if the message isn't a well-formed world chunk
    public static bool tryDeserialize(byte[] buffer, int length, out PacketChunk chunk)
    {
        chunk = null;
        if (length < HEADER_SIZE || buffer.Length < length || buffer[0] != (byte)PacketType.WorldChunk)
        {
            return false;
        }
        var c = new PacketChunk
        {
            packetIndex = BitConverter.ToUInt32(buffer, 4),
            chunkIndex = BitConverter.ToInt32(buffer, 8),
            chunkCount = BitConverter.ToInt32(buffer, 12),
            totalSize = BitConverter.ToInt32(buffer, 16),
            offset = BitConverter.ToInt32(buffer, 20),
            data = new byte[length - HEADER_SIZE],
        };
        if (c.chunkCount <= 0 || c.chunkIndex < 0 || c.chunkIndex >= c.chunkCount || c.totalSize < 0
            || c.offset < 0 || (long)c.offset + c.data.Length > c.totalSize)
        {
            return false;
        }
        Buffer.BlockCopy(buffer, HEADER_SIZE, c.data, 0, c.data.Length);
        chunk = c;
        return true;
    }
}

/// Puts world dumps back together from their chunks, in any order. A repeated chunk is ignored. Only a dump
/// newer than the last completed one is assembled: completing a dump drops older partial ones, and chunks of
/// it or of older dumps that come later are ignored.
public class ReassemblyBuffer
{
    public class ReassembledPacketData
    {
        public uint packetIndex;
        public byte[] data;
    }

    class PartialPacket
    {
        public byte[] data;
        public bool[] received;
        public int receivedCount;
        public int chunkCount;
    }

    readonly Dictionary<uint, PartialPacket> partialPackets = new Dictionary<uint, PartialPacket>();
    bool anyCompleted = false;
    uint lastCompletedPacketIndex = 0;

    /// Returns the whole dump when this chunk completes it, else null.
    public ReassembledPacketData addChunk(PacketChunk chunk)
    {
        if (anyCompleted && chunk.packetIndex <= lastCompletedPacketIndex)
        {
            return null;
        }
        if (!partialPackets.TryGetValue(chunk.packetIndex, out PartialPacket partial))
        {
            partial = new PartialPacket
            {
                data = new byte[chunk.totalSize],
                received = new bool[chunk.chunkCount],
                chunkCount = chunk.chunkCount,
            };
            partialPackets.Add(chunk.packetIndex, partial);
        }
        if (partial.chunkCount != chunk.chunkCount || partial.data.Length != chunk.totalSize)
        {
            // doesn't belong to the dump we started with this index
            return null;
        }
        if (partial.received[chunk.chunkIndex])
        {
            return null;
        }
        Buffer.BlockCopy(chunk.data, 0, partial.data, chunk.offset, chunk.data.Length);
        partial.received[chunk.chunkIndex] = true;
        partial.receivedCount++;
        if (partial.receivedCount < partial.chunkCount)
        {
            return null;
        }

        anyCompleted = true;
        lastCompletedPacketIndex = chunk.packetIndex;
        var stale = new List<uint>();
        foreach (var index in partialPackets.Keys)
        {
            if (index <= lastCompletedPacketIndex) stale.Add(index);
        }
        foreach (var index in stale)
        {
            partialPackets.Remove(index);
        }
        return new ReassembledPacketData { packetIndex = chunk.packetIndex, data = partial.data };
    }
}
