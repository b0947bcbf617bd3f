/*
 * Shows whether a door would let the player through. Create adds a status line plus one row for
 * each requirement the door has, either a sector access level or a required item. UpdateState, run
 * at creation and on every Update, then recolours each row and the overall verdict from the
 * world's access rules and the inventory.
 */
using UnityEngine.UIElements;

public class DoorTooltip : TooltipElement
{
    private Label _statusLabel;
    private Label _accessStatusLabel;
    private ItemNeedElement _itemNeed;

    /// <summary>
    /// Private so that tooltips come only from Create, which fills the fields UpdateState reads.
    /// </summary>
    private DoorTooltip() { }

    public static unsafe DoorTooltip Create(PropHandle propHandle)
    {
        DoorTooltip tip = new();
        tip.AddToClassList("door-info");

        tip._statusLabel = new Label();
        tip.Add(tip._statusLabel);

        DoorExtraData door = (*propHandle.p).data.door;

        // An access row appears only when a sector is set and the level is above 0; a level of 0
        // counts as no requirement.
        bool hasAccessReq = door.sector != SectorId.None && door.accessLevel > 0;
        bool hasItemReq = door.requiredItem != InventoryItemPrototypeId.None;

        if (hasAccessReq)
        {
            string sectorName = Constants.sectorNames[(sbyte)door.sector];
            VisualElement row = new();
            row.AddToClassList("door-req-row");
            Label reqLabel = new Label($"{sectorName} Access — Level {door.accessLevel}");
            reqLabel.AddToClassList("door-req-label");
            tip._accessStatusLabel = new Label();
            tip._accessStatusLabel.AddToClassList("door-req-status");
            row.Add(reqLabel);
            row.Add(tip._accessStatusLabel);
            tip.Add(row);
        }

        if (hasItemReq)
        {
            tip._itemNeed = new ItemNeedElement();
            tip._itemNeed.AddToClassList("door-item-need");
            tip._itemNeed.SetItem(door.requiredItem, 1);
            tip.Add(tip._itemNeed);
        }

        tip.UpdateState(propHandle);
        return tip;
    }

    /// <summary>Updates access status each tick.</summary>
    public void Update(PropHandle propHandle)
    {
        UpdateState(propHandle);
    }

    private unsafe void UpdateState(PropHandle propHandle)
    {
        DoorExtraData door = (*propHandle.p).data.door;

        // A requirement with no row counts as met, so a door with no requirements reads ACCESS
        // GRANTED.
        bool accessOk = _accessStatusLabel == null || door.hasSufficientAccess(PiperMain.p.game.world);
        // One item in the inventory is enough, which matches the quantity of 1 shown in the need
        // element.
        bool itemOk = _itemNeed == null || PiperMain.p.game.world.data.inventory.getCount(door.requiredItem) > 0;
        bool granted = accessOk && itemOk;

        EnableInClassList("door-granted", granted);
        _statusLabel.EnableInClassList("door-locked-label", !granted);
        _statusLabel.EnableInClassList("door-granted-label", granted);
        _statusLabel.text = granted ? "ACCESS GRANTED" : "ACCESS DENIED";

        if (_accessStatusLabel != null)
        {
            _accessStatusLabel.EnableInClassList("correct", accessOk);
            _accessStatusLabel.EnableInClassList("incorrect", !accessOk);
            _accessStatusLabel.text = accessOk ? "UNLOCKED" : "LOCKED";
        }

        if (_itemNeed != null)
        {
            _itemNeed.SetStatus(itemOk ? "OK" : "MISSING", itemOk);
        }
    }
}
