using UnityEngine;
using UnityEngine.UIElements;

public interface IInteractable
{
    /// <summary>
    /// Returns text for left-click action
    /// </summary>
    /// <param name="text">Left-click action description</param>
    /// <param name="actionEnabled">Whether left-click action will succeed</param>
    /// <param name="errorMessage">For toggling Left-click action availability</param>
    void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage);

    /// <summary>
    /// Invoked once the left click interaction completes
    /// </summary>
    void Interact(InteractionMode interactionMode);

    /// <summary>
    /// Given interaction mode determines whether object will be possible to interact with
    /// </summary>
    /// <returns>True if interaction possible</returns>
    bool IsInteractable(InteractionMode interactionMode);

    GameObject GetGameObject();

    /// <summary>
    /// Given interaction mode determines whether object can be highlighted
    /// </summary>
    /// <returns>True if highlight possible</returns>
    public bool IsHighlightable(InteractionMode interactionMode)
    {
        // By default only finger interaction highlights; other modes must override this to
        // highlight.
        return interactionMode is FingerInteraction;
    }

    /// <summary>
    /// Returns object interaction time
    /// </summary>
    /// <returns>float seconds of left-click hold to interact</returns>
    public float interactionTime()
    {
        // Zero means a plain click completes the interaction with no hold needed.
        return 0f;
    }

    // --- Optional crosshair feedback ---

    public CrosshairStyle GetCrosshairStyle() => CrosshairStyle.Interact;
    /// <summary>
    /// These hooks are no-ops by default so an implementer overrides only the crosshair stages it
    /// uses.
    /// </summary>
    public void StartVisuals() { }
    public void UpdateVisuals() { }
    public void EndVisuals() { }
    public void ResetVisuals() { }

    /// <summary>
    /// Returns whether this object is being interacted with (e.g through an active UI popup)
    /// </summary>
    public bool IsBeingInteractedWith()
    {
        // False by default, so no object counts as busy unless it reports this itself.
        return false;
    }
}
