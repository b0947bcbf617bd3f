/// <summary>
/// A collectable part's name, the item and amount it yields, the item it needs, and its required
/// research (Base by default).
/// </summary>
public class CollectablePartData {

    public string name;
    public InventoryItemPrototypeId obtainedItem;
    public int            obtainedAmount;
    public InventoryItemPrototypeId neededItem;

    public ResearchId requiredResearchId = ResearchId.Base;
}
