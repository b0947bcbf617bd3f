/*
 * Builds a fixed item tooltip with the item's name, an ITEM subtitle, an icon and a description,
 * all taken from the item prototype that Create looks up. Nothing refreshes it after creation.
 */
using UnityEngine.UIElements;

public class ItemInfoTooltip : TooltipElement
{
    private readonly Label _nameLabel;
    private readonly Label _descriptionLabel;
    private readonly IconElement _icon;

    public ItemInfoTooltip()
    {
        VisualElement topRow = new();
        topRow.AddToClassList("tooltip-top-row");

        VisualElement headingRow = new();
        headingRow.AddToClassList("tooltip-heading-row");

        _nameLabel = new Label { name = "heading" };
        _nameLabel.AddToClassList("hudtext-large");
        headingRow.Add(_nameLabel);

        Label subtitle = new Label { text = "ITEM" };
        subtitle.AddToClassList("tooltip-subtitle");
        headingRow.Add(subtitle);

        topRow.Add(headingRow);

        _icon = new IconElement();
        _icon.AddToClassList("tooltip-header-icon");
        topRow.Add(_icon);

        Add(topRow);

        _descriptionLabel = new Label { name = "description" };
        _descriptionLabel.AddToClassList("hudtext");
        Add(_descriptionLabel);
    }

    public static ItemInfoTooltip Create(InventoryItemPrototypeId itemId)
    {
        ItemInfoTooltip tip = new();
        // The same id drives both the prototype lookup and the icon.
        InventoryItemPrototype item = InventoryItemPrototypes.instance[itemId];

        tip._nameLabel.text = item.name;
        tip._icon.SetItem(itemId);
        tip._descriptionLabel.text = item.description;
        // A null or empty description hides the label completely, so the tooltip ends at the top
        // row instead of showing a blank line.
        tip._descriptionLabel.style.display = string.IsNullOrEmpty(item.description) ? DisplayStyle.None : DisplayStyle.Flex;
        return tip;
    }
}
