/*
 * A removable part on an access server prop. It checks research and inventory requirements from a
 * per-prototype part table, queues a collect action when used, shows or hides itself from the
 * prop's collected flag, and drives removal particles and a progress tween while held.
 * ErrorMessage is the shared gate: an empty string enables the verb, interaction and highlight
 * state.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class AccessServerRemovablePart : MachinePart, IInteractable, IGetHighlighted, TooltipProvider {
    /// <summary>
    /// Indexes this prototype's entry in Constants.multiPartCollectableMap and the access server's
    /// collected flags.
    /// </summary>
    public int partIndex;
    public HologramObject highlightObject;
    public ParticleSystem takenSystem;
    bool wasCollected;

    public float removeTime = 0.25f;
    public int deconParticles = 1000;

    Tween tween;
    float progress = 0f;
    TooltipElement _tooltip;

    public void GetPrimaryVerb(
        out string text, out bool actionEnabled, out string errorMessage) {
        text = "Remove";
        errorMessage = ErrorMessage();
        actionEnabled = errorMessage == "";
    }

    public string ErrorMessage() {
        PropPrototypeId propId = owner.GetComponent<PropBehaviour>().PropPrototypeId;
        var partData = Constants.multiPartCollectableMap[propId][partIndex];

        if (!PiperMain.p.game.world.data.researchData.getUnlocked(partData.requiredResearchId))
            return $"Requires research {partData.requiredResearchId}";

        // Checks run in order, so missing research is reported before a missing item. A needed
        // item of None skips the inventory check.
        if (partData.neededItem != InventoryItemPrototypeId.None && PiperMain.p.game.world.data.inventory.getCount(partData.neededItem) == 0)
            return $"Need 1x {partData.neededItem}";

        return "";
    }

    public void Interact(InteractionMode interactionMode) {
        // Interacting doesn't change state directly; it queues a CollectPartData action naming the
        // prop and part index, and visibility then follows the collected flag in
        // updateVisualization.
        PiperMain.p.game.inputActionManager.add(new CollectPartData {
            prop = new PropNetworkIdentifier(owner.GetComponent<PropBehaviour>()),
            partIndex = partIndex,
        });
    }

    public float interactionTime() {
        return removeTime;
    }

    public override unsafe void resetVisualization() {
        base.resetVisualization();

        unsafe {
            var prop = owner.GetComponent<PropBehaviour>().propHandle.p;
            // Hides the part when the prop already records it as collected.
            gameObject.SetActive(!owner.GetComponent<PropBehaviour>().propHandle.p->data.accessServer.getCollected(partIndex));
            wasCollected = prop->data.accessServer.getCollected(partIndex);
        }
    }

    public override unsafe void updateVisualization() {
        base.updateVisualization();

        unsafe {
            bool collected = owner.GetComponent<PropBehaviour>().propHandle.p->data.accessServer.getCollected(partIndex);
            wasCollected = collected;
            gameObject.SetActive(!wasCollected);
        }
    }

    public bool IsInteractable(InteractionMode interactionMode) {
        return ErrorMessage() == "";
    }

    public void HighlightOn() {
        if (highlightObject != null) {
            highlightObject.HologramVisibility(true);
            highlightObject.SetState(ErrorMessage() == "");
        }
    }

    public void HighlightOff() {
        if (highlightObject != null)
            highlightObject.HologramVisibility(false);
    }

    public GameObject GetGameObject() => gameObject;

    public new List<VisualElement> createTooltips(TooltipRequestTags requestedTags) {
        // Returns an empty list unless the Normal tag is requested, so this part adds nothing to
        // other tooltip requests.
        if ((requestedTags & TooltipRequestTags.Normal) == 0)
            return new List<VisualElement>();

        PropPrototypeId propId = owner.GetComponent<PropBehaviour>().PropPrototypeId;
        var partData = Constants.multiPartCollectableMap[propId][partIndex];

        _tooltip = PropRefundInfoTooltip.CreateForPart(Utils.FirstCharacterToUpper(partData.name), partData);
        return new List<VisualElement> { _tooltip };
    }

    public new void updateTooltips(TooltipRequestTags requestedTags) {
        if ((requestedTags & TooltipRequestTags.Normal) == 0)
            return;
        if (_tooltip != null)
            _tooltip.style.visibility = progress > 0 ? Visibility.Hidden : Visibility.Visible;
    }

    public void StartVisuals() {
        takenSystem.Play();
        // Tweens progress from 0 to 1 over removeTime with an ease-in curve; progress is the value
        // that UpdateVisuals and IsBeingInteractedWith read.
        tween = DOTween.To((x) => progress = x, 0, 1, interactionTime()).SetEase(Ease.InQuad);
        tween.Play();
        HighlightOff();
    }

    public void EndVisuals() {
        takenSystem.TriggerSubEmitter(0);
        ResetVisuals();
    }

    public void ResetVisuals() {
        takenSystem.Stop();
        // Killing the tween stops it writing progress, so the zero set next holds and
        // IsBeingInteractedWith then returns false.
        tween.Kill();
        progress = 0;
        UpdateVisuals();
    }

    public void UpdateVisuals() {
        var emission = takenSystem.emission;
        // Emission scales linearly with progress: at 0.5 with the default 1000, the rate is 500
        // per second. The hue runs from 0 to 120, and alpha stays at one half.
        emission.rateOverTime = progress * deconParticles;

        var main = takenSystem.main;
        var col = Utils.HSVToRGB(progress * 120, 1, 1);
        col.a = 0.5f;
        main.startColor = col;
    }

    public bool IsHighlightable(InteractionMode interactionMode) {
        // Only finger interaction highlights this part.
        return interactionMode is FingerInteraction;
    }

    public bool IsBeingInteractedWith() {
        return progress > 0;
    }

    public CrosshairStyle GetCrosshairStyle() {
        return CrosshairStyle.DeconstructHold;
    }
}
