/*
 * Base class for the player's tool modes. SetupMode stores the UI root, finds the GameHud and
 * disables the component. ActivateMode and DeactivateMode toggle enabled and write or clear the
 * HUD mode text and prompts, while ModeUpdate and UpdateHighlight are per-frame hooks that
 * subclasses override. SetupMode must run before activation, because gameHud is only assigned
 * there. ChangeHighlight is where _highlighted changes, pairing HighlightOff on the old object
 * with HighlightOn on the new one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public abstract class InteractionMode : MonoBehaviour
{
    /// <summary>
    /// Sprite used in selector UI
    /// </summary>
    public Sprite toolbarSprite;

    /// <summary>
    /// Root of selector UI
    /// </summary>
    protected VisualElement uiRoot;

    /// <summary>
    /// Identifier of the mode's UI
    /// </summary>
    public string uiID => GetUIID();

    /// <summary>
    /// Readable name of given mode
    /// </summary>
    public string englishModeName => GetEnglishName();

    // Marks whether was activated via supertool or not
    public bool cameFromSuperTool = false;
    public bool visibleOnToolbar = false;

    protected GameHud gameHud;

    /// <summary>
    /// Maximum raycast hit distance for highlighting and interacting in the finger mode, also
    /// passed to the HUD tooltips on activation.
    /// </summary>
    public float interactDistance = 5f;

    public virtual string GetUIID()
    {
        return "default-mode";
    }
    public virtual string GetEnglishName()
    {
        return "Default Interaction mode";
    }

    /// <summary>
    /// The GameObject currently highlighted, or null. Change it through ChangeHighlight so
    /// highlight effects stay paired.
    /// </summary>
    protected GameObject _highlighted = null;

    public abstract ResearchId requiredResearch { get; }

    public virtual void SetupMode(VisualElement root)
    {
        uiRoot = root;
        gameHud = Object.FindObjectOfType<GameHud>();
        enabled = false;
    }

    public virtual void ActivateMode()
    {
        gameHud.ChangeModeText(englishModeName);
        enabled = true;
        gameHud.SetTooltipValues(false, interactDistance);
    }
    public virtual void DeactivateMode()
    {
        gameHud.ChangeModeText("");
        gameHud.ChangeLeftClickPrompt("", true, "");
        gameHud.ChangeRightClickPrompt("", true, "");
        gameHud.ClearCrosshairProgress();
        enabled = false;
        // Clears the supertool flag, so a later activation is not treated as coming from the
        // supertool.
        cameFromSuperTool = false;
    }

    public virtual void UpdateHighlight()
    {
        // Defined in derived modes
    }

    public virtual bool ModeUpdate()
    {
        return false;
    }

    public virtual bool ObjectOfInterestUnderCursor()
    {
        return false;
    }

    public virtual bool TryOverrideTooltips(out List<VisualElement> tooltips)
    {
        tooltips = null;
        return false;
    }

    public virtual TooltipRequestTags RequestedTooltipTags => TooltipRequestTags.Normal;

    /// <summary>
    /// Looks up requiredResearch in the world's research data. Subclasses may override it to skip
    /// that lookup.
    /// </summary>
    public virtual bool IsUnlocked()
    {
        return PiperMain.p.game.world.data.researchData.getUnlocked(requiredResearch);
    }

    /// <summary>
    /// Passing the object that is already highlighted still runs HighlightOff and then HighlightOn.
    /// An old hold-type interactable, one with interactionTime above zero, also gets ResetVisuals
    /// so its partial hold feedback is cleared.
    /// </summary>
    protected void ChangeHighlight(GameObject newHighlight = null)
    {
        if (_highlighted != null)
        {
            IGetHighlighted oldHighlight = _highlighted.GetComponent<IGetHighlighted>();
            oldHighlight?.HighlightOff();
            IInteractable oldInteractable = _highlighted.GetComponent<IInteractable>();
            if (oldInteractable != null && oldInteractable.interactionTime() > 0f)
            {
                oldInteractable.ResetVisuals();
            }
        }

        _highlighted = newHighlight;

        if (_highlighted != null)
        {
            IGetHighlighted newHighlightable = _highlighted.GetComponent<IGetHighlighted>();
            newHighlightable?.HighlightOn();
        }
    }
}
