/*
 * Shows or hides upgrade parts of an area fluid source according to its upgrade bays, and adds a
 * capacity line to the normal tooltip. resetVisualisation finds the UpgradeAddPart for bay 0 and
 * stores it in upgradeAdder, which updateVisualisation then uses, so reset has to run before any
 * update. createTooltips adds a Label named "capacity", which updateTooltips later finds by that
 * name and fills in.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class AreaFluidSourceBehaviour : PropBehaviour
{
    public int editorOnly_baseCapacity;

    public GameObject[] upgradeObjects;

    private UpgradeAddPart upgradeAdder;

    public AreaFluidSourceBehaviour(PropPrototypeId id) : base(id) {}

    protected override bool showVerbose { get => true; }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        
        foreach (GameObject upgradeObject in upgradeObjects)
        {
            // These objects are shown only while bay 0 is upgraded.
            upgradeObject.SetActive(propHandle.p->getUpgraded(0));
        }

        //add-part visible iff its upgrade bay has NOT yet been filled
        UpgradeAddPart[] groups = GetComponentsInChildren<UpgradeAddPart>(true);
        foreach (UpgradeAddPart group in groups)
        {
            // Each add-part marker is shown only while its own bay is still empty.
            group.SetAllowVisibility(!propHandle.p->getUpgraded(group.upgradeIndex));
            // If several groups use bay 0, the last one found is kept.
            if (group.upgradeIndex == 0) { upgradeAdder = group; }
        }
    }

    public unsafe override void updateVisualisation()
    {
        base.updateVisualisation();

        // Relies on upgradeAdder having been set by resetVisualisation.
        upgradeAdder.SetAllowVisibility(!propHandle.p->getUpgraded(0));

        foreach (GameObject upgradeObject in upgradeObjects)
        {
            upgradeObject.SetActive(propHandle.p->getUpgraded(0));
        }
    }

    public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        List<VisualElement> ret = base.createTooltips(requestedTags);

        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) {
            return ret;
        }

        Label capacity = new Label();
        capacity.name = "capacity";
        capacity.AddToClassList("hudtext");
        // The label goes into the tooltip's extra content, not into the returned list.
        _propTooltip.extraContent.Add(capacity);

        return ret;
    }

    public override void updateTooltips(TooltipRequestTags requestedTags)
    {
        base.updateTooltips(requestedTags);

        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) {
            return;
        }

        World world = PiperMain.p.game.world;
        int occupancy = PropLogic.GetAreaFluidSourceOccupancy(world, propHandle, default);
        // Fills the label, e.g. "Capacity: 3 / 10" for occupancy 3 and capacity 10.
        int capacity = PropLogic.GetAreaFluidSourceCapacity(world, propHandle);

        ((Label)_propTooltip.Q("capacity")).text = $"Capacity: {occupancy} / {capacity}";
    }
}
