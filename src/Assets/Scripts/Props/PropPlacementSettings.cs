/// <summary>
/// Placement settings for a prop: an anchor prototype and an avoided prototype, distances
/// defaulting to 15, 3, 5 and 20, and cold and capacity flags.
/// </summary>
public class PropPlacementSettings {
    public PropPrototypeId anchorId;
    public PropPrototypeId avoidId;
    public bool            needsCold;

    public float anchorMaxDistance = 15;
    public float avoidMinDistance = 3;
    public float avoidDetectionRange = 5;
    public float anchorDetectionRange = 20;
    public bool usesColdCapacity = true;
    public bool anchorUsesCapacity;
}
