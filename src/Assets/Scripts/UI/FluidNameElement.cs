/*
 * Shows a fluid as an icon next to its English name in the fluid's HUD colour, or as uncoloured
 * placeholder text without an icon. FluidNameStyle.Apply styles any label and is used here for the
 * name.
 */
using UnityEngine.UIElements;

public static class FluidNameStyle
{
    public static void Apply(Label label, FluidPrototypeId fluidId)
    {
        FluidPrototype proto = FluidPrototypes.instance[fluidId];
        label.text = proto.englishName;
        label.style.color = proto.hudColor;
        label.AddToClassList("fluid-name");
    }
}

public class FluidNameElement : VisualElement
{
    public new class UxmlFactory : UxmlFactory<FluidNameElement, UxmlTraits> { }

    private readonly IconElement _icon;
    private readonly Label _nameLabel;

    public FluidNameElement()
    {
        AddToClassList("fluid-name-element");

        _icon = new IconElement();
        _icon.AddToClassList("fluid-name-icon");
        Add(_icon);

        _nameLabel = new Label { name = "name" };
        Add(_nameLabel);
    }

    public void SetFluid(FluidPrototypeId fluidId)
    {
        // The icon is shown again here because SetPlaceholder may have hidden it.
        _icon.style.display = DisplayStyle.Flex;
        _icon.SetFluid(fluidId);
        FluidNameStyle.Apply(_nameLabel, fluidId);
    }

    public void SetPlaceholder(string text)
    {
        _icon.style.display = DisplayStyle.None;
        _nameLabel.text = text;
        // StyleKeyword.Null drops the inline colour set by Apply, so the stylesheet colour shows
        // again; the class is removed for the same reason.
        _nameLabel.style.color = StyleKeyword.Null;
        _nameLabel.RemoveFromClassList("fluid-name");
    }
}
