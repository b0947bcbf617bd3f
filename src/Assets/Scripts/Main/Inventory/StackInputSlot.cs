/*
 * Shows and fills a machine's Obtainium input stack. resetVisualization indexes child transforms
 * by their numeric names as stack-size indicators. SetSlotMaxSize picks which of those indicators
 * is shown, and SetAmount clamps the amount and pushes it to that indicator and the optional
 * has-item indicator. The verb comes from the prop's itemMaker input counts and the inventory, and
 * Interact queues an InsertMakerInputData action for the prop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StackInputSlot : MachinePart, IInteractable
{
    public BaseIndicator hasItemIndicator;
    public BaseStepIndicator itemAmountIndicator;
    /// <summary>
    /// Maps each child's numeric name to its step indicator; resetVisualization fills it, so it
    /// must run before SetSlotMaxSize.
    /// </summary>
    Dictionary<int, BaseStepIndicator> stackIndicators;
    public int amount;
    public int maxAmount;

    public override void resetVisualization()
    {
        base.resetVisualization();

        stackIndicators = new Dictionary<int, BaseStepIndicator>();
        // Get indicators
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform itemCountIndicator = transform.GetChild(i);
            // Each child must be named with an integer: Parse throws otherwise, and two children
            // with the same number make Add throw.
            int stackSize = Int32.Parse(itemCountIndicator.gameObject.name);
            stackIndicators.Add(stackSize, itemCountIndicator.GetComponent<BaseStepIndicator>());
        }
    }

    public void SetAmount(int newAmount)
    {
        // Clamped only from above, e.g. 7 with maxAmount 5 stores 5.
        amount = Math.Min(newAmount, maxAmount);
        if (hasItemIndicator != null)
        {
            hasItemIndicator.SetState(amount > 0);
        }

        itemAmountIndicator.SetState(amount);
    }

    public unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        var prop = owner.GetComponent<PropBehaviour>().propHandle.p;
        int max = 0;
        int current = 0;
        // Only VendingMachine props supply counts; any other prototype fails the release assert.
        if (prop->prototypeId == PropPrototypeId.VendingMachine)
        {
            max = prop->data.itemMaker.maxInput;
            current = prop->data.itemMaker.inputCount;
        }
        else
        {
            SUtil.ReleaseAssert(false, "");
        }


        int obtainiumInInventory = PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium);

        // Insertable count is the lesser of free space and Obtainium held, e.g. max 10, current 7
        // and 5 held gives 3.
        int canInsert = Math.Min(max - current, obtainiumInInventory);
        // At zero the verb shows no count and is disabled, but no error text is given.
        if (canInsert == 0)
        {
            text = "Insert " + InventoryItemPrototypes.instance[InventoryItemPrototypeId.Obtainium].name;
            actionEnabled = false;
            errorMessage = "";
            return;
        }

        text = $"Insert {InventoryItemPrototypes.instance[InventoryItemPrototypeId.Obtainium].name} x{canInsert}";
        actionEnabled = true;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        Debug.Log("Interacted with StackInput");
        PiperMain.p.game.inputActionManager.add(new InsertMakerInputData()
        {
            prop = new PropNetworkIdentifier(owner.GetComponent<PropBehaviour>()),
        });
    }

    public void SetSlotMaxSize(int newMax)
    {
        maxAmount = newMax;

        // Hide all indicators
        foreach (KeyValuePair<int, BaseStepIndicator> entry in this.stackIndicators)
        {
            entry.Value.gameObject.SetActive(false);
        }

        BaseStepIndicator target = null;
        // The loop walks downward, but only i >= newMax passes, so the sole match is i == newMax:
        // the indicator named exactly newMax.
        for (int i = newMax; i > 0; i--)
        {
            if (stackIndicators.ContainsKey(i) && (i >= newMax))
            {
                target = stackIndicators[i];
            }
        }

        if (target == null)
        {
            // Falls back to the last dictionary entry when no indicator has that exact size.
            target = stackIndicators.Last().Value;
        }

        itemAmountIndicator = target;
        itemAmountIndicator.gameObject.SetActive(true);
        // Re-applies the stored amount to the newly chosen indicator without clamping it to the
        // new maximum.
        itemAmountIndicator.SetState(amount);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return true;
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }
}
