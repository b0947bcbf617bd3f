using UnityEngine;

/// <summary>
/// Something that lights up while a tool points at it
/// </summary>
public interface IGetHighlighted
{
    /// <summary>
    /// ChangeHighlight follows each HighlightOn with HighlightOff once the highlight moves
    /// elsewhere.
    /// </summary>
    void HighlightOn();

    void HighlightOff();

    GameObject GetGameObject();
}
