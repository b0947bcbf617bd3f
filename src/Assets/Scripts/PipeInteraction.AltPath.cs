using System.Collections.Generic;
using UnityEngine;

public partial class PipeInteraction
{
    /// <summary>
    /// When the direct pipe is blocked: looks for a detour (around the blockage or round a corner), shows it with the
    /// alternate-path holograms, and places it (pipes through intermediate spheres) on left click.
    /// Returns false, with the reason in error, when no affordable detour exists.
    /// </summary>
    private unsafe bool TryFindAndShowAltPath(
        ConnectionPoint* from, Vector3 startPos, Vector3 endPos, Vector3 endNormal,
        bool endIsPoint, ConnectionPoint* endCP,
        float height, float pipeRadius,
        Vector3? fromNeighborPos, ConnectionPoint* fromNeighborCP,
        out bool clicked, out string error)
    {
        clicked = false;
        error = "";

        // Continuing a pipe run keeps the detour in the plane of the run
        var alt = TryFindAltPath(startPos, endPos, endNormal, height, maxPlacementHeight,
            fromNeighborPos, pipeRadius, from, endCP, fromNeighborCP, !fromNeighborPos.HasValue);
        if (!alt.found)
        {
            error = alt.failReason;
            return false;
        }

        List<Vector3> waypoints = alt.waypoints;
        // Waypoints include the start and the end, so n waypoints give n - 1 segments. With one
        // hologram per segment, a detour can have at most as many segments as the pool holds.
        int segments = waypoints.Count - 1;
        if (segments > altPathHolograms.Length)
        {
            error = "No route found";
            return false;
        }

        // A segment must be 0.5% longer than the pipe diameter; radius 0.1 gives a 0.201 minimum.
        float minSegLength = pipeRadius * 2.01f;
        for (int s = 0; s < segments; s++)
        {
            float length = Vector3.Distance(waypoints[s], waypoints[s + 1]);
            if (length < minSegLength)
            {
                error = "Pipe segment too short";
                return false;
            }
            // A segment exactly maxPipeLength long is rejected.
            if (length >= maxPipeLength)
            {
                error = "Pipe segment too long";
                return false;
            }
        }

        if (!AreAllSegmentsClear(waypoints, from, endCP, pipeRadius, fromNeighborCP))
        {
            error = "Pipe path blocked";
            return false;
        }

        int cost = 0;
        for (int s = 0; s < segments; s++)
        {
            // Cost is charged per segment, and the total is compared with the Obtainium count
            // before anything is shown.
            cost += InputActionManager.calculatePipeCost(waypoints[s], waypoints[s + 1]);
        }
        var current = PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium);
        if (cost > current)
        {
            error = $"Need {cost - current} more Obtainium";
            return false;
        }

        for (int s = 0; s < segments; s++)
        {
            altPathHolograms[s].fromPos = waypoints[s];
            altPathHolograms[s].toPos = waypoints[s + 1];
            altPathHolograms[s].pipeScale = pipeRadius * 2;
            altPathHolograms[s].pipeMesh.GetComponent<MeshRenderer>().material = goodPlacement;
        }

        gameHud.ChangeLeftClickPrompt(endIsPoint ? "Connect pipe" : "Place pipe", true, "");
        gameHud.SetCrosshairStyle(CrosshairStyle.PipePlace);

        if (InputFixed.GetMouseButtonDown(0))
        {
            // Drops the first and last waypoints; the start is from, and the end is passed as
            // finalTarget.
            var intermediates = waypoints.GetRange(1, waypoints.Count - 2);
            PipeTargetNetworkIdentifier finalTarget = endIsPoint ? endCP : endPos;
            var lastPoint = PiperMain.p.game.inputActionManager.addMultiplePipes(from, intermediates, finalTarget);
            // A run ending in the air goes on from its new end; one ending on a connection point is finished
            buildingFromHandle = endIsPoint ? null : lastPoint;
            clicked = true;
        }

        return true;
    }
}
