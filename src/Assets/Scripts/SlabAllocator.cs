/*
 * Stores fixed-size unmanaged records in one growable array and hands out handles that name a
 * slot, an owner player and a per-player generation. Each record type must begin with a
 * SlabHeader. The header marks the slot as allocated and holds the same fields as the handle, so
 * lookups can compare the two and reject freed or reused slots. The whole array can be copied to
 * and from bytes as is.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;

public struct SlabHeader
{
    /// <summary>
    /// Bit 31 is the allocated flag; bits 0–30 hold the slot's 1-based index.
    /// </summary>
    private uint _indexAndAllocated;
    /// <summary>
    /// The top 8 bits are the player index and the low 24 bits the per-player generation; handles
    /// copy this word unchanged.
    /// </summary>
    public uint _playerIndexAndGeneration;

    public bool allocated
    {
        get => (_indexAndAllocated & 0x80000000u) != 0;
        set
        {
            uint index = _indexAndAllocated & 0x7FFFFFFF;
            uint allocatedFlag = value ? 0x80000000u : 0;
            _indexAndAllocated = index | allocatedFlag;
        }
    }

    public int index
    {
        get => (int)(_indexAndAllocated & 0x7FFFFFFF);
        set
        {
            SUtil.DebugAssert(value >= 0);
            uint allocatedFlag = _indexAndAllocated & 0x80000000u;
            uint index = (uint)value;
            _indexAndAllocated = allocatedFlag | index;
        }
    }

    public int playerIndex
    {
        get => (int)((_playerIndexAndGeneration & 0xFF000000) >> 24);
        set
        {
            SUtil.DebugAssert(value >= 0 && value < 256);
            // e.g. player 3 with generation 5 packs to 0x03000005.
            _playerIndexAndGeneration = (_playerIndexAndGeneration & 0x00FFFFFF) | ((uint)value << 24);
        }
    }

    public uint perPlayerGeneration
    {
        get => _playerIndexAndGeneration & 0x00FFFFFF;
        set
        {
            SUtil.DebugAssert(value <= 0x00FFFFFF);
            _playerIndexAndGeneration = (_playerIndexAndGeneration & 0xFF000000) | value;
        }
    }
}

public struct SlabHandle : IEquatable<SlabHandle>
{
    /// <summary>
    /// 1-based slot index; 0 is the null handle, which lookups reject because it maps to index -1.
    /// </summary>
    public int v;
    public uint _playerIndexAndGeneration;

    public int playerIndex => (int)((_playerIndexAndGeneration & 0xFF000000) >> 24);
    public uint perPlayerGeneration => _playerIndexAndGeneration & 0x00FFFFFF;

    public static SlabHandle Null => new SlabHandle { v = 0, _playerIndexAndGeneration = 0 };

    public bool Equals(SlabHandle other)
    {
        return v == other.v && _playerIndexAndGeneration == other._playerIndexAndGeneration;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(v, _playerIndexAndGeneration);
    }
}

public abstract class SlabAllocator { }

public abstract class SlabAllocator<T> : SlabAllocator where T : unmanaged
{
    public UnManagedArray<T> slabs;

    protected SlabAllocator(int initialSize = 256)
    {
        // Checks that T's first field is a SlabHeader at offset 0, so a T* can be read as a
        // SlabHeader*.
        FieldInfo field = typeof(T).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)[0];
        SUtil.DebugAssert(field.FieldType == typeof(SlabHeader));
        SUtil.DebugAssert(Marshal.OffsetOf(typeof(T), field.Name) == IntPtr.Zero);

        slabs = new UnManagedArray<T>(initialSize);
        // Zeroed memory means every slot starts unallocated.
        slabs.zeroMemory();
    }

    protected unsafe T* get(SlabHandle handle)
    {
        // Unlike tryGet, throws on an out-of-range, free or stale handle.
        int index = handle.v - 1;
        SUtil.ReleaseAssert(index >= 0 && index < slabs.size);
        SlabHeader* header = (SlabHeader*)slabs.get(index);
        SUtil.ReleaseAssert(header->allocated);
        SUtil.ReleaseAssert(header->_playerIndexAndGeneration == handle._playerIndexAndGeneration);

        return (T*)header;
    }

    protected unsafe T* tryGet(SlabHandle handle)
    {
        int index = handle.v - 1;
        if (index < 0 || index >= slabs.size) return null;
        SlabHeader* header = (SlabHeader*)slabs.get(index);
        if (!header->allocated) return null;
        if (header->_playerIndexAndGeneration != handle._playerIndexAndGeneration) return null;
        return (T*)header;
    }

    /// <summary>
    /// Takes the first free slot. If there is none, it doubles the array (to at least 1) and uses
    /// the first new slot; e.g. a full array of 256 grows to 512 and the record lands at position
    /// 256 with index 257.
    /// </summary>
    protected unsafe SlabHandle allocate(int playerIndex, uint perPlayerId)
    {
        int targetIndex = -1;
        for (int i = 0; i < slabs.size; i++)
        {
            SlabHeader* header = (SlabHeader*)slabs.get(i);

            if (!header->allocated)
            {
                targetIndex = i;
                break;
            }
        }

        // Throws if a live slot already has this player index and generation, so each pair is
        // unique among live records.
        for (int i = 0; i < slabs.size; i++)
        {
            SlabHeader* header = (SlabHeader*)slabs.get(i);
            if (header->allocated)
                SUtil.DebugAssert(header->playerIndex != playerIndex || header->perPlayerGeneration != perPlayerId);
        }

        if (targetIndex == -1)
        {
            int oldSize = slabs.size;
            slabs.realloc(Math.Max(1, oldSize * 2), true);
            targetIndex = oldSize;
        }

        SlabHeader* finalHeader = (SlabHeader*)slabs.get(targetIndex);
        finalHeader->allocated = true;
        finalHeader->index = targetIndex + 1;
        finalHeader->playerIndex = playerIndex;
        finalHeader->perPlayerGeneration = perPlayerId;

        return fabricateHandleFromPointer((T*)finalHeader);
    }

    public static SlabHandle fabricateHandleFromHeader(SlabHeader header)
    {
        SlabHandle handle = new SlabHandle();
        handle.v = header.index;
        handle._playerIndexAndGeneration = header._playerIndexAndGeneration;
        return handle;
    }

    protected static unsafe SlabHandle fabricateHandleFromPointer(T* item)
    {
        return fabricateHandleFromHeader(*(SlabHeader*)item);
    }

    protected unsafe void free(SlabHandle handle)
    {
        SlabHeader* header = (SlabHeader*)get(handle);
        SUtil.ReleaseAssert(header->allocated);
        // Zeroes the whole record, which clears the allocated bit, so old handles then fail
        // lookups.
        NativeFuncs.memset((IntPtr)header, 0, (UIntPtr)sizeof(T));
    }

    public unsafe void loadFromBytes(byte[] bytes, int offset, int size)
    {
        // Replaces the array with a raw copy of size bytes.
        slabs.reallocInBytes(size, false);
        Marshal.Copy(bytes, offset, (IntPtr)slabs.bytes, size);
    }

    public unsafe void writeToBytes(byte[] bytes, int offset)
    {
        Marshal.Copy((IntPtr)slabs.bytes, bytes, offset, slabs.sizeInBytes);
    }

    public int sizeInBytes => slabs.sizeInBytes;
}
