/// <summary>
/// What a connection point does. Input/Output carry a static fluid; IntermediateConnection pairs pass fluid through
/// (pipe spheres); a HiddenIntermediateOuter at index i passes through to the HiddenIntermediateInner at i + 1
/// (big pipe splitters). Reserved0/1 must not be used.
/// </summary>
public enum ConnectionPointType : byte
{
    /// <summary>
    /// Stored as a byte, so reordering members changes stored values.
    /// </summary>
    NONE = 0,
    Input,
    Output,
    IntermediateConnection,
    HiddenIntermediateOuter,
    HiddenIntermediateInner,
    Reserved0,
    Reserved1,
}
