/*
 * A 16-byte identifier held in a fixed buffer and built from a Guid or its string form; == and !=
 * defer to Equals.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public unsafe partial struct NetUid : IEquatable<NetUid>
{
    public fixed byte data[16];

    public NetUid(string guid) : this(Guid.Parse(guid))
    {
    }

    public static bool operator ==(NetUid a, NetUid b) => a.Equals(b);
    public static bool operator !=(NetUid a, NetUid b) => !a.Equals(b);

    public static readonly NetUid Empty = new NetUid(Guid.Empty);
}
