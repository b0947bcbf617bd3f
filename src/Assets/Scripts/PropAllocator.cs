/// <summary>
/// Typed front for SlabAllocator&lt;Prop&gt;, wrapping and unwrapping PropHandle around SlabHandle
/// for every forwarded call.
/// </summary>
public unsafe class PropAllocator : SlabAllocator<Prop>
{
    public PropAllocator() : base(256)
    {
    }

    public static PropHandle convertHandle(SlabHandle handle)
    {
        return new PropHandle { real = handle };
    }

    public PropHandle allocate(AllocatorContext context)
    {
        // Uses the current nextPropId and then increments it, so consecutive props from one
        // context get consecutive ids, e.g. 3 then 4.
        return convertHandle(base.allocate(context.data.playerIndex, context.data.nextPropId++));
    }

    public Prop* get(PropHandle handle)
    {
        return base.get(handle.real);
    }

    public Prop* tryGet(PropHandle handle)
    {
        return base.tryGet(handle.real);
    }

    public void free(PropHandle handle)
    {
        base.free(handle.real);
    }
}
