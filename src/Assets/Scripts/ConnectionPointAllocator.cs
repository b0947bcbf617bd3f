/// <summary>
/// Typed front for SlabAllocator&lt;ConnectionPoint&gt;: each method unwraps a
/// ConnectionPointHandle to its SlabHandle, or wraps one back via convertHandle, and forwards to
/// the base allocator.
/// </summary>
public unsafe class ConnectionPointAllocator : SlabAllocator<ConnectionPoint>
{
    public ConnectionPointAllocator() : base(256)
    {
    }

    public static ConnectionPointHandle convertHandle(SlabHandle handle)
    {
        return new ConnectionPointHandle { real = handle };
    }

    public ConnectionPointHandle allocate(AllocatorContext context)
    {
        // Post-increment: the allocation uses the context's current nextConnectionPointId, then
        // the counter advances, so with 5 stored this call uses 5 and leaves 6.
        return convertHandle(base.allocate(context.data.playerIndex, context.data.nextConnectionPointId++));
    }

    public ConnectionPoint* get(ConnectionPointHandle handle)
    {
        return base.get(handle.real);
    }

    public ConnectionPoint* tryGet(ConnectionPointHandle handle)
    {
        return base.tryGet(handle.real);
    }

    public void free(ConnectionPointHandle handle)
    {
        base.free(handle.real);
    }
}
