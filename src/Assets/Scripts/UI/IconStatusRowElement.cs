/*
 * Lays out a status row as a pulsing icon beside a bordered box holding key and value labels. Only
 * subclasses can build it, through the protected constructor, and they use the protected fields
 * and helpers to fill and animate the row.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class IconStatusRowElement : VisualElement {
    protected readonly PulseIcon icon;
    protected readonly VisualElement box;
    protected readonly Label keyLabel;
    protected readonly Label valueLabel;

    protected IconStatusRowElement(VectorImage iconImage, VectorImage iconOutlineImage, string iconSizeClass) {
        AddToClassList("icon-status-row");

        icon = new PulseIcon(iconImage, iconOutlineImage, iconSizeClass);
        Add(icon);

        box = new VisualElement();
        box.AddToClassList("icon-status-box");
        Add(box);

        keyLabel = new Label();
        keyLabel.AddToClassList("status-key");
        box.Add(keyLabel);

        valueLabel = new Label();
        valueLabel.AddToClassList("status-value");
        box.Add(valueLabel);
    }

    protected void SetAccentColor(Color color) {
        // Only the right border takes the accent colour.
        box.style.borderRightColor = color;
    }

    protected void FlashValue() {
        // Removing the class and adding it back one millisecond later lets the flash style restart
        // even if the row was already flashing; the class is then removed again after one second.
        RemoveFromClassList("flash");
        schedule.Execute(() => AddToClassList("flash")).ExecuteLater(1);
        schedule.Execute(() => RemoveFromClassList("flash")).ExecuteLater(1000);
    }
}
