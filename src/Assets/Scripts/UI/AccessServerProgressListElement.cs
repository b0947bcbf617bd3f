/*
 * A UI Toolkit list that shows access-server progress with one row per sector. The constructor
 * builds a row for every entry in Constants.sectorNames and starts the list hidden. Each
 * UpdateElement call scans all prop slabs and takes the allocated access servers whose upgrade
 * slot 0 is upgraded. It pushes each one's level and timing into the row for its sector and
 * records which sectors it saw. SetVisible switches the display style and uses the "offscreen"
 * class for the show and hide states.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class AccessServerProgressListElement : VisualElement
{
    public new class UxmlFactory : UxmlFactory<AccessServerProgressListElement> { }

    /// <summary>
    /// True only if the most recent UpdateElement found at least one qualifying server, because the
    /// dictionary is cleared at the start of each update.
    /// </summary>
    public bool HasDiscoveredAnySector => _sectorLevels.Count > 0;
    
    readonly Dictionary<SectorId, SectorRowElement> _rows = new();
    readonly Dictionary<SectorId, int> _sectorLevels = new();

    public AccessServerProgressListElement()
    {
        AddToClassList("access-server-progress-list");
        AddToClassList("offscreen");
        style.display = DisplayStyle.None;

        // The loop casts each index to SectorId, so every sector a server can report must fall in
        // 0..sectorNames.Length-1 or the _rows lookup in UpdateElement throws.
        for (int i = 0; i < Constants.sectorNames.Length; i++)
        {
            var sectorId = (SectorId)i;
            var row = new SectorRowElement(sectorId);
            Add(row);
            _rows[sectorId] = row;
        }
    }

    public void SetVisible(bool visible)
    {
        // Comparing with the previous state means repeated calls with the same value leave the
        // class list alone.
        bool wasVisible = style.display == DisplayStyle.Flex;
        style.display = visible ? DisplayStyle.Flex : DisplayStyle.None;

        if (visible && !wasVisible)
        {
            // Removing "offscreen" 50 ms after the display change makes it a separate style change
            // from the element becoming displayed.
            schedule.Execute(() => RemoveFromClassList("offscreen")).StartingIn(50);
        }
        else if (!visible && wasVisible)
        {
            AddToClassList("offscreen");
        }
    }

    public void DebugToggleVisible()
    {
        var visible = style.display == DisplayStyle.Flex;
        SetVisible(!visible);
    }

    public void ResetForRespawn()
    {
        SetVisible(false);
        foreach (var row in _rows.Values)
        {
            row.ResetForRespawn();
        }
    }

    public unsafe void UpdateElement(World world)
    {
        _sectorLevels.Clear();
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var server = world.props.slabs.get(i);
            if (!server->slabHeader.allocated || server->prototypeId != PropPrototypeId.AccessServer || !server->getUpgraded(0))
            {
                continue;
            }

            var sector = server->data.accessServer.sector;
            var currentLevel = world.getSectorAccessLevel(sector);
            // A sector can level up only while its access level is above the highest door level
            // already opened there.
            var canLevelUp = currentLevel > world.getHighestOpenedDoorAccessLevel(sector);
            _rows[sector].UpdateRow(currentLevel, server->data.accessServer.nextLevelUpTick, server->data.accessServer.lastEffort, world.data.currentTick, canLevelUp);
            _sectorLevels[sector] = currentLevel;
        }
    }
}
