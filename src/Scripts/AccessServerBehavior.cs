/*
 * Keeps an access server prop's visuals and tooltip in step with its upgrade slots and sector,
 * reading state through the unsafe pointer propHandle.p. Slot 0 is the core crack, slot 1 the
 * decrypt module, which also reveals the access screen, and slot 2 the keysmith module.
 * resetVisualisation finds and caches the three add-parts, applies every upgrade-driven toggle and
 * recolours the door parts; updateVisualisation reapplies the toggles using those cached
 * add-parts, so reset has to run first. createTooltips builds named labels and one status element
 * per upgrade slot, and updateTooltips later finds and fills them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class AccessServerBehavior : PropBehaviour
{
    /// <summary>
    /// FormerlySerializedAs lets Unity load values saved under the old field name into this field.
    /// </summary>
    [FormerlySerializedAs("_editorOnly_sectorIndex")]
    public SectorId _editorOnlySector;

    //each upgrade bay's add-part
    private UpgradeAddPart crackCoreAdder;
    /// <summary>
    /// Assigned in resetVisualisation by upgradeIndex and left null until then.
    /// </summary>
    private UpgradeAddPart decryptModuleAdder;
    private UpgradeAddPart keysmithModuleAdder;

    //the workshop models and the access screen, hidden until their bay is filled
    public GameObject decryptWorkshop;
    public GameObject keysmithWorkshop;
    public GameObject accessScreenObject;

    //indicator, toggled off the core-crack upgrade state. See BaseIndicator.cs.
    public BaseIndicator coreCracked;

    // one material per sector colour, indexed by the SectorId value.
    public Material[] sectorMaterials;

    /// <summary>
    /// One element per upgrade slot, in the order of the prototype's upgradeSlots; rebuilt by
    /// createTooltips and read by position in updateTooltips.
    /// </summary>
    private List<UpgradeStatusElement> _upgradeElements = new List<UpgradeStatusElement>();

    public AccessServerBehavior() : base(PropPrototypeId.AccessServer)
    {
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        //show each upgrade's add-part only while that bay is still empty; hide it once filled
        UpgradeAddPart[] groups = GetComponentsInChildren<UpgradeAddPart>(true);
        // The add-parts are searched with inactive children included, so parts that are currently
        // hidden are still found.
        foreach (UpgradeAddPart group in groups)
        {
            group.SetAllowVisibility(!propHandle.p->getUpgraded(group.upgradeIndex));
            // Only indices 0, 1 and 2 are cached; a group with any other index still gets its
            // visibility set but is not kept.
            if (group.upgradeIndex == 0) crackCoreAdder = group;
            if (group.upgradeIndex == 1) decryptModuleAdder = group;
            if (group.upgradeIndex == 2) keysmithModuleAdder = group;
        }

        //reveal each workshop + the access screen iff its slot has been filled
        decryptWorkshop.SetActive(propHandle.p->getUpgraded(1));
        keysmithWorkshop.SetActive(propHandle.p->getUpgraded(2));
        // The access screen follows slot 1, the same slot as the decrypt workshop.
        accessScreenObject.SetActive(propHandle.p->getUpgraded(1));

        //indicator: on iff the core-crack upgrade is installed.
        coreCracked.SetState(propHandle.p->getUpgraded(0));

        //recolour the door parts to match this access server's assigned sector.
        SectorId sector = propHandle.p->data.accessServer.sector;
        // Recolouring is skipped for SectorId.None, when no materials are assigned, or when the
        // array has no entry for the sector value. For example, with 3 materials a sector value of
        // 3 is skipped.
        if (sector != SectorId.None && sectorMaterials != null && sectorMaterials.Length > (sbyte)sector)
        {
            Material material = sectorMaterials[(sbyte)sector];
            // Without the includeInactive argument, only changers on active children are
            // recoloured.
            foreach (DoorSectorMaterialChanger changer in GetComponentsInChildren<DoorSectorMaterialChanger>())
                changer.SetMaterial(material);
        }
    }

    /// <summary>
    /// Uses the add-parts cached by resetVisualisation rather than searching the children again.
    /// </summary>
    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();

        crackCoreAdder.SetAllowVisibility(!propHandle.p->getUpgraded(0));
        decryptModuleAdder.SetAllowVisibility(!propHandle.p->getUpgraded(1));
        keysmithModuleAdder.SetAllowVisibility(!propHandle.p->getUpgraded(2));
        //reveal each workshop + the access screen iff its slot has been filled
        decryptWorkshop.SetActive(propHandle.p->getUpgraded(1));
        keysmithWorkshop.SetActive(propHandle.p->getUpgraded(2));
        accessScreenObject.SetActive(propHandle.p->getUpgraded(1));
        coreCracked.SetState(propHandle.p->getUpgraded(0));
    }

    public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        List<VisualElement> ret = base.createTooltips(requestedTags);

        // Non-Normal requests get only the base tooltips, and no labels are added.
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) {
            return ret;
        }

        // The labels are named so that updateTooltips can look them up with Q.
        Label sector = new Label();
        sector.name = "sector";
        sector.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(sector);

        Label effort = new Label();
        effort.name = "effort";
        effort.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(effort);

        Label countdown = new Label();
        countdown.name = "countdown";
        countdown.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(countdown);

        VisualElement sep = new VisualElement();
        sep.AddToClassList("tooltip-rule");
        _propTooltip.extraContent.Add(sep);

        Label upgradesHeader = new Label { text = "Upgrades:" };
        upgradesHeader.AddToClassList("hudtext");
        upgradesHeader.AddToClassList("tooltip-section-header");
        _propTooltip.extraContent.Add(upgradesHeader);

        // Cleared so that a repeated createTooltips does not leave stale elements, which would
        // shift the indices updateTooltips relies on.
        _upgradeElements.Clear();
        PropPrototype prototype = PropPrototypes.instance[PropPrototypeId.AccessServer];
        foreach (UpgradeSlotPrototype upgradeSlot in prototype.upgradeSlots)
        {
            UpgradeStatusElement element = new UpgradeStatusElement();
            element.upgradeName = upgradeSlot.upgradeName;
            element.upgradeDesc = upgradeSlot.desc;
            element.SetItem(upgradeSlot.itemType);
            // Elements start inactive; updateTooltips switches each one on when its slot is
            // upgraded.
            element.SetActive(false);
            _upgradeElements.Add(element);
            _propTooltip.extraContent.Add(element);
        }

        return ret;
    }

    public unsafe override void updateTooltips(TooltipRequestTags requestedTags)
    {
        base.updateTooltips(requestedTags);

        if (!requestedTags.HasFlag(TooltipRequestTags.Normal)) {
            return;
        }

        World world = PiperMain.p.game.world;
        Prop* prop = propHandle.p;

        SectorId sectorId = prop->data.accessServer.sector;
        int accessLevel = world.getSectorAccessLevel(sectorId);

        ((Label)_propTooltip.Q("sector")).text = "Sector: " + Constants.sectorNames[(sbyte)sectorId] + "  Level: " + accessLevel + " / 7";

        int effort = PropLogic.calculateDecrypterEffort(world, prop);
        string effortString = "" + effort;
        // The per-sector level configs are only indexed while the level is below 7, so the maximum
        // level never reads a config.
        if (accessLevel < 7)
        {
            AccessServerLevelConfig currentConfig = Constants.accessServerLevelConfigs[(sbyte)sectorId][accessLevel];
            // Below minEffort the text shows progress toward the minimum, above the cap it shows
            // the cap first, and otherwise effort against the cap. With minEffort 10 and cap 50,
            // effort 4 gives "4/10", 80 gives "50/80" and 30 gives "30/50".
            if (effort < currentConfig.minEffort)
            {
                effortString = effort + "/" + currentConfig.minEffort;
            }
            else if (effort > currentConfig.effortCap)
            {
                effortString = currentConfig.effortCap + "/" + effort;
            }
            else
            {
                effortString = effort + "/" + currentConfig.effortCap;
            }
        }

        ((Label)_propTooltip.Q("effort")).text = "Effort: " + effortString;

        // The server counts as idle when no level-up is scheduled (ulong.MaxValue) or when the
        // last effort was zero.
        if (accessLevel >= 7)
        {
            ((Label)_propTooltip.Q("countdown")).text = "Max Level Reached";
        }
        else if (prop->data.accessServer.nextLevelUpTick == ulong.MaxValue || prop->data.accessServer.lastEffort == 0)
        {
            ((Label)_propTooltip.Q("countdown")).text = "Idle — No Effort";
        }
        else
        {
            // Clamped to 0 once the tick has passed, because subtracting the larger ulong would
            // wrap around.
            double ticksLeftUntilDecrypted = prop->data.accessServer.nextLevelUpTick > world.data.currentTick
                ? prop->data.accessServer.nextLevelUpTick - world.data.currentTick
                : 0;

            // Kept as a double so that fractions of a second survive the division.
            double secondsLeftUntilDecrypted = ticksLeftUntilDecrypted / Constants.TICKS_PER_SECOND;
            ((Label)_propTooltip.Q("countdown")).text = "Next Level: " + Utils.formatSecondsAsTime(secondsLeftUntilDecrypted);
        }

        int index = 0;
        foreach (UpgradeSlotPrototype upgradeSlot in PropPrototypes.instance[PropPrototypeId.AccessServer].upgradeSlots)
        {
            // The slots are walked in the same order createTooltips used, so each index matches
            // its element; the slot's group is used for the upgrade query.
            _upgradeElements[index].SetActive(prop->getUpgraded(upgradeSlot.group));
            index++;
        }
    }
}
