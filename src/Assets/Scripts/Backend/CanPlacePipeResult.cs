/// <summary>
/// Whether a pipe segment can be placed, and if not, why and whether a detour may be tried
/// </summary>
public struct CanPlacePipeResult
{
    public bool canPlace;
    public bool allowAltPath;
    public string errorMessage;
}
