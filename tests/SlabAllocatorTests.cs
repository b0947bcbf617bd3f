/*
 * Exercises SlabAllocator through a small subclass that exposes its protected members. It covers
 * slot reuse with stale handles, the player and generation a handle carries, growth when full,
 * refusal of a repeated generation, and a byte round trip.
 */
using System;
using Xunit;

public unsafe class SlabAllocatorTests
{
    /// <summary>
    /// The test slab puts the SlabHeader first, followed by one int of payload.
    /// </summary>
    private struct Slab
    {
        public SlabHeader header;
        public int value;
    }

    private class Allocator : SlabAllocator<Slab>
    {
        public Allocator(int size) : base(size) { }
        public SlabHandle allocate(int player, uint id) => base.allocate(player, id);
        public new Slab* get(SlabHandle h) => base.get(h);
        public new Slab* tryGet(SlabHandle h) => base.tryGet(h);
        public new void free(SlabHandle h) => base.free(h);
    }

    [Fact]
    public void freedSlotIsReusedAndTheOldHandleGoesStale()
    {
        var a = new Allocator(4);
        SlabHandle first = a.allocate(0, 1);
        SlabHandle second = a.allocate(0, 2);
        Assert.Equal(1, first.v);
        Assert.Equal(2, second.v);

        a.free(first);
        SlabHandle reused = a.allocate(0, 3);

        Assert.Equal(1, reused.v);
        // The reused slot's handle carries generation 3, so the old handle to the same slot no
        // longer resolves: tryGet returns null where get throws.
        Assert.True(a.tryGet(first) == null);
        Assert.True(a.tryGet(reused) != null);
        Assert.Throws<Exception>(() => { a.get(first); });
    }

    [Fact]
    public void handleCarriesPlayerAndGeneration()
    {
        var a = new Allocator(4);
        SlabHandle h = a.allocate(3, 77);
        Assert.Equal(3, h.playerIndex);
        Assert.Equal(77u, h.perPlayerGeneration);
        Assert.True(a.tryGet(SlabHandle.Null) == null);
    }

    [Fact]
    public void fullAllocatorGrowsAndKeepsContents()
    {
        var a = new Allocator(1);
        SlabHandle h1 = a.allocate(0, 1);
        // The value is read back through the handle after growth, not through the earlier pointer.
        a.get(h1)->value = 42;
        SlabHandle h2 = a.allocate(0, 2);
        Assert.Equal(2, a.slabs.size);
        Assert.Equal(42, a.get(h1)->value);
        Assert.Equal(2, h2.v);
    }

    [Fact]
    public void sameGenerationTwiceForOnePlayerIsRefused()
    {
        var a = new Allocator(4);
        a.allocate(1, 5);
        Assert.Throws<Exception>(() => a.allocate(1, 5));
        // The same generation is accepted for a different player.
        a.allocate(2, 5);
    }

    [Fact]
    public void bytesRoundTripRestoresTheSlabs()
    {
        var a = new Allocator(2);
        SlabHandle h = a.allocate(0, 9);
        a.get(h)->value = 1234;
        var bytes = new byte[a.sizeInBytes];
        a.writeToBytes(bytes, 0);

        var b = new Allocator(1);
        // A size-1 allocator loading a two-slab image ends with both slabs, and the old handle
        // still finds its value.
        b.loadFromBytes(bytes, 0, bytes.Length);
        Assert.Equal(2, b.slabs.size);
        Assert.Equal(1234, b.get(h)->value);
    }
}
