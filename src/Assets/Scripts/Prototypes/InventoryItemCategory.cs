/// <summary>
/// Four item categories, numbered implicitly 0 to 3 in declaration order.
/// </summary>
public enum InventoryItemCategory
{
    Building,
    Junk,
    SpecialBuilding,
    UpgradeSlate,
}
