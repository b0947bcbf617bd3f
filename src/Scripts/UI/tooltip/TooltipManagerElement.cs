/*
 * Decides each frame which tooltip panels appear under the crosshair. update first resets
 * everything when the interaction mode changes. It then either shows the mode's own override list
 * or looks up a TooltipProvider on the raycast hit and builds that provider's tooltips after a
 * short dwell. Built panels are refreshed in place each frame, or rebuilt once MarkTooltipDirty
 * has been called and more than the refresh interval of ticks has passed. currentTooltips mirrors
 * the element's children so visibility can be set per panel, and ClearAll empties both together.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class TooltipManagerElement : VisualElement
{
    private TooltipProvider previousTooltipProvider;
    private bool builtForCurrentTarget;
    private List<VisualElement> previousOverrideTooltips;
    private InteractionMode previousMode;
    public bool canTipThroughWalls;

    private readonly List<VisualElement> currentTooltips = new();

    /// <summary>
    /// Raycast hits farther away than this distance give no tooltip.
    /// </summary>
    public float tipViewDistance = 5;
    private InteractionModeSelector modeSelector;
    /// <summary>
    /// Ticks that must pass after MarkTooltipDirty before a rebuild; if marked at tick 100, the
    /// rebuild happens at tick 121, the first tick above 120.
    /// </summary>
    private ulong dirtyRefreshTime = 20;
    /// <summary>
    /// Zero means no rebuild is pending.
    /// </summary>
    private ulong wasDirtyOnTick = 0;
    private float dwellTimer = 0f;
    private const float tooltipDelaySeconds = 0.4f;

    public void MarkTooltipDirty()
    {
        wasDirtyOnTick = PiperMain.p.game.world.data.currentTick;
    }

    public TooltipManagerElement()
    {
        modeSelector = UnityEngine.Object.FindFirstObjectByType<InteractionModeSelector>();
    }


    public void update()
    {
        InteractionMode currentMode = modeSelector.CurrentMode;
        if (currentMode != previousMode)
        {
            ClearAll();
            previousTooltipProvider = null;
            previousOverrideTooltips = null;
            builtForCurrentTarget = false;
            dwellTimer = 0f;
            previousMode = currentMode;
        }
        if (currentMode != null && currentMode.TryOverrideTooltips(out List<VisualElement> overrideTooltips))
        {
            overrideModeUpdate(overrideTooltips);
            return;
        }
        tagRequestUpdate(currentMode);
    }


    private void overrideModeUpdate(List<VisualElement> tooltips)
    {
        previousTooltipProvider = null;
        builtForCurrentTarget = false;
        // The lists are compared by reference, so a mode that returns the same list instance every
        // frame keeps its elements instead of re-adding them.
        if (tooltips != previousOverrideTooltips)
        {
            ClearAll();
            foreach (VisualElement tooltip in tooltips)
            {
                Add(tooltip);
                currentTooltips.Add(tooltip);
            }
            previousOverrideTooltips = tooltips;
        }
        foreach (VisualElement tooltip in currentTooltips)
        {
            // Panels with no children are hidden rather than removed.
            tooltip.visible = tooltip.childCount != 0;
        }
    }

    private void tagRequestUpdate(InteractionMode currentMode)
    {
        // Leaving override mode drops the override panels before the normal crosshair lookup
        // resumes.
        if (previousOverrideTooltips != null)
            ClearAll();
        previousOverrideTooltips = null;
        TooltipProvider tipProvider = getTooltipProviderUnderCrosshair();
        TooltipRequestTags tags = currentMode == null ? TooltipRequestTags.CurrentState : currentMode.RequestedTooltipTags;

        bool targetChanged = tipProvider != previousTooltipProvider;
        bool walking = PiperMain.p.game.playerObject.IsWalking;


        // The dwell timer restarts on a new target or while the player walks; at 60 frames per
        // second it takes about 24 still frames on one target to reach 0.4 s.
        if (targetChanged || walking)
        {
            dwellTimer = 0f;
        }
        else
        {
            dwellTimer += Time.deltaTime;
        }

        if (targetChanged)
        {
            if (currentTooltips.Count > 0)
                ClearAll();
            builtForCurrentTarget = false;
        }

        // Once built for a target, the panels stay even if the player starts walking, because
        // builtForCurrentTarget resets only when the target changes.
        if (tipProvider != null && dwellTimer >= tooltipDelaySeconds && !builtForCurrentTarget)
        {
            foreach (VisualElement tooltip in tipProvider.createTooltips(tags))
            {
                Add(tooltip);
                currentTooltips.Add(tooltip);
            }
            builtForCurrentTarget = true;
        }

        if (currentTooltips.Count > 0)
        {
            ulong currTick = PiperMain.p.game.world.data.currentTick;
            if (wasDirtyOnTick > 0 && currTick > wasDirtyOnTick + dirtyRefreshTime)
            {
                wasDirtyOnTick = 0;
                ClearAll();
                foreach (VisualElement tooltip in tipProvider.createTooltips(tags))
                {
                    Add(tooltip);
                    currentTooltips.Add(tooltip);
                }
            }
            else
            {
                tipProvider.updateTooltips(tags);
            }

            foreach (VisualElement tooltip in currentTooltips)
            {
                tooltip.visible = tooltip.childCount != 0;
            }
        }

        previousTooltipProvider = tipProvider;
    }

    private void ClearAll()
    {
        currentTooltips.Clear();
        Clear();
    }

    private TooltipProvider getTooltipProviderUnderCrosshair()
    {
        FirstPersonController playerObject = PiperMain.p.game.playerObject;

        if (playerObject.raycastHitsCount == 0 ||
            playerObject.raycastHits[0].distance > tipViewDistance)
        {
            return null;
        }

        RaycastHit hit = playerObject.raycastHits[0];

        // LAYER_TERRAIN is compared as a layer mask, so the hit's layer index is shifted into a
        // single bit first; terrain hits never yield a tooltip.
        if ((1 << hit.collider.gameObject.layer) == Constants.LAYER_TERRAIN)
            return null;

        return hit.collider.GetComponent<TooltipProvider>();
    }

    /// <summary>Clears all active tooltip elements.</summary>
    public void ClearTooltip()
    {
        ClearAll();
    }
}
