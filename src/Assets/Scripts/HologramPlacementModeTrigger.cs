/*
 * Acts as a build point for a prop whose hologram is spawned on demand: SetWhatToPlace spawns the
 * HologramProp for the id and derives the unlocking research and placer choice, and interacting
 * sends the id to an object placer and switches to that interaction mode. Each frame Update maps
 * research unlock and affordability to state 1 or 0, driving the hologram's state and a child
 * Light's colour tween. Disabling destroys the hologram and clears the prop, so SetWhatToPlace
 * must run before the next Update after re-enabling, or the trigger hides itself again.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UIElements;

public class HologramPlacementModeTrigger : MonoBehaviour, IInteractable, TooltipProvider
{
    public PropPrototypeId whatToPlace;
    public bool useDistanceBased;
    public ResearchId enablingResearch = ResearchId.Base;
    public Color availableColor = Color.lawnGreen;
    public Color cantAffordColor = Color.orange;

    public HologramProp hologram;
    public int lastState;
    DG.Tweening.Tween colorTween;
    public string primaryVerb = "Build";

    public bool doToolTip = true;
    WorkshopTooltip _tooltip;

    private void OnEnable()
    {
        // Forcing -1 matches no switch case, so no tween starts and the hologram gets
        // SetState(false) until Update works out the real state.
        SetState(-1, true);
    }

    void OnDisable()
    {
        hologram.DestroyHologram();
        // Resets to None so a re-enabled trigger without a new SetWhatToPlace call deactivates
        // itself in Update.
        whatToPlace = PropPrototypeId.None;
    }

    public void SetWhatToPlace(PropPrototypeId id)
    {
        whatToPlace = id;
        hologram.SpawnHologram(id);
        enablingResearch = Constants.GetResearchThatUnlocks(whatToPlace);
        // An entry in propPlacementSettings routes Interact to DistanceBasedOPI instead of
        // ObjectPlacerInteraction.
        useDistanceBased = Constants.propPlacementSettings.ContainsKey(id);
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = primaryVerb ?? "";
        WorldData data = PiperMain.p.game.world.data;
        actionEnabled = data.researchData.getUnlocked(enablingResearch);
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        ObjectPlacerBase placer;
        if (useDistanceBased)
        {
            var distanceBasedPlacer = FindObjectOfType<DistanceBasedOPI>();
            // Without a DistanceBasedOPI in the scene the interaction logs an error and does
            // nothing.
            if (distanceBasedPlacer == null)
            {
                Debug.LogError("HologramPlacementModeTrigger: useDistanceBased is true but no DistanceBasedOPI found in scene. Add the component and register it in InteractionModeSelector.allModes.");
                return;
            }
            placer = distanceBasedPlacer;
        }
        else
        {
            placer = FindObjectOfType<ObjectPlacerInteraction>();
        }
        placer.cameFromSuperTool = true;
        placer.currentlyPlacing = whatToPlace;

        var selector = FindObjectOfType<InteractionModeSelector>();
        // The mode switch happens only for placers listed in allModes; an unlisted one logs an
        // error and the interaction ends.
        if (!selector.allModes.Contains(placer))
        {
            Debug.LogError($"HologramPlacementModeTrigger: {placer.GetType().Name} is not in InteractionModeSelector.allModes. Add it to the list in the inspector.");
            return;
        }
        selector.SkipToMode(placer);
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

    private void Update()
    {
        if (whatToPlace == PropPrototypeId.None)
        {
            gameObject.SetActive(false);
            return;
        }

        World world = PiperMain.p.game.world;
        PropPrototype pprototype = PropPrototypes.instance[whatToPlace];

        bool isUnlocked = world.data.researchData.getUnlocked(enablingResearch);
        // Affordable when the count of the craft-cost item reaches craftCost, e.g. 3 held against
        // a cost of 3 gives true, 2 gives false.
        bool canAfford = world.data.inventory.getCount(pprototype.craftCostItemId) >= pprototype.craftCost;
        int newState = (isUnlocked & canAfford) ? 1 : 0;
        // Called every frame; TweenColorTo kills and restarts the one-second light tween on each
        // call, even when the state is unchanged.
        SetState(newState, false);
    }

    private void SetState(int newState, bool force = false)
    {
        if (newState != lastState || force)
        {
            lastState = newState;
        }
        hologram.SetState(newState == 1);

        switch (newState)
        {
            case 0:
                TweenColorTo(cantAffordColor);
                break;
            case 1:
                TweenColorTo(availableColor);
                break;
        }

    }

    private void TweenColorTo(Color color)
    {
        if (GetComponentInChildren<Light>() == null)
        {
            return;
        }

        if (colorTween != null)
        {
            // Only one tween drives the Light's colour at a time.
            colorTween.Kill();
        }

        Light light = GetComponentInChildren<Light>();
        colorTween = light.DOColor(color, 1f);
    }

    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        if (!doToolTip)
            return new List<VisualElement>();

        if ((requestedTags & TooltipRequestTags.Normal) == 0)
            return new List<VisualElement>();

        _tooltip = WorkshopTooltip.Create(whatToPlace);
        return new List<VisualElement> { _tooltip };
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        if (!doToolTip)
            return;

        if ((requestedTags & TooltipRequestTags.Normal) == 0)
            return;
        _tooltip?.Update(whatToPlace, enablingResearch, false);
    }
}
