/*
 * Walks every allocated prop in the world's slab storage to count props by prototype and to tally
 * the research ids held by data panels and the recipes set on single and double workshops. It then
 * builds one text report that also lists research found in no data panel, the total pipe length
 * and each sector's maximum door access level, and writes it with Debug.Log. Tally drops any enum
 * value whose integer is zero, so those ids never show up in counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public static class LevelStatsLogger {
    public static unsafe void LogStats(World world) {
        var propCounts = new Dictionary<PropPrototypeId, int>();
        var researchCounts = new Dictionary<ResearchId, int>();
        var workshopRecipeTallies = new Dictionary<PropPrototypeId, int>();
        var workshopDoubleRecipeTallies = new Dictionary<PropPrototypeId, int>();

        // Slabs are read by index up to size, and free slots are skipped by their allocated flag,
        // so only live props are counted.
        for (int i = 0; i < world.props.slabs.size; i++) {
            Prop* prop = world.props.slabs.get(i);
            if (!prop->slabHeader.allocated) continue;
            Tally(propCounts, prop->prototypeId);
            if (prop->prototypeId == PropPrototypeId.DataPanel) {
                Tally(researchCounts, prop->data.dataPanel.researchId1);
                Tally(researchCounts, prop->data.dataPanel.researchId2);
                Tally(researchCounts, prop->data.dataPanel.researchId3);
            } else if (prop->prototypeId == PropPrototypeId.Workshop) {
                Tally(workshopRecipeTallies, prop->data.workshop.builtHere1);
            } else if (prop->prototypeId == PropPrototypeId.WorkshopDouble) {
                Tally(workshopDoubleRecipeTallies, prop->data.workshop.builtHere1);
                Tally(workshopDoubleRecipeTallies, prop->data.workshop.builtHere2);
            }
        }

        var sb = new StringBuilder();
        sb.AppendLine("=== Level Stats ===");
        sb.AppendLine("Prop counts:");
        // Sorted by count, highest first, with ties broken by enum name, so the report's order is
        // the same from run to run.
        foreach (var kv in propCounts.OrderByDescending(kv => kv.Value).ThenBy(kv => kv.Key.ToString())) {
            sb.AppendLine($"  {kv.Key}: {kv.Value}");
        }
        sb.AppendLine("Research findable in DataPanels:");
        foreach (var kv in researchCounts.OrderByDescending(kv => kv.Value).ThenBy(kv => kv.Key.ToString())) {
            sb.AppendLine($"  {kv.Key}: {kv.Value}");
        }
        sb.AppendLine("Research NOT findable in any DataPanel:");
        // Every ResearchId except None and MAX_VALUE that no data panel slot tallied is listed
        // here.
        foreach (ResearchId id in Enum.GetValues(typeof(ResearchId))) {
            if (id == ResearchId.None || id == ResearchId.MAX_VALUE) continue;
            if (!researchCounts.ContainsKey(id)) {
                sb.AppendLine($"  {id}");
            }
        }
        sb.AppendLine("Workshop recipes:");
        foreach (var kv in workshopRecipeTallies.OrderByDescending(kv => kv.Value).ThenBy(kv => kv.Key.ToString())) {
            sb.AppendLine($"  {kv.Key}: {kv.Value}");
        }
        sb.AppendLine("WorkshopDouble recipes:");
        foreach (var kv in workshopDoubleRecipeTallies.OrderByDescending(kv => kv.Value).ThenBy(kv => kv.Key.ToString())) {
            sb.AppendLine($"  {kv.Key}: {kv.Value}");
        }

        sb.AppendLine($"Pipe length: {CalculatePipeMetres(world):F1}m");
        sb.AppendLine("Max door access level per sector:");
        for (int s = 0; s < Constants.sectorNames.Length; s++) {
            sb.AppendLine($"  {Constants.sectorNames[s]}: {world.maxDoorAccessLevelPerSector[s]}");
        }

        Debug.Log(sb.ToString());
    }

    static void Tally<T>(Dictionary<T, int> dict, T id) where T : Enum {
        // The numeric value of zero counts as no id. Example: a panel holding A, zero and A adds 2
        // to A and nothing else.
        if (Convert.ToInt32(id) == 0) return; // Skip "None"
        dict.TryGetValue(id, out int count);
        dict[id] = count + 1;
    }

    public static unsafe float CalculatePipeMetres(World world) {
        float total = 0f;
        for (int i = 0; i < world.connectionPoints.slabs.size; i++) {
            ConnectionPoint* cp = world.connectionPoints.slabs.get(i);
            // Free connection points and ones with nothing connected add no length.
            if (!cp->slabHeader.allocated || cp->connectedTo == null) continue;
            ConnectionPoint* other = world.get(cp->connectedTo);
            total += Vector3.Distance(cp->getPosition(world), other->getPosition(world));
        }
        // Halving treats each link as stored on both of its endpoints: two points joined 3 m apart
        // add 6 m and report 3 m.
        return total / 2f;
    }
}
