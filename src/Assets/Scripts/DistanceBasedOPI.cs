using UnityEngine;
using UnityEngine.UIElements;

public class DistanceBasedOPI : ObjectPlacerBase {

    /// <summary>
    /// reference to object with distance visuals behavior.
    /// </summary>
    public PropPlacementDistanceVisuals distanceVisuals;
    PropPlacementSettings _settings;

    public override ResearchId requiredResearch => ResearchId.Base;
    
    public override string GetUIID() => "distance-placer-mode";
    public override string GetEnglishName() => "Distance-Based Placer mode";

    void Awake()
    {
        // Visuals are bound to this placer's transform once, before any activation or update uses
        // them.
        distanceVisuals.Initialize(transform);
    }

    public override void ActivateMode()
    {
        // Settings are looked up before base activation so they are in place for the first
        // placement update. A missed lookup leaves _settings at its default rather than at the
        // previous item's settings.
        Constants.propPlacementSettings.TryGetValue(currentlyPlacing, out _settings);
        base.ActivateMode();
    }

    protected override void OnPlacementUpdate(Utils.PlacementInfo placement)
    {
        if (!placement.valid)
        {
            // no need to present distance visuals if cursor unpointed to any surface
            distanceVisuals.Cleanup();
            return;
        }

        distanceVisuals.Update(placement.position, placement.normal, _settings);
    }

    protected override bool IsPlacementAllowed(Utils.PlacementInfo placement, out string reason)
    {
        // let distance vusals decide whether placement is valid. Return its result
        return distanceVisuals.IsPlacementAllowed(placement.position, _settings, out reason);
    }

    protected override void OnDeactivateCleanup()
    {
        // Without this, visuals from the last valid position would stay visible after the mode is
        // left.
        distanceVisuals.Cleanup();
    }
}
