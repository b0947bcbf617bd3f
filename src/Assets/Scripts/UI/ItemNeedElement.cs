/*
 * Pairs an item name with a status label and marks both this element and that label with a
 * "correct" or "incorrect" class.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class ItemNeedElement : VisualElement
{
    public new class UxmlFactory : UxmlFactory<ItemNeedElement>
    {
    }

    private readonly ItemNameElement _itemName;
    private readonly Label _statusLabel;
    private bool _correctness;
    private bool _initialized;

    public ItemNeedElement()
    {
        AddToClassList("item-need");

        _itemName = new ItemNameElement();
        Add(_itemName);

        _statusLabel = new Label { name="status" };
        Add(_statusLabel);

    }

    public void SetItem(InventoryItemPrototypeId itemId, int quantity=1)
    {
        // Passing true means the quantity always shows, even as "1x".
        _itemName.SetItem(itemId, quantity, true);
    }


    public void SetStatus(string status, bool correct)
    {
        _statusLabel.text = status;
        SetCorrectness(correct);
    }

    private void SetCorrectness(bool state)
    {
        // _initialized makes the first call apply the classes even when state equals the default
        // false. After that, an unchanged state returns early without touching the class lists.
        if (state == _correctness && _initialized)
            return;
        RemoveFromClassList("correct");
        RemoveFromClassList("incorrect");
        AddToClassList(state ? "correct" : "incorrect");

        _statusLabel.RemoveFromClassList("correct");
        _statusLabel.RemoveFromClassList("incorrect");
        _statusLabel.AddToClassList(state ? "correct" : "incorrect");

        _correctness = state;
        _initialized = true;
    }

}
