/*
 * Keeps unmanaged structs in one block of native memory. UnManagedArray allocates size * sizeof(T)
 * bytes, hands out element pointers, and can clear or resize the block; the finalizer frees it.
 * UnManagedArray2D maps a width x height grid onto one such array in row-major order.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// A growable array of unmanaged structs in native memory.  Pointers taken from it dangle after a realloc.
/// </summary>
public unsafe class UnManagedArray<T> where T : unmanaged
{
    public byte* bytes;
    public int size;

    public int sizeInBytes => size * sizeof(T);

    public UnManagedArray(int count)
    {
        size = count;
        // Asks for at least one byte, so a count of zero still gets a block that later Realloc and
        // Free calls can use.
        bytes = (byte*)NativeMemory.Alloc((nuint)Math.Max(1, sizeInBytes));
    }

    ~UnManagedArray()
    {
        NativeMemory.Free(bytes);
    }

    public T* get(int index)
    {
        SUtil.DebugAssert(index >= 0 && index < size);
        // T* arithmetic steps by sizeof(T), so index 3 of a 12-byte T starts 36 bytes in.
        return (T*)bytes + index;
    }

    public void zeroMemory()
    {
        NativeMemory.Clear(bytes, (nuint)sizeInBytes);
    }

    public void realloc(int newCount, bool zeroNew)
    {
        reallocInBytes(newCount * sizeof(T), zeroNew);
    }

    public void reallocInBytes(int newBytes, bool zeroNew)
    {
        // Read before size changes so the code can find where the grown tail begins.
        int oldBytes = sizeInBytes;
        bytes = (byte*)NativeMemory.Realloc(bytes, (nuint)Math.Max(1, newBytes));
        // Integer division, so 50 bytes of a 12-byte T gives size 4.
        size = newBytes / sizeof(T);
        if (zeroNew && newBytes > oldBytes)
            NativeMemory.Clear(bytes + oldBytes, (nuint)(newBytes - oldBytes));
    }
}

/// <summary>
/// A fixed width x height grid of unmanaged structs in native memory.
/// </summary>
public unsafe class UnManagedArray2D<T> where T : unmanaged
{
    private readonly UnManagedArray<T> cells;
    public readonly int width;
    public readonly int height;

    public UnManagedArray2D(int width, int height)
    {
        this.width = width;
        this.height = height;
        cells = new UnManagedArray<T>(width * height);
    }

    public bool isPointValid(int x, int y) => x >= 0 && y >= 0 && x < width && y < height;

    public T* get(int x, int y)
    {
        SUtil.DebugAssert(isPointValid(x, y));
        // Row-major: in a grid 8 wide, (2, 3) maps to index 3 * 8 + 2 = 26.
        return cells.get(y * width + x);
    }

    public void zeroMemory() => cells.zeroMemory();
}
