/// <summary>
/// Colour state of a StatReadoutElement's value.
/// </summary>
public enum StatReadoutState
{
    Normal,
    Warning,
    Danger,
}
