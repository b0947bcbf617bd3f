/// <summary>
/// Per-prop state for a refreshable item source, with collected flags for up to eight parts packed
/// in one byte.
/// </summary>
public struct RefreshableItemExtraData
{
    public InventoryItemPrototypeId givenItem;
    public ResearchId requiredId;
    public ulong nextRefreshTick;
    public int amountPerPull;
    public ulong lastOpened;
    private byte _partFlags;
    public int maxAmount;
    public bool getCollected(int i) => Bit.get(_partFlags, i);
    public void setCollected(int i, bool val) => Bit.set(ref _partFlags, i, val);
}
