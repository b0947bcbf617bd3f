/*
 * One removable part of a multi-part prop. The part's name, research requirement and needed item
 * come from a table keyed by the owner's prop prototype id and partIndex, while whether it has
 * been collected is read from the owner's prop data. CanBeCollected and ErrorMessage gate the
 * interaction, and Interact hands the part to the owning MultiPartCollectable to collect.
 * StartVisuals, EndVisuals and ResetVisuals drive a tweened progress value that feeds the particle
 * system and hides the tooltip while collection runs. Init must run before the child-dependent
 * checks.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class CollectablePart : MachinePart, IInteractable, IGetHighlighted, TooltipProvider {
    private CollectablePart[] childParts;
    public string verb = "Disassemble";
    public int partIndex;
    GameObject highlight;

    public float collectTime = 0.25f;
    public ParticleSystem collectedSystem;
    public int deconParticles = 300;
    public CollectablePart RequiredPriorPart;

    Tween tween;
    float progress = 0f;

    PropRefundInfoTooltip _tooltip;

    public float interactionTime() {
        return collectTime;
    }

    public void Init() {
        // GetComponentsInChildren includes this component and every descendant, not only direct
        // children, so the filter leaves all nested parts except this one.
        childParts = GetComponentsInChildren<CollectablePart>().Where(c => c != this).ToArray();
        highlight = GameObject.Find("Highlight");
    }

    public string GetPartName() {
        PropPrototypeId propId = owner.GetComponent<MultiPartCollectable>().PropPrototypeId;
        var partData = Constants.multiPartCollectableMap[propId][partIndex];
        return partData.name;
    }

    /// <summary>
    /// Collectable only when the prior part is collected, every nested part is collected and itself
    /// passes this check recursively, the research is unlocked and, if an item is needed, at least
    /// one is in the inventory.
    /// </summary>
    public virtual bool CanBeCollected() {
        PropPrototypeId propId = owner.GetComponent<MultiPartCollectable>().PropPrototypeId;
        var partData = Constants.multiPartCollectableMap[propId][partIndex];
        unsafe {
            Prop* prop = owner.GetComponent<MultiPartCollectable>().propHandle.p;

            if (RequiredPriorPart != null && !prop->data.multiPart.getCollected(RequiredPriorPart.partIndex))
                return false;
            foreach (var child in childParts) {
                if (!prop->data.multiPart.getCollected(child.partIndex))
                    return false;
                if (!child.CanBeCollected())
                    return false;
            }
        }

        if (!PiperMain.p.game.world.data.researchData.getUnlocked(partData.requiredResearchId))
            return false;

        if (partData.neededItem != InventoryItemPrototypeId.None
            && PiperMain.p.game.world.data.inventory.getCount(partData.neededItem) == 0) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the first blocker found, checking research, then needed item, then prior part, then
    /// nested parts; an empty string means nothing blocks, which GetPrimaryVerb and IsInteractable
    /// rely on.
    /// </summary>
    public virtual string ErrorMessage() {
        PropPrototypeId propId = owner.GetComponent<MultiPartCollectable>().PropPrototypeId;
        var partData = Constants.multiPartCollectableMap[propId][partIndex];

        if (!PiperMain.p.game.world.data.researchData.getUnlocked(partData.requiredResearchId))
            return $"Requires research {partData.requiredResearchId}";

        if (partData.neededItem != InventoryItemPrototypeId.None
            && PiperMain.p.game.world.data.inventory.getCount(partData.neededItem) == 0) {
            return $"Need 1x {partData.neededItem}";
        }

        unsafe {
            Prop* prop = owner.GetComponent<MultiPartCollectable>().propHandle.p;

            if (RequiredPriorPart != null && !prop->data.multiPart.getCollected(RequiredPriorPart.partIndex)) {
                return $"{Utils.FirstCharacterToUpper(RequiredPriorPart.GetPartName())} must be removed first";
            }

            foreach (var child in childParts) {
                child.ErrorMessage();
                if (!prop->data.multiPart.getCollected(child.partIndex)) {
                    return $"{Utils.FirstCharacterToUpper(child.GetPartName())} must be removed first";
                }
            }
        }

        return "";
    }

    /// <summary>
    /// Returns indexes of this part and its collectable children that are not yet collected
    /// </summary>
    public unsafe List<int> GetIndexesToCollect() {
        Prop* prop = owner.GetComponent<MultiPartCollectable>().propHandle.p;
        var indexes = new List<int>();
        // An already collected part yields an empty list, so nothing below it is returned either.
        if (prop->data.multiPart.getCollected(partIndex))
            return indexes;
        indexes.Add(partIndex);
        foreach (var child in childParts) {
            // Only children that pass CanBeCollected are recursed into; the rest are left out of
            // the result.
            if (child.CanBeCollected()) {
                var childIndexes = child.GetIndexesToCollect();
                indexes = indexes.Concat(childIndexes).ToList();
            }
        }
        return indexes;
    }

    public void GetPrimaryVerb(
        out string text, out bool actionEnabled, out string errorMessage) {
        PropPrototypeId propId = owner.GetComponent<MultiPartCollectable>().PropPrototypeId;
        var partData = Constants.multiPartCollectableMap[propId][partIndex];

        // Combines the verb, the prop prototype's name and the capitalised part name, separated by
        // spaces.
        text = verb + " " + PropPrototypes.instance[propId].name + " " + 
            Utils.FirstCharacterToUpper(partData.name);
        errorMessage = ErrorMessage();
        // The action is enabled exactly when ErrorMessage reports no blocker.
        actionEnabled = errorMessage == "";
    }

    public void Interact(InteractionMode interactionMode) {
        owner.GetComponent<MultiPartCollectable>().CollectPart(this);
    }

    public bool IsInteractable(InteractionMode interactionMode) {
        return ErrorMessage() == "";
    }

    public void HighlightOn() {
    }

    public void HighlightOff() {
    }

    public GameObject GetGameObject() => gameObject;

    /// <summary>
    /// The new modifier hides the inherited member: calls through TooltipProvider reach this
    /// version, calls through a MachinePart reference reach the inherited one.
    /// </summary>
    public new List<VisualElement> createTooltips(TooltipRequestTags requestedTags) {
        // Only requests that include the Normal tag produce a tooltip; others get an empty list.
        if ((requestedTags & TooltipRequestTags.Normal) == 0)
            return new List<VisualElement>();
        PropPrototypeId propId = owner.GetComponent<MultiPartCollectable>().PropPrototypeId;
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
        if (collectedSystem != null)
            collectedSystem.Play();
        // Tweens progress from 0 to 1 over collectTime with a quadratic ease-in, so the effects
        // start slowly and speed up toward the end.
        tween = DOTween.To((x) => progress = x, 0, 1, interactionTime()).SetEase(Ease.InQuad);
        tween.Play();
        HighlightOff();
    }

    public void EndVisuals() {
        if (collectedSystem != null)
            collectedSystem.TriggerSubEmitter(0);
        ResetVisuals();
    }

    public void ResetVisuals() {
        if (collectedSystem != null)
            collectedSystem.Stop();
        // Killing the tween first stops it from writing progress again after it is zeroed below.
        tween.Kill();
        progress = 0;
        // Reapplying after zeroing sets the emission rate back to 0.
        UpdateVisuals();
    }

    public void UpdateVisuals() {
        if (collectedSystem == null)
            return;
        var emission = collectedSystem.emission;
        // The emission rate scales linearly with progress: at 0.5 with 300 particles it emits 150
        // per second.
        emission.rateOverTime = progress * deconParticles;

        var main = collectedSystem.main;
        // The hue argument runs from 0 to 120 as progress goes from 0 to 1, with alpha fixed at
        // 0.5.
        var col = Utils.HSVToRGB(progress * 120, 1, 1);
        col.a = 0.5f;
        main.startColor = col;
    }

    public bool IsHighlightable(InteractionMode interactionMode) {
        // Only finger interaction highlights a part; every other mode returns false.
        return interactionMode is FingerInteraction;
    }

    public bool IsBeingInteractedWith() {
        return progress > 0;
    }
}
