/// <summary>
/// Pipe sizes; the names pick the prefabs <c>PipePrefabReal{type}</c> and the radii in Constants.pipeTypeRadii:
/// Large (0.25) is the ordinary pipe and the default, Small (0.1) the thin one, Medium (0.7) the big pipe
/// that Big Pipe Splitters split.
/// </summary>
public enum PipeType : byte
{
    /// <summary>
    /// Values follow declaration order, so inserting a member shifts later values.
    /// </summary>
    Large = 0,
    Small,
    Medium,
}
