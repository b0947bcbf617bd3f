using System;

/// <summary>
/// Handle to a Node in NodeAllocator. Resolves through the global world (<c>PiperMain.p.game.world</c>).
/// </summary>
public unsafe struct NodeHandle : IEquatable<NodeHandle>
{
    public SlabHandle real;

    public static readonly NodeHandle Null = default;

    /// <summary>
    /// p and ptr both resolve through world.get; tryGetPointer goes through world.tryGet instead.
    /// </summary>
    public Node* p => PiperMain.p.game.world.get(this);
    public Node* ptr => PiperMain.p.game.world.get(this);

    public Node* tryGetPointer()
    {
        return PiperMain.p.game.world.tryGet(this);
    }

    /// <summary> Lets <c>h == null</c> mean "is Null"; a null pointer gives Null. </summary>
    public static implicit operator NodeHandle(Node* pointer)
    {
        return pointer == null ? Null : pointer->getHandleToSelf();
    }

    /// <summary>
    /// Equality and hashing depend only on the underlying SlabHandle.
    /// </summary>
    public bool Equals(NodeHandle other)
    {
        return real.Equals(other.real);
    }

    public override bool Equals(object obj)
    {
        return obj is NodeHandle other && Equals(other);
    }

    public override int GetHashCode()
    {
        return real.GetHashCode();
    }

    public static bool operator ==(NodeHandle a, NodeHandle b) => a.Equals(b);
    public static bool operator !=(NodeHandle a, NodeHandle b) => !a.Equals(b);
}
