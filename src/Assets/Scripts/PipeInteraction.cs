/*
 * Runs a pipe-building interaction mode driven by the player's cursor raycast hits. While no start
 * point is held, each frame offers to remove a broken pipe, to grab or delete an existing pipe, or
 * to start a pipe from a free connection end. Once buildingFromHandle is set, a hologram previews
 * a pipe to another connection point or to a wall surface. That preview is checked by
 * CanPlacePipe.Check, by a 110-degree bend limit against neighbouring pipes and by an Obtainium
 * cost check, and confirmed clicks are queued on the input action manager. When direct placement
 * is refused but allows an alternate route, TryFindAltPath, TryBuildPath and TrySamePlaneDetour
 * search for a wall-following route whose segments are tested with sphere casts. SetupMode must
 * run before activation or updates, because it creates the holograms the other methods
 * dereference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public partial class PipeInteraction : InteractionMode
{
    /// <summary>
    /// UpdateCurrentPipeEndpoint uses this camera to float the preview end 3 units ahead of the
    /// view when nothing is within reach.
    /// </summary>
    public Camera mainCamera;

    /// <summary>
    /// SetupMode instantiates this prefab six times: once for the main preview and five times for
    /// the alternate-path pool.
    /// </summary>
    public GameObject pipeHologramPrefab    =null;
    /// <summary>
    /// UpdatePipeMeshMaterial puts this material or badPlacement on the preview's pipe mesh.
    /// </summary>
    public Material   goodPlacement         =null;
    public Material   badPlacement          =null;
    /// <summary>
    /// InnerUpdate hides this marker each frame by scaling it to zero. When a valid surface is
    /// targeted it reshows it at 0.1 by height by 0.1, so its length shows the stand-off height.
    /// </summary>
    public Transform  placementMarker       =null;

    /// <summary>
    /// Preview pipe. InnerUpdate invalidates it at the start of each frame, and again whenever
    /// alternate holograms are drawn instead. fromPos follows the start point's body and toPos
    /// follows the cursor target.
    /// </summary>
    FakePipeBody              temporaryPipeBody;
    /// <summary>
    /// Fixed pool of five holograms, invalidated at the start of every placement frame before the
    /// alternate-path search runs.
    /// </summary>
    FakePipeBody[]            altPathHolograms;        // shown when direct placement fails
    /// <summary>
    /// Null means no pipe is being built. It is set when a free end is clicked or a pipe is
    /// grabbed. It is cleared on cancel, on connecting two ends and in DeactivateMode. After
    /// placing onto a surface it becomes the handle returned by addPipe, so building continues from
    /// the new end.
    /// </summary>
    ConnectionPointNetworkIdentifier? buildingFromHandle;

    /// <summary>
    /// Passed to every CanPlacePipe.Check call as the length limit.
    /// </summary>
    public float maxPipeLength = 20f;
    /// <summary>
    /// Overwritten on each placement frame with minHeight + 8 * range, one height step above the
    /// highest selectable step. It feeds the detour height range.
    /// </summary>
    public float maxPlacementHeight = 1f;

    public bool DEBUG_NO_COST = false;

    // Point before the last waypoint, or the incoming position when there is none
    static Vector3? GetPrevBefore(ref ApParams a) =>
        a.waypoints.Count >= 2 ? a.waypoints[a.waypoints.Count - 2] : a.incomingFromPos;

    /// <summary>
    /// Carries the growing waypoint list together with the point the route arrived from, so
    /// GetPrevBefore can supply the point before the current end for bend checks.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    private struct ApParams
    {
        public List<Vector3> waypoints;
        public Vector3? incomingFromPos;
    }

    /// <summary>
    /// The mode is gated behind the Base research entry.
    /// </summary>
    public override ResearchId requiredResearch => ResearchId.Base;

    public override string GetUIID()
    {
        return "pipe-mode";
    }

    public override string GetEnglishName()
    {
        return "Pipe manipulation mode";
    }

    public override TooltipRequestTags RequestedTooltipTags
    {
        get
        {
            return TooltipRequestTags.PipeConnection;
        }
    }

    /// <summary>
    /// Builds the preview and pooled holograms and resets the start handle. ActivateMode,
    /// DeactivateMode and ModeUpdate all touch these objects, so this call has to come first.
    /// </summary>
    public override void SetupMode(UnityEngine.UIElements.VisualElement root)
    {
        base.SetupMode(root);

        SUtil.DebugAssert(pipeHologramPrefab != null, "");
        temporaryPipeBody   = GameObject.Instantiate(pipeHologramPrefab).GetComponent<FakePipeBody>();

        // Pre-allocate pool of alternate-path holograms
        altPathHolograms = new FakePipeBody[5];
        for (int i = 0; i < altPathHolograms.Length; i++)
        {
            altPathHolograms[i] = GameObject.Instantiate(pipeHologramPrefab).GetComponent<FakePipeBody>();
            // Invalidating and then refreshing leaves each pooled hologram in the same state
            // DeactivateMode leaves it in.
            altPathHolograms[i].invalidate();
            altPathHolograms[i].refreshMesh();
        }

        buildingFromHandle   = null;
        placementMarker.localScale = new Vector3(0, 0, 0);
    }

    /// <summary>
    /// Gates the per-frame mesh refresh in ModeUpdate. DeactivateMode clears it, so hidden
    /// holograms are not rebuilt while the mode is off.
    /// </summary>
    bool selfActive   = false;

    public override void ActivateMode()
    {
        base.ActivateMode();
        selfActive = true;
    }

    /// <summary>
    /// Drops any pipe in progress and clears every hologram. Each one is invalidated before
    /// refreshMesh, so the rebuilt mesh reflects the cleared state.
    /// </summary>
    public override void DeactivateMode()
    {
        base.DeactivateMode();
        temporaryPipeBody.invalidate();
        buildingFromHandle = null;
        temporaryPipeBody.refreshMesh();

        for (int i = 0; i < altPathHolograms.Length; i++)
        {
            altPathHolograms[i].invalidate();
            altPathHolograms[i].refreshMesh();
        }

        selfActive   = false;
        // Reset so that a later activation from another path does not bounce back to mode 0 when
        // nothing is being built.
        cameFromSuperTool = false;
        placementMarker.localScale = new Vector3(0, 0, 0);
    }

    int pipePlacementStep=0;

    /// <summary>
    /// Returns InnerUpdate's result, which is true when a click started, grabbed, cancelled or
    /// completed a pipe. Meshes are refreshed afterwards so they show the positions InnerUpdate set
    /// this frame.
    /// </summary>
    public override bool ModeUpdate()
    {
        bool ret= InnerUpdate();

        // Refresh the hologram meshes every frame while this mode is active
        if (selfActive)
        {
            temporaryPipeBody.refreshMesh();
            for (int i = 0; i < altPathHolograms.Length; i++)
                altPathHolograms[i].refreshMesh();
        }

        return ret;
    }
    /// <summary>
    /// Has two phases chosen by whether the start handle still resolves: picking (broken pipe, then
    /// pipe body, then free end) and placing (cancel, then connection point, then surface, then
    /// free-floating preview). Prompts, crosshair and marker are reset up front, so each branch
    /// sets only what applies to it.
    /// </summary>
    public unsafe bool InnerUpdate()
    {
        var world = PiperMain.p.game.world;

        gameHud.ChangeRightClickPrompt("", true, "");
        gameHud.ChangeLeftClickPrompt("", true, "");
        gameHud.ChangeScrollWheelPrompt("", true, "");
        placementMarker.localScale = new Vector3(0, 0, 0);

        // tryGet yields null when there is no handle or its connection point no longer exists,
        // which drops the mode back into picking.
        ConnectionPoint* buildingFrom = buildingFromHandle.HasValue ? buildingFromHandle.Value.tryGet(world) : null;

        temporaryPipeBody.invalidate();

        // fromPos is updated only when the start point still has a body. Otherwise the preview
        // keeps its previous start.
        if (buildingFrom != null && buildingFrom->body()!=null)
            temporaryPipeBody.fromPos = buildingFrom->body().transform.position;

        if(buildingFrom == null)
        {
            if(cameFromSuperTool)
            {
                // When this mode was entered from another tool and nothing is being built, control
                // returns to mode 0.
                UnityEngine.Object.FindObjectOfType<InteractionModeSelector>().SkipToMode(0);
            }
            var playerObject = PiperMain.p.game.playerObject;

            //check for broken pipe to clean up
            if(playerObject.raycastHitsCount > 0 && playerObject.raycastHits[0].distance < interactDistance)
            {
                var brokenPipe=playerObject.raycastHits[0].collider.GetComponentInParent<BrokenPipeBehaviour>();
                if(brokenPipe!=null)
                {
                    gameHud.ChangeLeftClickPrompt("", true, "");
                    gameHud.ChangeRightClickPrompt("Remove broken pipe", true, "");
                    gameHud.SetCrosshairStyle(CrosshairStyle.PipeRemove);

                    if (InputFixed.GetMouseButtonDown(1))
                    {
                        // Deletion is queued as an input action rather than done here. The method
                        // returns false because building state does not change.
                        PiperMain.p.game.inputActionManager.add(new DeletePropData()
                        {
                            prop = new PropNetworkIdentifier(brokenPipe)
                        });
                        return false;
                    }
                }
            }

            //check for pipe body under cursor
            PipeHit hit = CheckPipeUnderCursor();

            if(hit.actual)
            {
                var farthest = world.tryGet(hit.farthest);
                if (farthest != null)
                    farthest->currentItemType.ToString();

                gameHud.ChangeLeftClickPrompt("Move pipe", true, "");
                gameHud.ChangeRightClickPrompt("Remove pipe segment", true, "");
                gameHud.SetCrosshairStyle(CrosshairStyle.PipeEdit);

                // Grabbing a pipe disconnects it and resumes building from the endpoint farther
                // from the click. For a click near end B of pipe A–B, building restarts at A and
                // the B side follows the cursor.
                if(InputFixed.GetMouseButtonDown(0))
                {
                    var a = world.tryGet(hit.pipe.connection.a);

                    if (a != null && farthest != null)
                    {
                        PiperMain.p.game.inputActionManager.addDisconnectPipe(world, a);
                        buildingFromHandle = new ConnectionPointNetworkIdentifier(world, farthest);
                        PiperMain.p.game.soundEffectManager.playOnce("Ping");
                    }
                    // Returns true even when an endpoint failed to resolve and nothing was
                    // disconnected.
                    return true;
                }
                else if (InputFixed.GetMouseButtonDown(1))
                {
                    // Right click removes the segment through endpoint a without starting a new
                    // pipe.
                    var a = world.tryGet(hit.pipe.connection.a);

                    if (a != null)
                    {
                        PiperMain.p.game.inputActionManager.addDisconnectPipe(world, a);
                        PiperMain.p.game.soundEffectManager.playOnce("Delete");
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }


            // The prompt is shown for any end under the cursor. A click starts a pipe only when
            // that end is not already connected.
            ConnectionPointBody endBody = CheckPipeEndUnderCursor();
            if(endBody!=null)
            {
                var conn=endBody.getConnectionPoint();
                FluidPrototypeId itemType = conn->staticItemType;
                conn->connectionType.ToString();
                string name = FluidPrototypes.instance[itemType].englishName;
                gameHud.ChangeLeftClickPrompt("Start new pipe", true, "");
                gameHud.SetCrosshairStyle(CrosshairStyle.PipeStart);

                if (InputFixed.GetMouseButtonDown(0) && !endBody.IsAlreadyConnected())
                {
                    buildingFromHandle = new ConnectionPointNetworkIdentifier(world, conn);
                    PiperMain.p.game.soundEffectManager.playOnce("Ping");
                    return true;
                }
            }

            return false;
        }
            
        // Placing phase: a start point is held and resolved.
        gameHud.SetCrosshairStyle(CrosshairStyle.PipePlace);
        //exit out of pipe placing mode on cancel or when the start point is no longer valid
        gameHud.ChangeRightClickPrompt("Cancel placing pipe", true, "");
        // Cancels on right click, or when the start point has been connected since it was picked.
        if (InputFixed.GetMouseButtonDown(1)  || BuildingFromPointInvalid(buildingFrom))
        {
            buildingFromHandle = null;
            PiperMain.p.game.soundEffectManager.playOnce("Back");
            return true;
        }

        // The preview's scale is the pipe diameter for the start point's pipe type.
        float pipeBodyRadius = Constants.pipeTypeRadii[buildingFrom->pipeType];
        temporaryPipeBody.pipeScale = pipeBodyRadius * 2;

        // Height stepping applies to every pipe type other than Medium. Medium pipes stay at step
        // 0, the lowest height.
        var largePipe = buildingFrom->pipeType != PipeType.Medium;
        if(!largePipe)
        {
            pipePlacementStep = 0;
        }
        else if (UnityEngine.Input.mouseScrollDelta.y > 0)
        {
            pipePlacementStep++;
        }
        else if (UnityEngine.Input.mouseScrollDelta.y < 0)
        {
            pipePlacementStep--;
        }

        // Step is clamped to 0..7, and step 7 reaches 0.78. For radius 0.1: minHeight is 0.11 and
        // range is about 0.0957, so step 3 gives about 0.397 and maxPlacementHeight is about
        // 0.876.
        pipePlacementStep = Math.Clamp(pipePlacementStep, 0, 7);
        float minHeight = pipeBodyRadius + 0.01f;
        float range = (0.78f - minHeight) / 7;
        float height = (minHeight + (pipePlacementStep * range));
        maxPlacementHeight = minHeight + (8* range);

        // Hide alt-path holograms while we recalculate
        for (int i = 0; i < altPathHolograms.Length; i++) altPathHolograms[i].invalidate();

        Vector3 startPos = buildingFrom->body().transform.position;
        Vector3? fromNeighborPos = null;
        ConnectionPoint* fromNeighborCP = null;
        // For an intermediate start, the pipe attached to the node's other side gives the incoming
        // direction, so the bend limit also applies through the node.
        if (buildingFrom->connectionType == ConnectionPointType.IntermediateConnection)
        {
            var otherSide = NodeLogic.intermediateGetOtherSide(world, buildingFrom);
            var conn = otherSide->connectedTo.tryGetPointer();
            if (conn != null)
            {
                fromNeighborPos = conn->getPosition(world);
                fromNeighborCP = conn;
            }
        }

        ConnectionPointBody body = CheckPipeEndUnderCursor();
        if (body != null)
        {
            var endConn = body.getConnectionPoint();
            // Mismatched sizes are refused before any placement check, with a red preview and no
            // click handling.
            if (endConn->pipeType != buildingFrom->pipeType)
            {
                temporaryPipeBody.toPos = body.transform.position;
                UpdatePipeMeshMaterial(false);
                gameHud.ChangeLeftClickPrompt("Connect pipe", false, "Pipe sizes do not match");
                gameHud.SetCrosshairStyle(CrosshairStyle.PipeNotAllowed);
                return false;
            }
            else if (!body.IsAlreadyConnected() && buildingFrom->body().CanConnectTo(body))
            {
                temporaryPipeBody.toPos = body.transform.position;
                // Validates against the target connection point itself, not a free position.
                var res = CanPlacePipe.Check(buildingFrom,
                    body.getConnectionPoint(),
                    transform.position,
                    interactDistance,
                    maxPipeLength);

                // Bend at the start: the direction from the neighbour into the start is compared
                // with the direction from the start to the target. Straight on is 0 degrees and a
                // U-turn is 180 degrees; anything over 110 is refused but may still be rerouted.
                if (res.canPlace && fromNeighborPos.HasValue && !IsAngleAcceptable(fromNeighborPos.Value, startPos, body.transform.position, 110f))
                    res = new CanPlacePipeResult { canPlace = false, allowAltPath = true, errorMessage = "Pipe path blocked" };

                if (res.canPlace)
                {
                    var endCP = body.getConnectionPoint();
                    // The same bend rule is applied at the target when it is an intermediate node,
                    // using the pipe on its opposite side.
                    if (endCP->connectionType == ConnectionPointType.IntermediateConnection)
                    {
                        var otherSide = NodeLogic.intermediateGetOtherSide(world, endCP);
                        var conn = otherSide->connectedTo.tryGetPointer();
                        if (conn != null && !IsAngleAcceptable(startPos, body.transform.position, conn->getPosition(world), 110f))
                            res = new CanPlacePipeResult { canPlace = false, allowAltPath = true, errorMessage = "Pipe path blocked" };
                    }
                }

                // When refused with rerouting allowed, an alternate route is tried toward this
                // connection point. Vector3.zero is passed in the position where the surface
                // branch passes the wall normal.
                if (!res.canPlace && res.allowAltPath)
                {
                    if (TryFindAndShowAltPath(
                            buildingFrom,
                            startPos,
                            body.transform.position,
                            Vector3.zero,
                            true,
                            body.getConnectionPoint(),
                            height, pipeBodyRadius, fromNeighborPos, fromNeighborCP,
                            out bool altClicked, out string altError))
                    {
                        // A found route replaces the direct preview, and the alternate search's
                        // click result is returned as is.
                        temporaryPipeBody.invalidate();  // don't draw over alt holograms
                        return altClicked;
                    }
                    // The alternate search's failure reason replaces the direct refusal message.
                    res = new CanPlacePipeResult { canPlace = false, errorMessage = altError };
                }

                if (res.canPlace)
                {
                    // Cost is checked only after geometry passes. With a cost of 12 and 5 in
                    // stock, the prompt reads "Need 7 more Obtainium".
                    var cost = InputActionManager.calculatePipeCost(startPos, body.transform.position);
                    var current = PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium);

                    if (cost > current)
                    {
                        res = new CanPlacePipeResult{canPlace=false,errorMessage=$"Need {cost- current} more Obtainium"};
                    }
                }

                UpdatePipeMeshMaterial(res.canPlace);
                gameHud.ChangeLeftClickPrompt("Connect pipe", res.canPlace, res.errorMessage);
                gameHud.SetCrosshairStyle(res.canPlace ? CrosshairStyle.PipePlace : CrosshairStyle.PipeNotAllowed);

                // Refused placements return before the click is read, so clicking a red preview
                // does nothing.
                if (!res.canPlace) return false;

                if (InputFixed.GetMouseButtonDown(0))
                {
                    // Both ends are now connected, so building stops rather than continuing from
                    // the target.
                    PiperMain.p.game.inputActionManager.addPipe(buildingFrom, body.getConnectionPoint());
                    buildingFromHandle = null;
                    return true;
                }
                return false;
            }
            return false;
        }

        // Free placement onto a surface under the cursor.
        Utils.PlacementInfo surface = Utils.GetAttachSurfaceAtCursor(interactDistance);

        // Surfaces that do not accept pipes are treated as invalid, which leads to the
        // free-floating red preview below.
        if(!surface.placeTypes.HasFlag(PlacementTargetProvider.PlacementTypes.Pipes))
        {
            surface.valid = false;
        }

        if(surface.valid)
        {
            if(largePipe)
            {
                gameHud.ChangeScrollWheelPrompt("Adjust height", true, "");
            }
            // The end stands off the surface along its normal by the selected height.
            Vector3 endPos = surface.position + surface.normal * height;
            temporaryPipeBody.toPos = endPos;
            placementMarker.position = surface.position;
            placementMarker.eulerAngles = Utils.alignObjectToSurface(surface.normal);
            placementMarker.localScale = new Vector3(0.1f, height, 0.1f);
            CanPlacePipeResult placementRes = CanPlacePipe.Check(
                buildingFrom,
                endPos,
                transform.position,
                interactDistance,
                maxPipeLength
                );

            // Holding Left Shift pushes the end one radius further along the pipe. From (0,0,0) to
            // (2,0,0) with radius 0.1, the end moves to (2.1,0,0). This happens before validation,
            // so the check covers the extended point.
            if (UnityEngine.Input.GetKey(KeyCode.LeftShift))
            {
                Vector3 dir = (temporaryPipeBody.toPos - temporaryPipeBody.fromPos).normalized * pipeBodyRadius;
                temporaryPipeBody.toPos += dir;
            }


            // This check is the one whose result decides placement, because it uses the possibly
            // extended end.
            placementRes = CanPlacePipe.Check(
                buildingFrom,
                temporaryPipeBody.toPos,
                transform.position,
                interactDistance,
                maxPipeLength
                );

            // Check the angle against the neighbouring pipe
            if (placementRes.canPlace && fromNeighborPos.HasValue
                    && !IsAngleAcceptable(fromNeighborPos.Value, startPos, temporaryPipeBody.toPos, 110f))
                placementRes = new CanPlacePipeResult
                {
                    canPlace = false,
                    allowAltPath = true,
                    errorMessage = "Pipe path blocked"
                };

            // Try alternate displaced/L path when direct is blocked
            if (!placementRes.canPlace && placementRes.allowAltPath)
            {
                if (TryFindAndShowAltPath(
                        buildingFrom,
                        startPos,
                        temporaryPipeBody.toPos,
                        surface.normal,
                        false,
                        null,
                        height, pipeBodyRadius, fromNeighborPos, fromNeighborCP,
                        out bool altClicked, out string altError))
                {
                    // A found route replaces the direct preview, and the alternate search's click
                    // result is returned.
                    temporaryPipeBody.invalidate();  // don't draw over alt holograms
                    return altClicked;
                }
                placementRes = new CanPlacePipeResult { canPlace = false, errorMessage = altError };
            }

            if (placementRes.canPlace)
            {
                var cost = InputActionManager.calculatePipeCost(startPos, temporaryPipeBody.toPos);
                var current = PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium);

                if (cost > current)
                {
                    placementRes = new CanPlacePipeResult{canPlace=false,errorMessage=$"Need {cost- current} more Obtainium"};
                }
            }

            UpdatePipeMeshMaterial(placementRes.canPlace);
            gameHud.ChangeLeftClickPrompt("Place pipe", placementRes.canPlace, placementRes.errorMessage);
            gameHud.SetCrosshairStyle(placementRes.canPlace? CrosshairStyle.PipePlace : CrosshairStyle.PipeNotAllowed);

            if (!placementRes.canPlace) return false;

            if (InputFixed.GetMouseButtonDown(0))
            {
                // addPipe's returned handle becomes the new start, so successive clicks chain
                // segments.
                buildingFromHandle = PiperMain.p.game.inputActionManager.addPipe(buildingFrom, temporaryPipeBody.toPos);
                return true;
            }
            return false;
        }
        else
        {
            // With no usable surface the preview follows the raw hit point or floats ahead of the
            // camera, and it is always drawn as invalid.
            UpdateCurrentPipeEndpoint();
            UpdatePipeMeshMaterial(false);
        }

        return false;
    }

    /// <summary>
    /// True when the nearest hit is within reach (inclusive) and is a pipe, a free pipe end or a
    /// broken pipe. It uses the same cursor helpers as InnerUpdate.
    /// </summary>
    public override bool ObjectOfInterestUnderCursor()
    {
        var playerObject = PiperMain.p.game.playerObject;
        return playerObject.raycastHitsCount > 0
            && playerObject.raycastHits[0].distance <= interactDistance
            && (CheckPipeUnderCursor().actual
                || CheckPipeEndUnderCursor() != null
                || playerObject.raycastHits[0].collider.GetComponentInParent<BrokenPipeBehaviour>() != null);
    }

    // Result of an alternate path search: the waypoints when found, otherwise the reason it failed
    private struct AltPathResult
    {
        public bool found;
        public List<Vector3> waypoints;
        public string failReason;
    }

    /// <summary>
    /// Finds wall normals at both ends and fails with a reason if either is missing. It then lets
    /// TryBuildPath append waypoints after startPos. wallsLeft is passed as 0, so the route is a
    /// single corner between the two walls or a same-plane detour. A result ending at an
    /// intermediate node is finally checked for its bend into that node's other pipe.
    /// </summary>
    private unsafe AltPathResult TryFindAltPath(
        Vector3 startPos, Vector3 endPos, Vector3 endNormal,
        float actualPlacementHeight, float maxHeight,
        Vector3? prevPipePos, float pipeRadius,
        ConnectionPoint* ignoreStartCP, ConnectionPoint* ignoreEndCP, ConnectionPoint* ignorePrevCP,
        bool allowHeightRaise)
    {
        // The search radius scales with the height limit. maxHeight 0.876 gives about 1.31.
        Vector3 startNormal = FindNearestWallNormal(startPos, maxHeight * 1.5f);
        // A zero end normal means the caller supplied none, so one is looked up like the start's.
        if (endNormal == Vector3.zero)
            endNormal = FindNearestWallNormal(endPos, maxHeight * 1.5f);

        if (startNormal == Vector3.zero)
            return new AltPathResult { found = false, failReason = "No wall surface near start" };
        if (endNormal == Vector3.zero)
            return new AltPathResult { found = false, failReason = "No wall surface near end" };

        // Each segment must be slightly longer than a pipe diameter. Radius 0.1 gives 0.201.
        float minSegLength = pipeRadius * 2.01f;

        var waypoints = new List<Vector3> { startPos };

        bool ok = TryBuildPath(
            waypoints, startPos, startNormal, endPos, endNormal, 0,
            actualPlacementHeight, maxHeight, pipeRadius, prevPipePos, minSegLength,
            ignoreStartCP, ignoreEndCP, ignorePrevCP, allowHeightRaise);

        if (!ok) return new AltPathResult { found = false, failReason = "No route found" };

        if (ignoreEndCP != null && ignoreEndCP->connectionType == ConnectionPointType.IntermediateConnection)
        {
            var world = PiperMain.p.game.world;
            var opposite = NodeLogic.intermediateGetOtherSide(world, ignoreEndCP);
            var connected = opposite->connectedTo.tryGetPointer();
            Vector3? neighbor = connected != null ? connected->getPosition(world) : null;
            // The second-to-last waypoint is the route's approach into endPos.
            if (neighbor.HasValue && !IsAngleAcceptable(waypoints[waypoints.Count - 2], endPos, neighbor.Value, 110f))
                return new AltPathResult { found = false, failReason = "Pipe path blocked" };
        }

        return new AltPathResult { found = true, waypoints = waypoints };
    }

    /// <summary>
    /// Recursive builder that appends to the shared waypoints list and leaves it unchanged whenever
    /// it returns false. With wallsLeft 0 it joins the current plane to the end plane through a
    /// corner, or detours within one plane when the planes are near parallel. Otherwise it casts
    /// four rays along the current plane to find a next wall, adds the corner, recurses with one
    /// fewer wall and removes the corner if the recursion fails.
    /// </summary>
    private unsafe bool TryBuildPath(
        List<Vector3> waypoints, Vector3 curPos, Vector3 curNormal,
        Vector3 endPos, Vector3 endNormal,
        int wallsLeft, float height, float maxHeight, float pipeRadius, Vector3? incomingFromPos, float minSegLength,
        ConnectionPoint* ignoreStartCP, ConnectionPoint* ignoreEndCP, ConnectionPoint* ignorePrevCP,
        bool allowHeightRaise)
    {
        var ap = new ApParams { waypoints = waypoints, incomingFromPos = incomingFromPos };
        const int mask = 32832;
        // Wall search distance grows with height. Height 0.4 searches 3.2 units.
        float maxSearchDist = height * 8f;

        if (wallsLeft == 0)
        {
            // Try to reach endPos directly (its surface is the last wall)
            var crossProd = Vector3.Cross(curNormal, endNormal);
            // For unit normals this is sin² of the angle between the planes, so under 0.01 means
            // the planes differ by less than about 5.7 degrees and no usable corner exists.
            if (crossProd.sqrMagnitude < 0.01f)
            {
                // Same-plane detour: route around the blockage via a detour point
                return TrySamePlaneDetour(ap.waypoints, ap.waypoints[ap.waypoints.Count-1], curNormal, endPos,
                    height, maxHeight, pipeRadius, minSegLength, GetPrevBefore(ref ap),
                    ap.waypoints.Count == 1 ? ignoreStartCP : null,
                    ignoreEndCP,
                    ap.waypoints.Count == 1 ? ignorePrevCP : null,
                    allowHeightRaise);
            }

            // Corner at the intersection of the current plane and the end plane
            var corner = FindCornerPoint(curPos, curNormal, endPos, endNormal, (curPos + endPos) * 0.5f);
            if (!corner.HasValue) return false;
            // Corners far outside the start–end span are rejected, as are legs shorter than
            // minSegLength on either side.
            if (!IsReasonableCornerPoint(corner.Value, ap.waypoints[0], endPos)) return false;
            if (Vector3.Distance(ap.waypoints[ap.waypoints.Count - 1], corner.Value) < minSegLength) return false;
            if (Vector3.Distance(corner.Value, endPos) < minSegLength) return false;
            // The bend is checked at the current end, before the corner is added.
            var beforeCorner = GetPrevBefore(ref ap);
            if (beforeCorner.HasValue && !IsAngleAcceptable(beforeCorner.Value, ap.waypoints[ap.waypoints.Count - 1], corner.Value, 110f))
                return false;
            ap.waypoints.Add(corner.Value);
            if (!IsAngleAcceptable(ap.waypoints[ap.waypoints.Count - 2], corner.Value, endPos, 110f))
            {
                // Undo the append so a false return leaves the list unchanged.
                ap.waypoints.RemoveAt(ap.waypoints.Count - 1);
                return false;
            }
            ap.waypoints.Add(endPos);
            return true;
        }

        Vector3[] perpDirs = GetPerpDirs(curNormal);
        for (int d = 0; d < perpDirs.Length; d++)
        {
            Vector3 perpDir = perpDirs[d];

            if (!Physics.Raycast(curPos, perpDir, out RaycastHit wallHit, maxSearchDist, mask))
                continue;

            Vector3 wallNormal = wallHit.normal;
            // The normal is flipped, if needed, to face curPos, so the offset point lies on the
            // pipe's side of the wall.
            if (Vector3.Dot(wallNormal, curPos - wallHit.point) < 0f) wallNormal = -wallNormal;

            Vector3 nextPos = wallHit.point + wallNormal * height;

            // Use plane-plane intersection for a geometrically correct corner at full pipe radius
            var corner = FindCornerPoint(curPos, curNormal, nextPos, wallNormal, (curPos + nextPos) * 0.5f);
            if (!corner.HasValue || !IsReasonableCornerPoint(corner.Value, ap.waypoints[0], endPos)
                || Vector3.Distance(ap.waypoints[ap.waypoints.Count - 1], corner.Value) < minSegLength)
                continue;

            var beforeCorner = GetPrevBefore(ref ap);
            if (beforeCorner.HasValue && !IsAngleAcceptable(beforeCorner.Value, ap.waypoints[ap.waypoints.Count - 1], corner.Value, 110f))
                continue;

            ap.waypoints.Add(corner.Value);
            // Later walls are not adjacent to the start, so the incoming position and the start
            // and previous exemptions are dropped.
            if (TryBuildPath(ap.waypoints, nextPos, wallNormal, endPos, endNormal,
                wallsLeft - 1, height, maxHeight, pipeRadius, null, minSegLength,
                null, ignoreEndCP, null, allowHeightRaise))
                return true;
            // Backtrack, then try the next direction.
            ap.waypoints.RemoveAt(ap.waypoints.Count - 1);
        }

        return false;
    }

    /// <summary>
    /// Casts along the six world axes and keeps the nearest hit's normal, flipped to face pos.
    /// Vector3.zero means no wall was found, and TryFindAltPath treats that as failure.
    /// </summary>
    private Vector3 FindNearestWallNormal(Vector3 pos, float searchRadius)
    {
        const int mask = 32832;
        Vector3[] dirs = { Vector3.up, Vector3.down, Vector3.left, Vector3.right, Vector3.forward, Vector3.back };
        float best = float.MaxValue;
        Vector3 bestNormal = Vector3.zero;
        foreach (var d in dirs)
        {
            if (Physics.Raycast(pos, d, out RaycastHit hit, searchRadius, mask) && hit.distance < best)
            {
                best = hit.distance;
                bestNormal = hit.normal;
                if (Vector3.Dot(bestNormal, pos - hit.point) < 0) bestNormal = -bestNormal;
            }
        }
        return bestNormal;
    }

    // Returns the point on the intersection line of two planes that is closest to referencePoint
    private static Vector3? FindCornerPoint(
        Vector3 planeAPoint, Vector3 planeANormal,
        Vector3 planeBPoint, Vector3 planeBNormal,
        Vector3 referencePoint)
    {
        // Line direction is the cross of the normals. Parallel planes yield null.
        var lineDir = Vector3.Cross(planeANormal, planeBNormal);
        if (lineDir.sqrMagnitude < 0.000001f) return null;
        lineDir = lineDir.normalized;

        float dA = Vector3.Dot(planeANormal, planeAPoint);
        float dB = Vector3.Dot(planeBNormal, planeBPoint);
        float nnDot = Vector3.Dot(planeANormal, planeBNormal);
        float denom = 1f - nnDot * nnDot;
        if (Mathf.Abs(denom) < 0.000001f) return null;

        // Solves for a point alpha*nA + beta*nB lying on both planes (valid for unit normals),
        // then projects referencePoint onto the line. Example: the plane y=1 with normal up and
        // the plane x=2 with normal right give (2,1,0), and reference (5,5,3) gives (2,1,3).
        float alpha = (dA - dB * nnDot) / denom;
        float beta = (dB - dA * nnDot) / denom;
        var linePoint = alpha * planeANormal + beta * planeBNormal;

        float t = Vector3.Dot(referencePoint - linePoint, lineDir);
        return linePoint + t * lineDir;
    }

    /// <summary>
    /// Accepts a corner within three times the start–end distance of both ends. A 2-unit span
    /// allows corners up to 6 units from each.
    /// </summary>
    private static bool IsReasonableCornerPoint(Vector3 corner, Vector3 start, Vector3 end)
    {
        float dist = Vector3.Distance(start, end);
        return Vector3.Distance(corner, start) <= dist * 3f
            && Vector3.Distance(corner, end) <= dist * 3f;
    }

    // Four directions perpendicular to normal (excluding the normal itself)
    private static Vector3[] GetPerpDirs(Vector3 normal)
    {
        // A world-up cross gives the first in-plane axis. For near-vertical normals it
        // degenerates, so forward is used instead. The second axis is orthogonal to both, giving
        // four in-plane directions.
        var right = Vector3.Cross(normal, Vector3.up);
        if (right.sqrMagnitude < 0.01f) right = Vector3.Cross(normal, Vector3.forward);
        right.Normalize();
        var fwd = Vector3.Cross(right, normal).normalized;
        return new[] { right, -right, fwd, -fwd };
    }

    // Returns true if the angle at corner between before and after is within maxAngle degrees
    private static bool IsAngleAcceptable(Vector3 before, Vector3 corner, Vector3 after, float maxAngle = 110f)
    {
        // Measures the turn between the incoming and outgoing directions. 0 degrees is straight; a
        // 90-degree L passes the 110 default and a reversal of 180 fails.
        var toCorner = (corner - before).normalized;
        var fromCorner = (after - corner).normalized;
        return Vector3.Angle(toCorner, fromCorner) <= maxAngle;
    }

    // Check all segments in a waypoint path for intersection with existing pipes.
    // startCP/endCP: connection points to exempt in the first/last segment respectively.
    private static unsafe bool AreAllSegmentsClear(
        List<Vector3> waypoints,
        ConnectionPoint* startCP, ConnectionPoint* endCP, float pipeRadius,
        ConnectionPoint* prevCP)
    {
        // Segment s runs from waypoint s to s+1. The first segment exempts startCP and prevCP and
        // the last exempts endCP; with two waypoints one segment gets all three. Fewer than two
        // waypoints means no segments, so the result is true.
        int lastSeg = waypoints.Count - 2;
        for (int s = 0; s <= lastSeg; s++)
        {
            var sCP = (s == 0) ? startCP : null;
            var eCP = (s == lastSeg) ? endCP : null;
            var segmentPrevCP = (s == 0) ? prevCP : null;
            if (!IsSegmentClear(waypoints[s], waypoints[s + 1], pipeRadius, sCP, eCP, segmentPrevCP))
                return false;
        }
        return true;
    }

    // Check one segment [from, to] for intersection with existing pipes (SphereCastAll).
    // Exempts pipes attached to ignoreFromCP, ignoreToCP or ignoreFromPrevCP, and pipes whose
    // ends belong to the owners of ignoreFromCP/ignoreToCP.
    // Handles PipeBody, IntermediatePipeSphereBehaviour and ConnectionInteractionCollider hits.
    private static unsafe bool IsSegmentClear(
        Vector3 from, Vector3 to, float pipeRadius,
        ConnectionPoint* ignoreFromCP, ConnectionPoint* ignoreToCP,
        ConnectionPoint* ignoreFromPrevCP = null)
    {
        // Zero-length segments are clear. Otherwise any hit that none of the exemptions below
        // skips makes the segment blocked, including colliders that are not pipe parts.
        const int mask = Constants.LAYER_NORMAL_COLLISION;
        Vector3 dir = to - from;
        float dist = dir.magnitude;
        if (dist < 0.001f) return true;
        dir /= dist;

        // The sweep sphere is half the pipe radius.
        var hits = Physics.SphereCastAll(from, pipeRadius * 0.5f, dir, dist, mask);
        foreach (var hit in hits)
        {
            // Direct pipe body hit: exempt connections belonging to any exempted prop or the neighbor prop
            var pipeBody = hit.transform.GetComponentInParent<PipeBody>();
            if (pipeBody != null)
            {
                // A pipe touching an exempted connection point is ignored.
                if (ignoreFromCP != null &&
                    (pipeBody.connection.a.p == ignoreFromCP || pipeBody.connection.b.p == ignoreFromCP)) continue;
                if (ignoreToCP != null &&
                    (pipeBody.connection.a.p == ignoreToCP || pipeBody.connection.b.p == ignoreToCP)) continue;
                if (ignoreFromPrevCP != null &&
                    (pipeBody.connection.a.p == ignoreFromPrevCP || pipeBody.connection.b.p == ignoreFromPrevCP)) continue;
                // For intermediate nodes also exempt the opposite pipe on the same node (2-pipe node)
                if (ignoreFromCP != null && ignoreFromCP->connectionType == ConnectionPointType.IntermediateConnection)
                {
                    // Pipes on the same intermediate node as an exempted point are ignored, which
                    // covers the node's opposite pipe.
                    if (pipeBody.connection.a.p->owner == ignoreFromCP->owner) continue;
                    if (pipeBody.connection.b.p->owner == ignoreFromCP->owner) continue;
                }
                if (ignoreToCP != null && ignoreToCP->connectionType == ConnectionPointType.IntermediateConnection)
                {
                    if (pipeBody.connection.a.p->owner == ignoreToCP->owner) continue;
                    if (pipeBody.connection.b.p->owner == ignoreToCP->owner) continue;
                }
                // General: if both connections belong to an exempted prop, skip regardless of connection type
                if (ignoreFromCP != null &&
                    (pipeBody.connection.a.p->owner == ignoreFromCP->owner &&
                     pipeBody.connection.b.p->owner == ignoreFromCP->owner)) continue;
                if (ignoreToCP != null &&
                    (pipeBody.connection.a.p->owner == ignoreToCP->owner &&
                     pipeBody.connection.b.p->owner == ignoreToCP->owner)) continue;
            }

            // Intermediate node sphere body (IntermediatePipeSphereBehaviour)
            var intermediateBody = hit.transform.GetComponentInParent<IntermediatePipeSphereBehaviour>();
            if (intermediateBody != null)
            {
                // The node's own sphere is ignored when it owns either exempted point.
                var nodeHandle = intermediateBody.getNode()->getHandleToSelf();
                if ((ignoreFromCP != null && ignoreFromCP->owner == nodeHandle) ||
                    (ignoreToCP   != null && ignoreToCP->owner   == nodeHandle))
                    continue;
            }

            // Connection interaction collider
            var connBody = hit.transform.GetComponentInParent<ConnectionInteractionCollider>();
            if (connBody != null)
            {
                // Connection colliders belonging to an exempted point's owning node are ignored in
                // the same way.
                var nodeHandle = connBody.GetConnectionPoint().owner.getNode()->getHandleToSelf();
                if ((ignoreFromCP != null && ignoreFromCP->owner == nodeHandle) ||
                    (ignoreToCP   != null && ignoreToCP->owner   == nodeHandle))
                    continue;
            }

            // Anything not skipped above blocks the segment.
            return false;
        }
        return true;
    }

    // Attempt a same-plane detour around a blocking object through a single detour point
    // beside the midpoint, optionally raised off the wall.
    // When allowHeightRaise=false, only height=0 (same-plane) detour points are tried — safe when the
    // same-plane angle must be preserved (e.g. stacking pipes end-to-end).
    private static unsafe bool TrySamePlaneDetour(
        List<Vector3> waypoints, Vector3 from, Vector3 wallNormal, Vector3 to,
        float minHeight, float maxHeight, float pipeRadius, float minSegLength,
        Vector3? prevBefore,
        ConnectionPoint* ignoreFromCP, ConnectionPoint* ignoreToCP, ConnectionPoint* ignorePrevCP,
        bool allowHeightRaise)
    {
        // Project the direction onto the wall surface
        var sideDir = Vector3.ProjectOnPlane(to - from, wallNormal);
        // sideDir is the in-wall direction toward the target. A target straight off the wall has
        // none, so there is no detour.
        if (sideDir.sqrMagnitude < 0.001f) return false;
        sideDir.Normalize();
        // awayDir lies in the wall plane, sideways to the route, and is used for lateral offsets.
        var awayDir = Vector3.Cross(wallNormal, sideDir).normalized;
        float dist = Vector3.Distance(from, to);

        float heightRange = maxHeight - minHeight;
        // Height attempts: 0 = same plane; when raising is allowed, 4 heights spread over the range
        int numHeightAttempts = allowHeightRaise && heightRange > pipeRadius ? 4 : 1;
        var heightAttempts = new float[numHeightAttempts];
        for (int ha = 0; ha < numHeightAttempts; ha++)
            heightAttempts[ha] = numHeightAttempts > 1 ? heightRange * ha / (numHeightAttempts - 1) : 0f;
        // For dist 2 and radius 0.1 the offsets are 0, 0.3, 0.6, 1.0, 1.0 and 1.6.
        var lateralOffsets = new[] { 0f, pipeRadius * 3f, pipeRadius * 6f, pipeRadius * 10f, dist * 0.5f, dist * 0.8f };

        var mid = (from + to) * 0.5f;

        foreach (float additionalHeight in heightAttempts)
        {
            foreach (float offset in lateralOffsets)
            {
                // Zero offset at zero height is the midpoint of the straight route itself, so it
                // is skipped.
                if (offset == 0f && additionalHeight == 0f) continue;
                var signs = offset == 0f ? new[] { 1 } : new[] { 1, -1 };
                foreach (int sign in signs)
                {
                    // Detour point beside the midpoint, raised off the wall by the current height attempt
                    Vector3 detourPoint = mid + awayDir * (offset * sign) + wallNormal * additionalHeight;

                    // Each detour must keep both legs long enough, keep the incoming bend and the
                    // bend at the detour point within 110 degrees, and have both legs clear of
                    // obstacles.
                    if (Vector3.Distance(from, detourPoint) < minSegLength) continue;
                    if (Vector3.Distance(detourPoint, to) < minSegLength) continue;
                    if (prevBefore.HasValue
                            && !IsAngleAcceptable(prevBefore.Value, from, detourPoint)) continue;
                    if (!IsAngleAcceptable(from, detourPoint, to)) continue;

                    // Check both segments of the two-segment detour path
                    if (!IsSegmentClear(from, detourPoint, pipeRadius, ignoreFromCP, null, ignorePrevCP)) continue;
                    if (!IsSegmentClear(detourPoint, to, pipeRadius, null, ignoreToCP)) continue;

                    // All clear - add detour point and end point
                    waypoints.Add(detourPoint);
                    waypoints.Add(to);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// actual stays false when no pipe was found, and the other fields are then unset.
    /// </summary>
    private class PipeHit
    {
        public bool actual;
        public PipeBody pipe;

        public ConnectionPointHandle farthest;
        public ConnectionPointHandle closest;
    }

    /// <summary>
    /// Walks the hits in order, ignoring colliders on other layers. The first matching hit decides
    /// the result: beyond reach gives null, a connection collider gives its body, and an
    /// intermediate sphere gives its first free side. A full node or any other collider gives null.
    /// </summary>
    private unsafe ConnectionPointBody CheckPipeEndUnderCursor()
    {
        const int mask = Constants.LAYER_NORMAL_COLLISION;
        var playerObject = PiperMain.p.game.playerObject;
        for (int i = 0; i < playerObject.raycastHitsCount; i++)
        {
            if ((mask & (1 << playerObject.raycastHits[i].collider.gameObject.layer)) != 0)
            {
                if (playerObject.raycastHits[i].distance >= interactDistance)
                    return null;

                var connectionInteractionCollider = playerObject.raycastHits[i].collider.GetComponent<ConnectionInteractionCollider>();
                if (connectionInteractionCollider != null) return connectionInteractionCollider.GetConnectionPoint();

                var intermediatePipeBehaviour = playerObject.raycastHits[i].collider.GetComponentInParent<IntermediatePipeSphereBehaviour>();
                if (intermediatePipeBehaviour == null) break;

                var prop = intermediatePipeBehaviour.propHandle.p;
                // The sphere's prop node has two connection points, and side 0 is preferred when
                // both are free.
                var inducedNode = PiperMain.p.game.world.get(prop->getNode(0));
                var side0 = PiperMain.p.game.world.get(inducedNode->getConnectionPoint(0));
                var side1 = PiperMain.p.game.world.get(inducedNode->getConnectionPoint(1));

                if (side0->connectedTo == ConnectionPointHandle.Null)
                {
                    return side0->body();
                }
                if (side1->connectedTo == ConnectionPointHandle.Null)
                {
                    return side1->body();
                }

                //The intermediate node is completely connected, break out
                    break;
                
            }
        }
        return null;
    }

    /// <summary>
    /// The first hit on the collision layers within reach must redirect to a pipe body. The
    /// endpoint farther from the hit point becomes farthest, and ties make b farthest. A hit 1 unit
    /// from a and 3 from b gives farthest b and closest a.
    /// </summary>
    private unsafe PipeHit CheckPipeUnderCursor()
    {
        const int mask = Constants.LAYER_NORMAL_COLLISION;
        var world = PiperMain.p.game.world;
        var playerObject = PiperMain.p.game.playerObject;
        PipeHit ret = new PipeHit();
        for (int i = 0; i < playerObject.raycastHitsCount; i++)
        {
            if ((mask & (1 << playerObject.raycastHits[i].collider.gameObject.layer)) != 0)
            {
                if (playerObject.raycastHits[i].distance >= interactDistance)
                    break;

                var pipeRedirect = playerObject.raycastHits[i].collider.GetComponent<PipeBodySelectionRedirect>();
                if (pipeRedirect == null)
                    break;
                
                var pipeBody = pipeRedirect.redirectTo;
                if (pipeBody == null)
                    break;

                ret.pipe = pipeBody;


                var hitPoint = playerObject.raycastHits[i].point;
                var aPos = world.get(pipeBody.connection.a)->getPosition(world);
                var bPos = world.get(pipeBody.connection.b)->getPosition(world);
                
                var aDst = Vector3.Distance(hitPoint, aPos);
                var bDst = Vector3.Distance(hitPoint, bPos);

                if (aDst > bDst)
                {
                    ret.farthest = pipeBody.connection.a;
                    ret.closest = pipeBody.connection.b;
                }
                else
                {
                    ret.farthest = pipeBody.connection.b;
                    ret.closest = pipeBody.connection.a;
                }

                ret.actual = true;


                break;
            }
        }
        return ret;
    }

    /// <summary>
    /// The start is invalid once it is gone or has been connected since it was picked.
    /// </summary>
    private unsafe bool BuildingFromPointInvalid(ConnectionPoint* buildingFrom)
    {
        if (buildingFrom==null) return true;
        if (buildingFrom->connectedTo != null) return true;
        return false;
    }

    private void UpdatePipeMeshMaterial(bool good)
    {
        temporaryPipeBody.pipeMesh.GetComponent<MeshRenderer>().material = good ? goodPlacement : badPlacement;
    }

    /// <summary>
    /// Uses the nearest hit point when within reach. Otherwise it places the end 3 units along the
    /// camera's forward direction.
    /// </summary>
    private void UpdateCurrentPipeEndpoint()
    {
        var playerObject = PiperMain.p.game.playerObject;
        if(playerObject.raycastHitsCount == 0 || playerObject.raycastHits[0].distance >= interactDistance)
        {
            temporaryPipeBody.toPos = mainCamera.transform.position + mainCamera.transform.forward * 3.0f;
        }
        else
        {
            temporaryPipeBody.toPos = playerObject.raycastHits[0].point;
        }  
    }
}
