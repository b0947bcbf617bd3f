/*
 * An unordered pair of connection point handles. The constructor puts the two in a fixed order, so
 * a pair built either way round compares and hashes equal.
 */
using System;

public readonly struct ConnectionPair : IEquatable<ConnectionPair>
{
    public readonly ConnectionPointHandle a;
    public readonly ConnectionPointHandle b;

    public ConnectionPair(World world, ConnectionPointHandle aHandle, ConnectionPointHandle bHandle)
    {
        // The handle with the larger slot index goes in a; e.g. v 3 and v 7 give a = 7 and b = 3
        // in either argument order.
        if (aHandle.real.v < bHandle.real.v)
        {
            this.a = bHandle;
            this.b = aHandle;
        }
        else
        {
            this.a = aHandle;
            this.b = bHandle;
        }
    }

    public bool Equals(ConnectionPair other) =>
        this.a.Equals(other.a) && this.b.Equals(other.b);

    public static bool operator ==(ConnectionPair a, ConnectionPair b) => a.Equals(b);
    public static bool operator !=(ConnectionPair a, ConnectionPair b) => !a.Equals(b);

    public override int GetHashCode() => HashCode.Combine(this.a, this.b);

    public static ConnectionPair Null => new ConnectionPair(false);

    private ConnectionPair(bool c)
    {
        this.a = ConnectionPointHandle.Null;
        this.b = ConnectionPointHandle.Null;
    }
}
