/*
 * Shows a pipe's current fluid both in the styled heading, followed by the fixed suffix " Pipe",
 * and in a "Fluid:" row. Create and every Update run the same Refresh, so the tooltip follows
 * changes in the fluid.
 */
using UnityEngine.UIElements;

public class PipeTooltip : TooltipElement
{
    private readonly Label _nameLabel;
    private readonly FluidNameElement _fluidNameElement;

    public PipeTooltip()
    {
        VisualElement headingRow = new();
        headingRow.AddToClassList("tooltip-heading-row");

        VisualElement nameRow = new();
        nameRow.AddToClassList("tooltip-heading-name-row");
        headingRow.Add(nameRow);

        _nameLabel = new Label { name = "heading" };
        _nameLabel.AddToClassList("hudtext-large");
        nameRow.Add(_nameLabel);

        Label hint = new Label { name = "heading-suffix", text = " Pipe" };
        hint.AddToClassList("hudtext-large");
        nameRow.Add(hint);

        Add(headingRow);

        VisualElement fluidRow = new();
        fluidRow.AddToClassList("pipe-fluid-row");
        Add(fluidRow);

        Label fluidLabel = new Label { text = "Fluid: " };
        fluidLabel.AddToClassList("hudtext");
        fluidRow.Add(fluidLabel);

        _fluidNameElement = new FluidNameElement();
        _fluidNameElement.AddToClassList("hudtext");
        fluidRow.Add(_fluidNameElement);
    }

    public static PipeTooltip Create(ConnectionPair connection)
    {
        PipeTooltip tip = new();
        tip.Refresh(connection);
        return tip;
    }

    /// <summary>Refreshes the fluid label each tick.</summary>
    public void Update(ConnectionPair connection)
    {
        Refresh(connection);
    }

    private unsafe void Refresh(ConnectionPair connection)
    {
        // Only side a of the pair is read, and its current item type stands for the whole pipe;
        // the raw pointer has to be valid on each call.
        FluidPrototypeId fluid = (*connection.a.p).currentItemType;

        FluidNameStyle.Apply(_nameLabel, fluid);

        // The same fluid id feeds both the heading style and the fluid row.
        _fluidNameElement.SetFluid(fluid);
    }
}
