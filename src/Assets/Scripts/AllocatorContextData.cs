using System.Runtime.InteropServices;

/// <summary>
/// Who allocates (player index) and the next per-player generation for each allocator. 16 bytes; part of
/// InputAction and the network/replay format.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct AllocatorContextData
{
    /// <summary>
    /// Sequential layout makes field order part of the 16-byte format.
    /// </summary>
    public int playerIndex;
    public uint nextPropId;
    public uint nextNodeId;
    public uint nextConnectionPointId;
}
