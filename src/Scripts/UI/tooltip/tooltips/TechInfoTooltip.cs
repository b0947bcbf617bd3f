/*
 * Builds a tooltip for a research id showing its name, description, the props and access levels it
 * unlocks, and a status pill. The id is stored so the public Update can re-read whether it is
 * researched and restyle the root and the pill.
 */
using UnityEngine.UIElements;

public class TechInfoTooltip : TooltipElement
{
    public static TechInfoTooltip Create(ResearchId techId)
    {
        var tooltip = new TechInfoTooltip();
        // Stored because UpdateState takes no arguments and reads the id on each refresh.
        tooltip._techId = techId;
        tooltip.AddToClassList("research-node-info");

        Constants.researchDescriptions.TryGetValue(techId, out var info);

        var headingRow = new VisualElement();
        headingRow.AddToClassList("research-heading-row");

        var nameLabel = new Label { name = "heading", text = info?.name ?? techId.ToString() };
        nameLabel.AddToClassList("hudtext-large");
        nameLabel.AddToClassList("research-sub-name");
        headingRow.Add(nameLabel);

        var subtitleLabel = new Label { text = "TECHNOLOGY" };
        subtitleLabel.AddToClassList("tooltip-subtitle");
        headingRow.Add(subtitleLabel);

        tooltip.Add(headingRow);

        if (!string.IsNullOrEmpty(info?.description))
        {
            tooltip.Add(new Label { name = "description", text = info.description });
        }

        // The unlock section, with its rule and header, appears only when there is at least one
        // prop or access level. When both lists are empty, no placeholder is shown.
        if (info != null && (info.unlockedProps.Count > 0 || info.accessLevels.Count > 0))
        {
            var unlocksRule = new VisualElement();
            unlocksRule.AddToClassList("tooltip-rule");
            tooltip.Add(unlocksRule);

            var unlockHeader = new Label { text = "This technology unlocks" };
            unlockHeader.AddToClassList("research-unlock-header");
            tooltip.Add(unlockHeader);

            foreach (var prop in info.unlockedProps)
            {
                // Falls back to the id's text when the prototype lookup yields null.
                var label = new Label { text = PropPrototypes.instance[prop]?.name ?? prop.ToString() };
                label.AddToClassList("research-unlock-pill");
                tooltip.Add(label);
            }

            foreach (var access in info.accessLevels)
            {
                var label = new Label { text = access };
                label.AddToClassList("research-unlock-pill");
                label.AddToClassList("research-unlock-pill--access");
                tooltip.Add(label);
            }
        }

        var statusRule = new VisualElement();
        statusRule.AddToClassList("tooltip-rule");
        tooltip.Add(statusRule);

        tooltip._statusPill = new Label { name = "status-pill" };
        tooltip._statusPill.AddToClassList("research-status-pill");
        tooltip.Add(tooltip._statusPill);

        // Must come after _statusPill is assigned, because UpdateState writes to it without a null
        // check.
        tooltip.UpdateState();
        return tooltip;
    }

    public void Update()
    {
        UpdateState();
    }

    private static readonly string[] StateClasses = new[] { "tech-info-researched", "tech-info-not-researched" };

    private ResearchId _techId;
    private Label _statusPill;

    private void UpdateState()
    {
        bool unlocked = PiperMain.p.game.world.data.researchData.getUnlocked(_techId);

        // Removes both classes before adding one, so repeated updates leave only the current state
        // class on the root.
        foreach (var cls in StateClasses) RemoveFromClassList(cls);
        AddToClassList(unlocked ? "tech-info-researched" : "tech-info-not-researched");
        // Reads the research data on every call, so the pill changes from "Not Researched" to
        // "Researched" on the first Update after the id is unlocked.
        _statusPill.text = unlocked ? "Researched" : "Not Researched";
    }
}
