/// <summary>
/// Typed front for SlabAllocator&lt;Node&gt;, wrapping and unwrapping NodeHandle around SlabHandle
/// for every forwarded call.
/// </summary>
public unsafe class NodeAllocator : SlabAllocator<Node>
{
    public NodeAllocator() : base(256)
    {
    }

    public static NodeHandle convertHandle(SlabHandle handle)
    {
        return new NodeHandle { real = handle };
    }

    public NodeHandle allocate(AllocatorContext context)
    {
        // Takes the player index and the current nextNodeId, then advances only the node counter,
        // leaving the prop and connection point counters untouched.
        return convertHandle(base.allocate(context.data.playerIndex, context.data.nextNodeId++));
    }

    public Node* get(NodeHandle handle)
    {
        return base.get(handle.real);
    }

    public Node* tryGet(NodeHandle handle)
    {
        return base.tryGet(handle.real);
    }

    public void free(NodeHandle handle)
    {
        base.free(handle.real);
    }
}
