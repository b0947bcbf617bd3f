/*
 * Shows one upgrade as a row of name label, item icon and item name, with a description label
 * beneath; SetItem fills or hides the item part and SetActive swaps between an active and an
 * inactive style class.
 */
using UnityEngine.UIElements;

public class UpgradeStatusElement : VisualElement
{
    public string upgradeName
    {
        // Looks the label up by the name given in the constructor on every access instead of
        // holding a field.
        get => this.Q<Label>("upgrade-name").text;
        set => this.Q<Label>("upgrade-name").text = value;
    }
    public string upgradeDesc
    {
        get => this.Q<Label>("upgrade-desc").text;
        set => this.Q<Label>("upgrade-desc").text = value;
    }

    private bool _active;
    private bool _initialized;
    private readonly IconElement _itemIcon;
    private readonly Label _itemNameLabel;

    public UpgradeStatusElement()
    {
        var mainRow = new VisualElement();
        mainRow.AddToClassList("upgrade-main-row");
        Add(mainRow);

        var nameLabel = new Label { name = "upgrade-name" };
        mainRow.Add(nameLabel);

        _itemIcon = new IconElement();
        _itemIcon.AddToClassList("upgrade-item-icon");
        mainRow.Add(_itemIcon);

        _itemNameLabel = new Label { name = "upgrade-item" };
        mainRow.Add(_itemNameLabel);

        var descLabel = new Label { name = "upgrade-desc" };
        Add(descLabel);
    }

    public void SetItem(InventoryItemPrototypeId itemId)
    {
        // With None the icon is hidden and the name cleared, and the icon is not asked to show
        // anything.
        bool hasItem = itemId != InventoryItemPrototypeId.None;
        _itemIcon.style.display = hasItem ? DisplayStyle.Flex : DisplayStyle.None;
        _itemNameLabel.text = hasItem ? InventoryItemPrototypes.instance[itemId].name : "";
        if (hasItem)
        {
            _itemIcon.SetItem(itemId);
        }
    }

    public void SetActive(bool active)
    {
        // _initialized makes the first call always apply a class, even when active is false, which
        // equals _active's default.
        if (active == _active && _initialized)
            return;

        this.RemoveFromClassList("upgrade-active");
        this.RemoveFromClassList("upgrade-inactive");
        this.AddToClassList(active ? "upgrade-active" : "upgrade-inactive");
        _active = active;
        _initialized = true;
    }

    public new class UxmlFactory : UxmlFactory<UpgradeStatusElement> { }
}
