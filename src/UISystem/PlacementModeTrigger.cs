/*
 * Turns a scene object into a shortcut that switches to a placement mode with one prop
 * preselected. Every frame, Update works out a state from the research unlock and the inventory
 * count. SetState then shows the matching one of three objects and tweens a child Light toward the
 * matching colour. Interact picks the regular or the distance-based placer and sets the prop it
 * places before asking InteractionModeSelector to switch modes. The tooltip is built once from the
 * prop's prototype cost and research.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Interactable that switches the player into a placement mode with a specific prop
/// preselected. Its state objects and light colour show whether the prop is locked,
/// researched but not affordable, or available.
/// </summary>
public class PlacementModeTrigger : MonoBehaviour, IInteractable, TooltipProvider
{
    public PropPrototypeId whatToPlace;
    public ResearchId enablingResearch = ResearchId.Base;

    // Use the distance-based placer instead of the regular one.
    public bool useDistanceBased;

    // Three visual states, ticked in Update: available (researched and affordable),
    // cantAfford (researched but not enough stock yet), locked (the enabling research
    // hasn't been unlocked yet). Only the matching object is shown at a time.
    public GameObject availableObject;
    public GameObject lockedObject;
    public GameObject cantAffordGameObject;
    /// <summary>
    /// Holds -1, 0 (locked), 1 (can't afford) or 2 (available).
    /// </summary>
    public int lastState;

    public Color availableColor = Color.lawnGreen;
    public Color lockedColor = Color.red;
    public Color cantAffordColor = Color.orange;

    public string primaryVerb = "Build";
    public bool doToolTip = true;

    private Tween colorTween;

    void OnEnable()
    {
        // Forcing -1 hides all three state objects and starts no tween, since -1 matches no case;
        // the next Update then picks the real state.
        SetState(-1, true);
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = primaryVerb ?? "";
        WorldData data = PiperMain.p.game.world.data;
        // Interaction is allowed once the enabling research is unlocked; no error message is given
        // either way.
        actionEnabled = data.researchData.getUnlocked(enablingResearch);
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        ObjectPlacerBase placer;
        if (useDistanceBased)
        {
            DistanceBasedOPI distanceBased = FindObjectOfType<DistanceBasedOPI>();
            if (distanceBased == null)
            {
                Debug.LogError("PlacementModeTrigger: useDistanceBased is true but no DistanceBasedOPI found in scene. Add the component and register it in InteractionModeSelector.allModes.");
                // Returns before any placer field is changed, so no mode switch happens.
                return;
            }
            placer = distanceBased;
        }
        else
        {
            placer = FindObjectOfType<ObjectPlacerInteraction>();
        }

        // These fields are set before the allModes check, so they stay set even if that check
        // refuses the switch.
        placer.cameFromSuperTool = true;
        placer.currentlyPlacing = whatToPlace;
        
        InteractionModeSelector ims = FindObjectOfType<InteractionModeSelector>();
        if (!ims.allModes.Contains(placer)) {
            Debug.LogError("PlacementModeTrigger: " + placer.GetType().Name + " is not in InteractionModeSelector.allModes. Add it to the list in the inspector.");
            return;
        }
        // The switch only goes ahead when the placer is registered in allModes.
        ims.SkipToMode(placer);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        WorldData data = PiperMain.p.game.world.data;
        return data.researchData.getUnlocked(enablingResearch);
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    void Update()
    {
        World world = PiperMain.p.game.world;
        PropPrototype prototype = PropPrototypes.instance[whatToPlace];
        int newState;
        // Locked takes priority over affordability. For example, with the research unlocked, a
        // craftCost of 5 and 3 items in stock, the state is 1; with 5 items it is 2.
        if (!world.data.researchData.getUnlocked(enablingResearch))
            newState = 0;
        else if (world.data.inventory.getCount(prototype.craftCostItemId) >= prototype.craftCost)
            newState = 2;
        else
            newState = 1;

        SetState(newState);
    }

    private void SetState(int newState, bool force = false)
    {
        // lastState only records the newest value; the objects and the colour tween below are
        // applied on every call.
        if (newState != lastState || force)
        {
            lastState = newState;
        }

        if( availableObject != null )
            availableObject.SetActive(newState == 2);
        if( cantAffordGameObject != null )
            cantAffordGameObject.SetActive(newState == 1);
        if( lockedObject != null )
            lockedObject.SetActive(newState == 0);

        switch (newState) {
            case 0:
                TweenColorTo(lockedColor);
                break;
            case 1:
                TweenColorTo(cantAffordColor);
                break;
            case 2:
                TweenColorTo(availableColor);
                break;
            default:
                break;
        }
    }

    private void TweenColorTo(Color color) {
        if (GetComponentInChildren<Light>() == null)
            return;

        // The running tween is killed so that two tweens never drive the light colour at once;
        // each new tween lasts one second.
        if (colorTween != null) colorTween.Kill(false);

        Light light = GetComponentInChildren<Light>();
        colorTween = light.DOColor(color, 1f);
    }

    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags) {
        // Returns an empty list rather than null when tooltips are off or the Normal tag is not
        // requested.
        if (!doToolTip)
            return new List<VisualElement>();

        if ((requestedTags & TooltipRequestTags.Normal) == 0)
            return new List<VisualElement>();

        TooltipElement tt = new TooltipElement();
        PropPrototypes.AddPropTooltipWithCostAndTech(tt, whatToPlace, enablingResearch,
            PropPrototypes.instance[whatToPlace].craftCost);
        return new List<VisualElement>{ tt };
    }

    /// <summary>
    /// Nothing changes after creation, because the tooltip content is fixed at build time.
    /// </summary>
    public void updateTooltips(TooltipRequestTags requestedTags) {
        
    }
}
