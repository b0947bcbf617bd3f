/*
 * A removable part of a multi-part prop that the player takes off by holding an interaction.
 * Whether it can be removed is checked against the data entry for the owner prop's prototype and
 * this part index, which gives a research requirement and an optional needed item. Interacting
 * does not change state directly. It queues a collect action, and the part shows or hides itself
 * from the prop's collected flag when visualization is reset or updated. StartVisuals starts a
 * tween that drives the shared progress value, and UpdateVisuals turns that value into particle
 * rate and colour. EndVisuals and ResetVisuals set progress back to zero.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UIElements;

public class SourceRemovablePart : MachinePart, IInteractable, IGetHighlighted, TooltipProvider
{
    public int partIndex;
    public float removeTime = 0.25f;
    public ParticleSystem takenSystem;
    public int deconParticles = 1000;

    public HologramObject highlightObject;
    bool wasCollected = false;

    Tween tween;
    float progress = 0;
    private PropRefundInfoTooltip _tooltip;

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "Remove";
        errorMessage = ErrorMessage();
        // An empty error string is the only case that enables the action; IsInteractable and
        // HighlightOn use the same test.
        actionEnabled = errorMessage == "";
    }

    public string ErrorMessage()
    {
        PropPrototypeId propPrototypeId = owner.GetComponent<PropBehaviour>().PropPrototypeId;
        // The entry is looked up by the owner's prop prototype and then by partIndex, so partIndex
        // must address an entry for that prototype.
        var data = Constants.multiPartCollectableMap[propPrototypeId][partIndex];

        // Research is checked before the item, so a part missing both reports only the research
        // requirement.
        if (!PiperMain.p.game.world.data.researchData.getUnlocked(data.requiredResearchId))
        {
            return $"Requires research {data.requiredResearchId}";
        }

        // None means no item is needed. Otherwise only a count of zero blocks removal; nothing
        // here consumes the item.
        if (data.neededItem != InventoryItemPrototypeId.None)
        {
            if (PiperMain.p.game.world.data.inventory.getCount(data.neededItem) == 0)
            {
                return $"Need 1x {data.neededItem}";
            }
        }

        return "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        // The collected flag is not changed here; the queued action carries the prop and part
        // index, and updateVisualization later hides the part once the prop reports it collected.
        PiperMain.p.game.inputActionManager.add(new CollectPartData
        {
            prop = new PropNetworkIdentifier(owner.GetComponent<PropBehaviour>()),
            partIndex = partIndex
        });
    }

    public float interactionTime()
    {
        return removeTime;
    }


    public override unsafe void resetVisualization()
    {
        base.resetVisualization();
        Prop* prop = owner.GetComponent<PropBehaviour>().propHandle.p;
        // The part stays active only while the prop has not marked this index as collected.
        gameObject.SetActive(!(*owner.GetComponent<PropBehaviour>().propHandle.p).data.multiPart.getCollected(partIndex));
        wasCollected = prop->data.multiPart.getCollected(partIndex);
    }

    public override unsafe void updateVisualization()
    {
        base.updateVisualization();
        bool collected = (*owner.GetComponent<PropBehaviour>().propHandle.p).data.multiPart.getCollected(partIndex);
        wasCollected = collected;
        gameObject.SetActive(!wasCollected);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return ErrorMessage() == "";
    }

    public void HighlightOn()
    {
        if (highlightObject != null)
        {
            highlightObject.HologramVisibility(true);
            highlightObject.SetState(ErrorMessage() == "");
        }
    }

    public void HighlightOff()
    {
        if (highlightObject != null)
        {
            highlightObject.HologramVisibility(false);
        }
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }
    // TooltipProvider Impl

    public List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        // This is a bit-flag test: requests without the Normal tag get an empty list.
        if ((requestedTags & TooltipRequestTags.Normal) == 0)
        {
            return new List<VisualElement>();
        }

        var propPrototypeId = owner.GetComponent<PropBehaviour>().PropPrototypeId;
        var data = Constants.multiPartCollectableMap[propPrototypeId][partIndex];
        // The tooltip is kept so updateTooltips can toggle it; each call replaces the stored
        // reference.
        _tooltip = PropRefundInfoTooltip.CreateForPart(Utils.FirstCharacterToUpper(data.name), data);
        return new List<VisualElement> { _tooltip };
    }

    public void updateTooltips(TooltipRequestTags requestedTags)
    {
        if ((requestedTags & TooltipRequestTags.Normal) == 0)
        {
            return;
        }

        if (_tooltip is not null)
        {
            // The tooltip is hidden while a removal hold is under way, when progress is above
            // zero.
            _tooltip.style.visibility = progress > 0 ? Visibility.Hidden : Visibility.Visible;
        }
    }

    public void StartVisuals()
    {
        takenSystem.Play();
        // Progress goes from 0 to 1 over removeTime with an InQuad ease. For example, with 0.25 s,
        // progress is 0.25 at 0.125 s. The tween is stored so ResetVisuals can kill it.
        tween = DOTween.To(x => { progress = x; }, 0, 1f, interactionTime()).SetEase(Ease.InQuad);
        tween.Play();

        HighlightOff();
    }

    public void EndVisuals()
    {
        // Sub-emitter 0 fires first, then ResetVisuals stops the system and clears progress.
        takenSystem.TriggerSubEmitter(0);
        ResetVisuals();
    }

    public void ResetVisuals()
    {
        takenSystem.Stop();
        tween.Kill();
        progress = 0;
        // With progress at zero, this sets the emission rate to zero.
        UpdateVisuals();
    }

    public void UpdateVisuals()
    {
        var emissionModule = takenSystem.emission;
        // The emission rate scales with progress; for example, progress 0.5 with 1000
        // deconParticles gives 500.
        emissionModule.rateOverTime = progress * deconParticles;

        var main = takenSystem.main;
        // The hue value moves from 0 at the start to 60 halfway and 120 when done, at half alpha.
        var col = Utils.HSVToRGB(progress * 120, 1f, 1f);
        col.a = 0.5f;
        main.startColor = new ParticleSystem.MinMaxGradient(col);
    }

    public bool IsHighlightable(InteractionMode interactionMode)
    {
        // Only finger interaction highlights this part.
        return interactionMode is FingerInteraction;
    }

    public bool IsBeingInteractedWith()
    {
        return progress > 0f;
    }

    public CrosshairStyle GetCrosshairStyle()
    {
        return CrosshairStyle.DeconstructHold;
    }
}
