/*
 * Generic tooltip with a heading over a description; Create fills both texts once, and nothing
 * refreshes them afterwards.
 */
using UnityEngine.UIElements;
public class InfoTooltip : TooltipElement
{
    private readonly Label _headingLabel;
    private readonly Label _descriptionLabel;

    public InfoTooltip()
    {
        VisualElement headingRow = new();
        headingRow.AddToClassList("tooltip-heading-row");

        _headingLabel = new Label { name = "heading" };
        _headingLabel.AddToClassList("hudtext-large");
        headingRow.Add(_headingLabel);

        Add(headingRow);

        _descriptionLabel = new Label { name = "description" };
        _descriptionLabel.AddToClassList("hudtext");
        Add(_descriptionLabel);
    }

    /// <summary>
    /// Unlike ItemInfoTooltip, this tooltip never hides the description label, so an empty
    /// description leaves an empty label under the heading.
    /// </summary>
    public static InfoTooltip Create(string heading, string description)
    {
        InfoTooltip tip = new();
        tip._headingLabel.text = heading;
        tip._descriptionLabel.text = description;
        return tip;
    }
}
