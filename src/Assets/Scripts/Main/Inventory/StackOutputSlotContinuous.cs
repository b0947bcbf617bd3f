/*
 * An output slot like the stacked version, but its indicator shows how full the slot is as a
 * fraction. SetAmount clamps the count and updates the indicators and the collider. Interact
 * queues a collect action, clears the HUD tooltip, and plays a particle burst sized to the amount
 * taken. Only after that does it empty the slot locally.
 */
using UnityEngine;

public class StackOutputSlotContinuous : MachinePart, IInteractable
{
    public BaseIndicator hasItemIndicator;
    public BaseContinuousIndicator itemAmountContinuousIndicator;
    public InventoryItemPrototypeId containedItem;
    public int amount;
    public int maxAmount;

    public ParticleSystem collectedSystem;

    public void SetAmount(int newAmount)
    {
        // Only the upper bound is clamped; negative values pass through unchanged.
        amount = Mathf.Min(newAmount, maxAmount);
        if (hasItemIndicator != null)
        {
            hasItemIndicator.SetState(amount > 0);
        }

        if (itemAmountContinuousIndicator != null)
        {
            // The indicator gets the fill fraction; for example, 3 of 12 gives 0.25.
            itemAmountContinuousIndicator.SetState((float)amount / maxAmount);
        }

        GetComponent<Collider>().enabled = amount > 0;
    }

    public bool IsFull()
    {
        return this.amount == this.maxAmount;
    }

    public void ClearToInventory()
    {
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        var info = InventoryItemPrototypes.instance[containedItem];
        text = $"Take {info.name} x{amount}";
        actionEnabled = true;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        PiperMain.p.game.inputActionManager.add(new CollectMakerOutputData()
        {
            prop = new PropNetworkIdentifier(owner.GetComponent<PropBehaviour>()),
        });
        // The HUD tooltip is cleared so text about the collected stack does not linger.
        GameObject
            .FindAnyObjectByType<GameHud>()
            .ClearTooltip();
        if (this.collectedSystem != null)
        {
            // The burst emits 10 particles per item, for example 40 for 4 items. It must run
            // before SetAmount(0), which zeroes amount.
            collectedSystem.emission.SetBurst(0, new ParticleSystem.Burst(0, (ParticleSystem.MinMaxCurve)(float)(10 * amount)));
            collectedSystem.Play();
        }
        SetAmount(0);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return this.amount > 0;
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }

    public override void resetVisualization()
    {
        base.resetVisualization();
    }
}
