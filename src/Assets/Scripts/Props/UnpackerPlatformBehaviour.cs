/*
 * Adds unpacker-specific visuals and tooltip content to the shared prop behaviour. Update shows
 * the activation core while upgrade group 3 is applied, and resetVisualisation keeps the upgrade
 * add part visible. createTooltips appends named labels and one status element per upgrade slot to
 * the base tooltip's extra content. updateTooltips then finds those labels by name and fills them
 * from the prop's unpacker data on each refresh, so createTooltips must run first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class UnpackerPlatformBehaviour : PropBehaviour
{
    public GameObject activationCore;
    /// <summary>
    /// Filled in createTooltips in the prototype's upgrade slot order; updateTooltips indexes it in
    /// that same order.
    /// </summary>
    private readonly List<UpgradeStatusElement> _upgradeElements = new();

    public UnpackerPlatformBehaviour() : base(PropPrototypeId.UnpackerPlatform) { }
    protected override bool showVerbose => true;

    public override unsafe void Update()
    {
        base.Update();
        activationCore.SetActive(propHandle.p->getUpgraded(3));
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        GetComponentInChildren<UpgradeAddPart>(true).SetAllowVisibility(true);
    }

    public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        var tooltips = base.createTooltips(requestedTags);
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
            return tooltips;

        // The labels are named so updateTooltips can look them up with Q<Label>; renaming one here
        // needs the matching change there.
        var bufferLabel = new Label { name = "buffer" };
        bufferLabel.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(bufferLabel);

        var cycleLabel = new Label { name = "cycle" };
        cycleLabel.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(cycleLabel);

        var countdownLabel = new Label { name = "countdown" };
        countdownLabel.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(countdownLabel);

        // The warning pills start hidden; updateTooltips shows each one only while no cycle is
        // running and its matching idle flag is set.
        var idleNoOutletLabel = new Label { name = "idle-no-outlet", text = "No free Outlets in range" };
        idleNoOutletLabel.AddToClassList("hudtext");
        idleNoOutletLabel.AddToClassList("tooltip-warning-pill");
        idleNoOutletLabel.style.display = DisplayStyle.None;
        _propTooltip.extraContent.Add(idleNoOutletLabel);

        var idleNoCratesLabel = new Label { name = "idle-no-crates", text = "No usable Crates on the platform" };
        idleNoCratesLabel.AddToClassList("hudtext");
        idleNoCratesLabel.AddToClassList("tooltip-warning-pill");
        idleNoCratesLabel.style.display = DisplayStyle.None;
        _propTooltip.extraContent.Add(idleNoCratesLabel);

        var rule = new VisualElement();
        rule.AddToClassList("tooltip-rule");
        _propTooltip.extraContent.Add(rule);

        var upgradesHeader = new Label { text = "Upgrades:" };
        upgradesHeader.AddToClassList("hudtext");
        upgradesHeader.AddToClassList("tooltip-section-header");
        _propTooltip.extraContent.Add(upgradesHeader);

        _upgradeElements.Clear();
        foreach (var slot in PropPrototypes.instance[PropPrototypeId.UnpackerPlatform].upgradeSlots)
        {
            var elem = new UpgradeStatusElement();
            elem.upgradeName = slot.upgradeName;
            elem.upgradeDesc = slot.desc;
            elem.SetItem(slot.itemType);
            elem.SetActive(false);
            _upgradeElements.Add(elem);
            _propTooltip.extraContent.Add(elem);
        }

        return tooltips;
    }

    public override unsafe void updateTooltips(TooltipRequestTags requestedTags)
    {
        base.updateTooltips(requestedTags);
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
            return;

        World world = PiperMain.p.game.world;
        ref UnpackerPlatformExtraData data = ref propHandle.p->data.unpackerPlatform;

        // Shows the stored resources against a capacity of 100 that is written directly into the
        // text.
        _propTooltip.Q<Label>("buffer").text = $"Buffer: {data.resourcesStored} / {100}";

        if (data.cycleRunning)
        {
            // Tick counts are divided by 60 to get seconds. For example, a nextUnpackTick of 1000
            // at currentTick 880 leaves 120 ticks, shown as 2 seconds; once that tick has passed,
            // the remaining time is clamped to 0.
            double cycleSec = data.lastCycleLength / 60.0;
            _propTooltip.Q<Label>("cycle").text = $"Cycle: {Utils.formatSecondsAsTime(cycleSec)}  Effort: {data.lastEffort}";
            double remaining = data.nextUnpackTick > world.data.currentTick ? (data.nextUnpackTick - world.data.currentTick) / 60.0 : 0;
            _propTooltip.Q<Label>("countdown").text = "Next: " + Utils.formatSecondsAsTime(remaining);
        }
        else
        {
            _propTooltip.Q<Label>("cycle").text = "Idle";
            _propTooltip.Q<Label>("countdown").text = "";
        }

        bool idle = !data.cycleRunning;
        _propTooltip.Q<Label>("idle-no-outlet").style.display = (idle && data.idleNoOutlet) ? DisplayStyle.Flex : DisplayStyle.None;
        _propTooltip.Q<Label>("idle-no-crates").style.display = (idle && data.idleNoCrates) ? DisplayStyle.Flex : DisplayStyle.None;

        Prop* prop = propHandle.p;
        var slots = PropPrototypes.instance[PropPrototypeId.UnpackerPlatform].upgradeSlots;
        // i walks _upgradeElements alongside the slots, which relies on both following the same
        // slot order.
        int i = 0;
        foreach (var slot in slots)
        {
            _upgradeElements[i].SetActive(prop->getUpgraded(slot.group));
            i++;
        }
    }
}
