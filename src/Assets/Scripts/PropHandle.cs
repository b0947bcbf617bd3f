using System;

/// <summary>
/// Handle to a Prop in PropAllocator. Resolves through the global world (<c>PiperMain.p.game.world</c>).
/// </summary>
public unsafe struct PropHandle : IEquatable<PropHandle>
{
    public SlabHandle real;

    /// <summary>
    /// The default value. Equality and hashing compare only real.
    /// </summary>
    public static readonly PropHandle Null = default;

    /// <summary>
    /// Both p and ptr resolve through the global world, never through a World that was passed in.
    /// </summary>
    public Prop* p => PiperMain.p.game.world.get(this);
    public Prop* ptr => PiperMain.p.game.world.get(this);

    public Prop* tryGetPointer()
    {
        return PiperMain.p.game.world.tryGet(this);
    }

    /// <summary> Lets <c>h == null</c> mean "is Null"; a null pointer gives Null. </summary>
    public static implicit operator PropHandle(Prop* pointer)
    {
        // This lets (PropHandle)null act as Null in comparisons such as nearest !=
        // (PropHandle)null.
        return pointer == null ? Null : pointer->getHandleToSelf();
    }

    public bool Equals(PropHandle other)
    {
        return real.Equals(other.real);
    }

    public override bool Equals(object obj)
    {
        return obj is PropHandle other && Equals(other);
    }

    public override int GetHashCode()
    {
        return real.GetHashCode();
    }

    public static bool operator ==(PropHandle a, PropHandle b) => a.Equals(b);
    public static bool operator !=(PropHandle a, PropHandle b) => !a.Equals(b);
}
