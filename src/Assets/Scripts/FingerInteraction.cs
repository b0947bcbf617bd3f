/*
 * Lets the player use objects that carry an IInteractable component, either at once on a left
 * click or after holding the left button for the object's interactionTime. Each frame ModeUpdate
 * first refreshes the highlight from the player's first raycast hit. It then cancels a hold whose
 * target changed, stopped accepting interaction or was released, and starts, advances or completes
 * a hold. Finally it refreshes the HUD prompts. A hold completes only while _holdTarget is still
 * the highlighted object's interactable.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class FingerInteraction : InteractionMode
{
    public LayerMask interactionLayerMask;
    public LayerMask blockingLayerMask;

    /// <summary>
    /// Seconds the left button has been held on _holdTarget. It is reset to zero when a hold
    /// completes, is cancelled or the mode deactivates.
    /// </summary>
    private float holdTime = 0.0f;
    /// <summary>
    /// The interactable currently being held on, or null when no hold is in progress.
    /// </summary>
    private IInteractable _holdTarget = null;

    public override ResearchId requiredResearch => ResearchId.Base;

    public override string GetUIID() => "finger-mode";
    public override string GetEnglishName() => "Interaction mode";

    /// <summary>
    /// Expects _highlighted to be set and to carry an IInteractable. If that object no longer
    /// accepts interaction, nothing happens and the highlight stays.
    /// </summary>
    protected void InteractWithHighlighted()
    {
        IInteractable highlightInteractable = _highlighted.GetComponent<IInteractable>();
        if (!highlightInteractable.IsInteractable(this))
        {
            return;
        }

        highlightInteractable.Interact(this);
        ChangeHighlight(null);
    }

    /// <summary>
    /// Fills the left-click prompt from the highlighted object's primary verb, showing the hold bar
    /// only when its interactionTime is above zero, and applies its crosshair style. Both prompts
    /// are cleared instead when nothing is highlighted, when the object has no IInteractable, when
    /// it reports it is already being interacted with, or when it is not highlightable in this
    /// mode.
    /// </summary>
    protected void UpdateInteractionUI() 
    {
        if (_highlighted != null && _highlighted.GetComponent<IInteractable>() != null && !_highlighted.GetComponent<IInteractable>().IsBeingInteractedWith()) {
            IInteractable interactable = _highlighted.GetComponent<IInteractable>();
            if (interactable != null && interactable.IsHighlightable(this))
            {
                string leftText;
                bool leftEnabled;
                string leftReason;
                interactable.GetPrimaryVerb(out leftText, out leftEnabled, out leftReason);
                bool showHoldBar = interactable.interactionTime() > 0f;
                gameHud.ChangeLeftClickPrompt(leftText, leftEnabled, leftReason, showHoldBar);
                gameHud.SetCrosshairStyle(interactable.GetCrosshairStyle());
                return;
            }
        }
        gameHud.ChangeLeftClickPrompt("", true, "");
        gameHud.ChangeRightClickPrompt("", true, "");
    }

    public override void ActivateMode()
    {
        base.ActivateMode();

        // Refreshes the prompts right away for whatever is already highlighted, instead of waiting
        // for the next ModeUpdate.
        UpdateInteractionUI();

        // Tool has no action on right click
        gameHud.ChangeRightClickPrompt("", true, "", false);
    }

    public override void DeactivateMode()
    {
        // Clears any unfinished hold, its visuals and its crosshair progress before the base class
        // clears the prompts, then drops the highlight.
        if (_holdTarget != null)
        {
            _holdTarget.ResetVisuals();
            _holdTarget = null;
        }
        holdTime = 0.0f;
        gameHud.ClearCrosshairProgress();
        base.DeactivateMode();
        ChangeHighlight(null);
    }

    /// <summary>
    /// Every path through this method returns false.
    /// </summary>
    public override bool ModeUpdate()
    {
        // Set when a hold is cancelled this frame, so the same frame cannot immediately start a
        // new hold on the highlighted object.
        bool cancelInteract = false;

        UpdateHighlight();

        // Release cancels any in-progress hold
        if (_holdTarget != null)
        {
            // A hold survives only while the highlight resolves to the same IInteractable and that
            // object still accepts interaction. Any change, or releasing the left button, cancels
            // it.
            bool stillTargetingSame =
                _highlighted != null &&
                _highlighted.GetComponent<IInteractable>() == _holdTarget &&
                _holdTarget.IsInteractable(this);

            if (!stillTargetingSame || !InputFixed.GetMouseButton(0))
            {
                _holdTarget.ResetVisuals();
                gameHud.ClearCrosshairProgress();
                _holdTarget = null;
                holdTime = 0.0f;
                cancelInteract = true;
            }
        }

        if (_highlighted != null)
        {
            IInteractable interactable = _highlighted.GetComponent<IInteractable>();
            if (interactable != null)
            {
                // An interactionTime of exactly zero, the interface default, means an instant
                // interaction. Any positive value takes the hold path below.
                if (interactable.interactionTime() == 0f)
                {
                    // Instant interact — left-click fires immediately
                    if (interactable.IsInteractable(this))
                    {
                        if (InputFixed.GetMouseButtonDown(0))
                        {
                            // InteractWithHighlighted already clears the highlight, so the
                            // ChangeHighlight(null) that follows finds nothing to switch off.
                            // Returning early skips this frame's prompt refresh.
                            interactable.EndVisuals();
                            InteractWithHighlighted();
                            ChangeHighlight(null);
                            return false;
                        }
                    }
                }
                else
                {
                    // Hold-to-interact — left-click-hold
                    if (_holdTarget == null && !cancelInteract
                        && InputFixed.GetMouseButtonDown(0)
                        && interactable.IsInteractable(this))
                    {
                        // A new hold starts only on the press frame, only when no hold is active,
                        // and only when none was cancelled this frame.
                        _holdTarget = interactable;
                        holdTime = 0f;
                        interactable.StartVisuals();
                    }

                    if (_holdTarget == interactable)
                    {
                        // Progress is holdTime divided by interactionTime: with an interactionTime
                        // of 2 and 0.5 s held, the crosshair shows 0.25. The interaction fires on
                        // the first frame holdTime exceeds interactionTime, and the hold state is
                        // then reset.
                        holdTime += Time.deltaTime;
                        gameHud.SetCrosshairProgress(holdTime / _holdTarget.interactionTime());
                        interactable.UpdateVisuals();
                        if (holdTime > interactable.interactionTime())
                        {
                            interactable.EndVisuals();
                            gameHud.ClearCrosshairProgress();
                            InteractWithHighlighted();
                            ChangeHighlight(null);
                            _holdTarget = null;
                            holdTime = 0f;
                            return false;
                        }
                    }
                }
            }
        }

        UpdateInteractionUI();
        return false;
    }

    

    /// <summary>
    /// Highlights the IInteractable on the nearest raycast hit when that hit is within
    /// interactDistance and highlightable in this mode. ChangeHighlight is called only when the
    /// target object changes, so HighlightOn is not repeated every frame. Every other case clears
    /// the highlight.
    /// </summary>
    public override void UpdateHighlight()
    {
        FirstPersonController c = PiperMain.p.game.playerObject;
        if (c.raycastHitsCount > 0 && c.raycastHits[0].distance <= interactDistance)
        {
            RaycastHit hit = c.raycastHits[0];
            IInteractable interactable = hit.collider.GetComponent<IInteractable>();
            if (interactable != null && interactable.IsHighlightable(this))
            {
                if (_highlighted == null || _highlighted != interactable.GetGameObject()) ChangeHighlight(interactable.GetGameObject());
            }
            else if (_highlighted != null)
            {
                ChangeHighlight(null);
            }
        }
        else if (_highlighted != null)
        {
            ChangeHighlight(null);
        }
    }

    /// <summary>
    /// True when the first raycast hit within interactDistance has an IInteractable. Unlike
    /// UpdateHighlight, it skips the highlightable check.
    /// </summary>
    public override bool ObjectOfInterestUnderCursor()
    {
        FirstPersonController c = PiperMain.p.game.playerObject;
        return c.raycastHitsCount > 0 && c.raycastHits[0].distance <= interactDistance && c.raycastHits[0].collider.GetComponent<IInteractable>() != null;
    }

    /// <summary>
    /// Bypasses the research lookup in InteractionMode.IsUnlocked.
    /// </summary>
    public override bool IsUnlocked()
    {
        return true; // unlocked from the start
    }
}
