/*
 * Shows an item's icon beside its prototype name, which is looked up by id in
 * InventoryItemPrototypes.instance.
 */
using UnityEngine.UIElements;
using UnityEngine;

public class ItemNameElement : VisualElement
{
    public new class UxmlFactory : UxmlFactory<ItemNameElement>
    {
    }

    private readonly IconElement _icon;
    private readonly Label _nameLabel;

    public ItemNameElement()
    {  
        AddToClassList("item-name-element");

        _icon = new();
        _icon.AddToClassList("item-name-icon");
        Add(_icon);

        _nameLabel = new Label { name = "name" };
        Add(_nameLabel);
    }

    public void SetItem(InventoryItemPrototypeId itemId, int quantity=1, bool alwaysShowQuantity=false)
    {
        _icon.SetItem(itemId);

        var name = InventoryItemPrototypes.instance[itemId].name;
        // Quantity 3 gives "3x Name"; quantity 1 gives just the name unless alwaysShowQuantity is
        // set, which gives "1x Name".
        _nameLabel.text = (quantity > 1 || alwaysShowQuantity) ? $"{quantity}x {name}" : name;
    }

}
