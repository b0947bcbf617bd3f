/*
 * Adds one upgrade slot to a machine. The slot's requirements come from the prop prototype's
 * upgradeSlots at upgradeIndex and are checked against unlocked research and inventory counts. A
 * passing check allows queuing a SetPropUpgradeSlotData action with upgraded set to true.
 * Visibility needs both allowedVisible, set through SetAllowVisibility, and the slot not yet being
 * upgraded. A DOTween progress value over upgradeTime feeds the particles, and PrepareForPool
 * clears them before reuse.
 */
using DG.Tweening;
using UnityEngine;

public class UpgradeAddPart : MachinePart, IInteractable, IGetHighlighted
{
    public int upgradeIndex;

    public HologramObject highlight;

    /// <summary>
    /// Returned by interactionTime and used as the duration of the progress tween.
    /// </summary>
    public float upgradeTime = 1f;

    // DOTween
    Tween tween;
    float progress = 0;

    public ParticleSystem addSystem;

    /// <summary>
    /// Outer gate on visibility; UpdateVisuals activates the object only when this is true and the
    /// slot is not yet upgraded.
    /// </summary>
    bool allowedVisible;

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "Upgrade";
        errorMessage = ErrorMessage();
        actionEnabled = errorMessage == "";
    }

    public string ErrorMessage()
    {
        var slot = PropPrototypes.instance[owner.GetComponent<PropBehaviour>().PropPrototypeId]
            .upgradeSlots[upgradeIndex];
        // Research is checked first, so a locked slot reports research even when items are also
        // missing; ResearchId.Base never needs unlocking.
        if (slot.researchId != ResearchId.Base && !PiperMain.p.game.world.data.researchData.getUnlocked(slot.researchId))
        {
            Constants.researchDescriptions.TryGetValue(slot.researchId, out var info);
            // Uses the research description's name when one exists, otherwise the enum name.
            return "Requires research: " + (info?.name ?? slot.researchId.ToString());
        }

        // A slot with no item type needs only its research.
        if (slot.itemType == InventoryItemPrototypeId.None)
        {
            return "";
        }

        var itemName = InventoryItemPrototypes.instance[slot.itemType].name;
        // For example, itemQuantity 3 with 2 held returns Need 3x followed by the item name.
        if (PiperMain.p.game.world.data.inventory.getCount(slot.itemType) < slot.itemQuantity)
        {
            return $"Need {slot.itemQuantity}x {itemName}";
        }

        return "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        PiperMain.p.game.inputActionManager.add(new SetPropUpgradeSlotData()
        {
            prop = new PropNetworkIdentifier(owner.GetComponent<PropBehaviour>()),
            index = upgradeIndex,
            upgraded = true,
        });
    }

    public float interactionTime()
    {
        return upgradeTime;
    }

    public unsafe bool IsInteractable(InteractionMode interactionMode)
    {
        return !(*owner.GetComponent<PropBehaviour>().propHandle.p).getUpgraded(upgradeIndex) && ErrorMessage() == "";
    }

    public unsafe void HighlightOn()
    {
        if (!(*owner.GetComponent<PropBehaviour>().propHandle.p).getUpgraded(upgradeIndex))
        {
            highlight.HologramVisibility(true);
            highlight.SetState(ErrorMessage() == "");
        }
    }

    public void HighlightOff()
    {
        highlight.HologramVisibility(false);
    }

    /// <summary>
    /// Highlighting ignores requirements, so a locked or unaffordable slot still highlights, and
    /// HighlightOn then sets the hologram to its invalid state.
    /// </summary>
    public unsafe bool IsHighlightable(InteractionMode interactionMode)
    {
        return !(*owner.GetComponent<PropBehaviour>().propHandle.p).getUpgraded(upgradeIndex);
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }

    public void StartVisuals()
    {
        if (addSystem == null)
        {
            return;
        }

        addSystem.Play();
        tween = DOTween.To(x => { progress = x; }, 0, 1f, interactionTime()).SetEase(Ease.OutQuad);
        tween.Play();
    }

    public void EndVisuals()
    {
        if (addSystem == null)
        {
            return;
        }

        addSystem.TriggerSubEmitter(0);
        ResetVisuals();
    }

    public void ResetVisuals()
    {
        if (addSystem == null)
        {
            return;
        }

        addSystem.Stop();
        tween.Kill();
        progress = 0;
        UpdateVisuals();
    }

    public unsafe void UpdateVisuals()
    {
        // Runs before the addSystem check, so visibility updates even on parts without particles.
        gameObject.SetActive((allowedVisible && !(*owner.GetComponent<PropBehaviour>().propHandle.p).getUpgraded(upgradeIndex)));
        if (addSystem == null)
        {
            return;
        }


        var emissionModule = addSystem.emission;
        emissionModule.rateOverTime = progress * 1000;

        var main = addSystem.main;
        var col = Utils.HSVToRGB(progress * 120, 1f, 1f);
        col.a = 0.5f;
        main.startColor = new ParticleSystem.MinMaxGradient(col);
    }

    public override void PrepareForPool()
    {
        base.PrepareForPool();
        if (addSystem == null)
        {
            return;
        }

        // Clears live particles and stops emission so a pooled part comes back without leftover
        // effects.
        addSystem.Clear();
        addSystem.Stop();
    }

    public void SetAllowVisibility(bool state)
    {
        this.allowedVisible = state;
        // Applies the new gate right away.
        UpdateVisuals();
    }

    public CrosshairStyle GetCrosshairStyle()
    {
        return CrosshairStyle.AddPart;
    }
}
