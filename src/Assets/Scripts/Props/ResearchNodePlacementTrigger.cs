/*
 * Drives an in-world button that starts placing a research node for one research id. Each frame,
 * Update derives a state from the world's research data, its built-node records and the inventory,
 * and SetState swaps the indicator light's material to match. GetPrimaryVerb and IsInteractable
 * gate the action on the same locked and built checks. Interact points the scene's
 * ResearchNodePlacerInteraction at this research id and switches the InteractionModeSelector to
 * it. createTooltips keeps its elements in fields so updateTooltips can refresh them.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UIElements;

public class ResearchNodePlacementTrigger : MonoBehaviour, IInteractable, TooltipProvider, IGetHighlighted
{
    public ResearchId researchId;
    /// <summary>
    /// Research that must be unlocked before this node can be built; as IsResearchLocked checks,
    /// ResearchId.None means there is no prerequisite.
    /// </summary>
    public ResearchId enablingResearch;
    public string primaryVerb = "Build Research Node";
    public bool doToolTip = true;

    public Material unlockedMaterial;
    public Material lockedMaterial;
    public Material cantAffordMaterial;
    public Material placedMaterial;
    public Material readyMaterial;
    public MeshRenderer lightIndicator;
    public int lastState = 0;
    private Tween colorTween;
    public BaseIndicator highlightedIndicator;

    private WorkshopTooltip _tooltip;
    private TechInfoTooltip _techTooltip;

    void OnEnable()
    {
        // -1 matches no case in SetState, so the material stays as it is until the next Update
        // picks a real state; clearing the highlight stops a re-enabled trigger from starting
        // highlighted.
        SetState(-1, true);
        HighlightOff();
    }

    private bool IsResearchLocked()
    {
        if (enablingResearch == ResearchId.None)
            return false;
        return !PiperMain.p.game.world.data.researchData.getUnlocked(enablingResearch);
    }

    /// <summary>
    /// The error message uses the same order as actionEnabled: a locked prerequisite is reported
    /// before an already built node, and the message is empty only when the action is enabled.
    /// </summary>
    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = primaryVerb ?? "";
        bool locked = IsResearchLocked();
        bool nodeBuilt = PiperMain.p.game.world.data.researchNodesBuilt.getNodeBuilt(researchId);
        actionEnabled = !locked && !nodeBuilt;
        errorMessage = locked ? "Requires research" : (nodeBuilt ? "Already built" : "");
    }

    public void Interact(InteractionMode interactionMode)
    {
        var placerMode = FindObjectOfType<ResearchNodePlacerInteraction>();
        if (placerMode == null)
        {
            Debug.LogError("ResearchNodePlacementTrigger: no ResearchNodePlacerInteraction found in scene. Add the component and register it in InteractionModeSelector.allModes.");
            return;
        }
        placerMode.cameFromSuperTool = true;
        placerMode.researchIdToPlace = researchId;

        var modeSelector = FindObjectOfType<InteractionModeSelector>();
        if (!modeSelector.allModes.Contains(placerMode))
        {
            Debug.LogError("ResearchNodePlacementTrigger: " + placerMode.GetType().Name + " is not in InteractionModeSelector.allModes. Add it to the list in the inspector.");
            return;
        }
        modeSelector.SkipToMode(placerMode);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return !IsResearchLocked() &&
               !PiperMain.p.game.world.data.researchNodesBuilt.getNodeBuilt(researchId);
    }

    public void HighlightOn()
    {
        if (highlightedIndicator)
        {
            highlightedIndicator.SetState(true, false);
        }
    }

    public void HighlightOff()
    {
        if (highlightedIndicator)
        {
            highlightedIndicator.SetState(false, false);
        }
    }

    public GameObject GetGameObject() { return gameObject; }

    /// <summary>
    /// Picks a state each frame, in priority order: 0 when the research itself is unlocked, 1 when
    /// its node is built, 2 when the prerequisite is locked, 3 when the player cannot pay, 4
    /// otherwise. For example, with a node cost of 10 and 6 of the cost item in the inventory, an
    /// unbuilt node with no locked prerequisite ends in state 3.
    /// </summary>
    void Update()
    {
        // With no research id there is nothing to show, so the whole object deactivates itself.
        if (researchId == ResearchId.None)
        {
            gameObject.SetActive(false);
            return;
        }

        World world = PiperMain.p.game.world;

        if (world.data.researchData.getUnlocked(researchId))
        {
            SetState(0);
        }
        else if (world.data.researchNodesBuilt.getNodeBuilt(researchId))
        {
            SetState(1);
        }
        else if (IsResearchLocked())
        {
            SetState(2);
        }
        else
        {
            var researchNodeProto = PropPrototypes.instance[PropPrototypeId.ResearchNode];
            int playerScience = world.data.inventory.getCount(researchNodeProto.craftCostItemId);
            if (playerScience < researchNodeProto.craftCost)
            {
                SetState(3);
            }
            else
            {
                SetState(4);
            }
        }
    }

    /// <summary>
    /// The material is applied on every call from the stored lastState; a value outside 0 to 4,
    /// such as the -1 from OnEnable, leaves the current material unchanged.
    /// </summary>
    void SetState(int newState, bool force = false)
    {
        if ((newState != lastState) || force)
        {
            lastState = newState;
        }
        switch (lastState)
        {
            default:
                break;
            case 0:
                lightIndicator.material = unlockedMaterial;
                break;
            case 1:
                lightIndicator.material = placedMaterial;
                break;
            case 2:
                lightIndicator.material = lockedMaterial;
                break;
            case 3:
                lightIndicator.material = cantAffordMaterial;
                break;
            case 4:
                lightIndicator.material = readyMaterial;
                break;
        }
    }

    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        if (!doToolTip)
            return new List<VisualElement>();
        if ((requestedTags & TooltipRequestTags.Normal) == 0)
            return new List<VisualElement>();

        // Only researches with an entry in Constants.researchDescriptions get input fluid
        // connections; any other research gets a tooltip with an empty list.
        var inputFluids = new List<ConnectionPointPrototype>();
        if (Constants.researchDescriptions.TryGetValue(researchId, out var info))
        {
            foreach (var fluid in info.inputFluids)
                inputFluids.Add(new ConnectionPointPrototype
                {
                    connectionType = ConnectionPointType.Input,
                    staticItemType = fluid
                });
        }

        // Kept in fields because updateTooltips refreshes these same elements instead of building
        // new ones.
        _tooltip = WorkshopTooltip.Create(PropPrototypeId.ResearchNode, inputFluids);
        _techTooltip = TechInfoTooltip.Create(researchId);
        return new List<VisualElement> { _tooltip, _techTooltip };
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        if (!doToolTip)
            return;
        if ((requestedTags & TooltipRequestTags.Normal) == 0)
            return;

        bool nodeBuilt = PiperMain.p.game.world.data.researchNodesBuilt.getNodeBuilt(researchId);
        // The null-conditional calls cover an update that arrives before createTooltips has built
        // the tooltips.
        _tooltip?.Update(PropPrototypeId.ResearchNode, enablingResearch, nodeBuilt);
        _techTooltip?.Update();
    }
}
