/*
 * Manages the InventoryItemElement descendants of this container by querying for them on each call
 * rather than keeping a list. It can remove them all, refresh each one and show the INVENTORY
 * header only while at least one exists, and flip name visibility on every one of them.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class InventoryListElement : VisualElement
{
    public new class UxmlFactory : UxmlFactory<InventoryListElement>
    {
    }

    Label header;

    public InventoryListElement()
    {
        header = new Label()
        {
            text = "INVENTORY"
        };
        header.AddToClassList("inventory-header");
        header.style.display = DisplayStyle.None;
        Add(header);
    }

    /// <summary>
    /// Removes all inventory elements.
    /// </summary>
    public void ResetElement()
    {
        var itemElements = this.Query<InventoryItemElement>().Build();

        foreach(var item in itemElements)
        {
            this.Remove(item);
        }
    }

    /// <summary>
    /// Updates all inventory elements and shows the header only when there are any.
    /// </summary>
    public void UpdateElement()
    {
        var itemElements = this.Query<InventoryItemElement>().Build();
        bool itemsFound = false;

        foreach(var item in itemElements) 
        {
            item.UpdateItem();
            itemsFound = true;
        }

        // ResetElement leaves the header as it was, so it stays shown until the next UpdateElement
        // finds nothing.
        header.style.display = itemsFound ? DisplayStyle.Flex : DisplayStyle.None;
    }
    /// <summary>
    /// Starts true, so the first ToggleNames call hides the names.
    /// </summary>
    bool namesDisplayed = true;
    public void ToggleNames()
    {
        namesDisplayed = !namesDisplayed;

        var itemElements = this.Query<InventoryItemElement>().Build();

        foreach (var item in itemElements)
        {
            item.SetNameVisibility(namesDisplayed);
        }
    }
}
