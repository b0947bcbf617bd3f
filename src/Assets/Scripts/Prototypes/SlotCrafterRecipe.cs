public class SlotCrafterRecipe {
    
    /// <summary>Which item it outputs.</summary>
    public InventoryItemPrototypeId outputId;
    /// <summary>How much it outputs.</summary>
    public int outputAmount;
    /// <summary>Which items are consumed and how much of them per production cycle.</summary>
    public (InventoryItemPrototypeId item, int amount)[] inputs;
    /// <summary>How long a single production cycle takes in ticks.</summary>
    public int craftTime;
    /// <summary>How many crafting items the slot crafter gets per input/output item.</summary>
    public int slotsAvailable;

    /// <summary>
    /// Null and an empty array both count as having no input.
    /// </summary>
    public bool HasInput => inputs != null && inputs.Length > 0;
}
