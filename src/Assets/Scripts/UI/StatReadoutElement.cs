using UnityEngine.UIElements;

/// <summary>
/// Reusable big number + small heading widget.
/// The big number is the "count" (matching the inventory IconStatusRow design),
/// and the small heading occupies the same slot as inventory's "key".
///
/// Can be instantiated via StatReadoutElement.UxmlFactory, or constructed
/// directly in code.
/// </summary>
public class StatReadoutElement : VisualElement
{
    public new class UxmlFactory : UxmlFactory<StatReadoutElement>
    {
    }

    public string Value
    {
        get => valueLabel.text;
        set => valueLabel.text = value;
    }

    public string Heading
    {
        get => headingLabel.text;
        set => headingLabel.text = value;
    }

    private static readonly string[] StateClasses = { "status-ok", "status-warning", "status-danger" };

    private readonly Label valueLabel;
    private readonly Label headingLabel;

    public StatReadoutElement()
    {
        AddToClassList("stat-readout");

        valueLabel = new Label();
        valueLabel.AddToClassList("count");
        Add(valueLabel);

        headingLabel = new Label();
        headingLabel.AddToClassList("label");
        Add(headingLabel);

        SetState(StatReadoutState.Normal);
    }

    public StatReadoutElement(string heading, string initialValue = "")
        : this()
    {
        Heading = heading;
        Value = initialValue;
    }

    public void SetState(StatReadoutState state)
    {
        foreach (var stateClass in StateClasses)
        {
            valueLabel.RemoveFromClassList(stateClass);
        }

        var cls = state switch
        {
            StatReadoutState.Warning => "status-warning",
            StatReadoutState.Danger => "status-danger",
            _ => "status-ok",
        };

        valueLabel.AddToClassList(cls);
    }

    public void SetHighlighted(bool highlighted)
    {
        if (highlighted)
        {
            valueLabel.AddToClassList("status-accent");
        }
        else
        {
            valueLabel.RemoveFromClassList("status-accent");
        }
    }
}
