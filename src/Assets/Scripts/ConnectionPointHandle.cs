using System;

/// <summary>
/// Handle to a ConnectionPoint in ConnectionPointAllocator. Resolves through the global world (<c>PiperMain.p.game.world</c>).
/// </summary>
public unsafe struct ConnectionPointHandle : IEquatable<ConnectionPointHandle>
{
    public SlabHandle real;

    public static readonly ConnectionPointHandle Null = default;

    /// <summary>
    /// p and ptr are the same lookup.
    /// </summary>
    public ConnectionPoint* p => PiperMain.p.game.world.get(this);
    public ConnectionPoint* ptr => PiperMain.p.game.world.get(this);

    public ConnectionPoint* tryGetPointer()
    {
        return PiperMain.p.game.world.tryGet(this);
    }

    /// <summary> Lets <c>h == null</c> mean "is Null"; a null pointer gives Null. </summary>
    public static implicit operator ConnectionPointHandle(ConnectionPoint* pointer)
    {
        // A non-null pointer is turned back into a handle from the point's own slab header.
        return pointer == null ? Null : pointer->getHandleToSelf();
    }

    /// <summary>
    /// Equality looks only at the slab handle.
    /// </summary>
    public bool Equals(ConnectionPointHandle other)
    {
        return real.Equals(other.real);
    }

    public override bool Equals(object obj)
    {
        return obj is ConnectionPointHandle other && Equals(other);
    }

    public override int GetHashCode()
    {
        return real.GetHashCode();
    }

    public static bool operator ==(ConnectionPointHandle a, ConnectionPointHandle b) => a.Equals(b);
    public static bool operator !=(ConnectionPointHandle a, ConnectionPointHandle b) => !a.Equals(b);
}
