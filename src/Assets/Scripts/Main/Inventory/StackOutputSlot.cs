/*
 * An output slot that holds a clamped count of one item type. SetAmount keeps the count, the
 * indicators and the collider in step. Interact queues a collect action and empties the slot
 * locally right away.
 */
using UnityEngine;

public class StackOutputSlot : MachinePart, IInteractable
{
    public BaseIndicator hasItemIndicator;
    public StackingIndicator itemAmountIndicator;
    public InventoryItemPrototypeId containedItem = InventoryItemPrototypeId.None;
    public int amount;
    public int maxAmount;

    public void SetAmount(int newAmount)
    {
        // Only the upper bound is clamped; for example, 15 with maxAmount 10 stores 10.
        amount = Mathf.Min(newAmount, maxAmount);
        if (hasItemIndicator != null)
        {
            hasItemIndicator.SetState(amount > 0);
        }

        if (itemAmountIndicator != null)
        {
            itemAmountIndicator.SetState(amount);
        }

        // The collider is disabled while the slot is empty.
        GetComponent<Collider>().enabled = amount > 0;
    }

    public bool IsFull()
    {
        // Because SetAmount clamps to maxAmount, asking for more than the capacity still makes the
        // slot count as full.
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
        // The slot is zeroed locally as soon as the action is queued.
        SetAmount(0);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return amount > 0;
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }
}
