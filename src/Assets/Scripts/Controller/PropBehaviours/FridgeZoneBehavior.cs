/*
 * Shows a fridge zone's occupancy against its capacity in its tooltip. The label is added in
 * createTooltips and filled in updateTooltips with the two numbers PropLogic computes from the
 * world and this prop's handle.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class FridgeZoneBehavior : PropBehaviour
{
    public GameObject boundsObject;
    public int editorOnly_capacityBonus = 0;
    
    public FridgeZoneBehavior() : base(PropPrototypeId.FridgeZone)
    {
    }
    protected override bool showVerbose => true;

    public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        var tooltips = base.createTooltips(requestedTags);

        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) return tooltips;

        // Named capacity so updateTooltips can find it with Q; it stays empty until the first
        // update.
        var occupancyTooltip = new Label { name = "capacity" };
        occupancyTooltip.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(occupancyTooltip);

        return tooltips;
    }

    public override void updateTooltips(TooltipRequestTags requestedTags)
    {
        base.updateTooltips(requestedTags);

        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) return;

        World world = PiperMain.p.game.world;
        int current = PropLogic.GetFridgeZoneOccupancy(world, propHandle);
        int capacity = PropLogic.GetFridgeZoneCapacity(world, propHandle);

        _propTooltip.Q<Label>("capacity").text = $"Capacity: {current} / {capacity}";
    }
}
