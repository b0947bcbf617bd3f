/*
 * Builds a static tooltip for one fluid, showing its name and icon followed by the prop prototypes
 * that can output it. Create scans the prop prototype list once, and nothing updates the tooltip
 * afterwards.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class FluidInfoTooltip : TooltipElement
{
    private readonly Label _nameLabel;
    private readonly IconElement _icon;

    public FluidInfoTooltip()
    {
        VisualElement topRow = new();
        topRow.AddToClassList("tooltip-top-row");

        VisualElement headingRow = new();
        headingRow.AddToClassList("tooltip-heading-row");

        _nameLabel = new Label { name = "heading" };
        _nameLabel.AddToClassList("hudtext-large");
        headingRow.Add(_nameLabel);

        Label subtitle = new Label { text = "FLUID" };
        subtitle.AddToClassList("tooltip-subtitle");
        headingRow.Add(subtitle);

        topRow.Add(headingRow);

        _icon = new IconElement();
        _icon.AddToClassList("tooltip-header-icon");
        topRow.Add(_icon);

        Add(topRow);
    }

    public static FluidInfoTooltip Create(FluidPrototypeId fluidId)
    {
        FluidInfoTooltip tip = new();

        tip._nameLabel.text = FluidPrototypes.instance[fluidId].englishName;
        tip._icon.SetFluid(fluidId);

        // Prevents listing one prototype id twice if it appears more than once in the prototypes
        // list.
        HashSet<PropPrototypeId> seen = new();
        List<string> producers = new();
        foreach (PropPrototype proto in PropPrototypes.instance.prototypes)
        {
            // Skips null entries and placeholder prototypes that have a None id, no name or the
            // name "None".
            if (proto == null || proto.id == PropPrototypeId.None || string.IsNullOrEmpty(proto.name) || proto.name == "None") continue;
            if (seen.Contains(proto.id)) continue;
            // A prototype counts as a producer when any of its nodes has an Output point fixed to
            // this fluid; the break after a match stops the scan of its other nodes, so each
            // producer is added once.
            foreach (NodePrototype node in proto.nodes)
            {
                bool isOutputForFluid = false;
                foreach (ConnectionPointPrototype cp in node.connections)
                {
                    if (cp.connectionType == ConnectionPointType.Output && cp.staticItemType == fluidId)
                    {
                        isOutputForFluid = true;
                        break;
                    }
                }
                if (isOutputForFluid)
                {
                    producers.Add(proto.name);
                    seen.Add(proto.id);
                    break;
                }
            }
        }
        // With no producers the section is left out, so only the top row remains.
        if (producers.Count > 0)
        {
            Label producerLabel = new Label { text = "Produced by:" };
            producerLabel.AddToClassList("hudtext");
            producerLabel.AddToClassList("tooltip-section-header");
            tip.Add(producerLabel);

            VisualElement producerList = new VisualElement();
            producerList.AddToClassList("tooltip-producers-list");
            // The pills keep the order of the prototypes list.
            foreach (string producerName in producers)
            {
                Label pill = new Label { text = producerName };
                pill.AddToClassList("tooltip-producer-pill");
                producerList.Add(pill);
            }
            tip.Add(producerList);
        }

        return tip;
    }
}
