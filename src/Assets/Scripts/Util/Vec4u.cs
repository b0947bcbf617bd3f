using System.Runtime.InteropServices;

/// <summary> Four unsigned ints, laid out for per-instance GPU data. </summary>
[StructLayout(LayoutKind.Sequential)]
public struct Vec4u
{
    /// <summary>
    /// Sequential layout keeps x, y, z, w in this order, 16 bytes in all.
    /// </summary>
    public uint x;
    public uint y;
    public uint z;
    public uint w;

    public Vec4u(uint x, uint y, uint z, uint w)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }
}
