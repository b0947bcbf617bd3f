using UnityEngine;

/// <summary>
/// Binds the SourceSpark prototype to the shared MultiSourceBehaviour logic.
/// </summary>
public class SourceSparkBehaviour : MultiSourceBehaviour
{
    public SourceSparkBehaviour()
        : base(PropPrototypeId.SourceSpark)
    {
    }
}
