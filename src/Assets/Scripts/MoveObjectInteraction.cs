/*
 * A two-stage move tool. In stage one it highlights the IAmMovable on the first raycast hit. A
 * left click then picks up the whole prop, or part of a stack when the hit is a grab zone, and
 * holding the right button for deleteHoldTime queues a refunded removal. In stage two a hologram
 * follows the cursor surface, is checked against distance rules and PlacementCollision, and turns
 * with the scroll wheel. A left click queues a move, a merge or a take-from-stack action, and a
 * right click cancels. selectedSomething selects the stage.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class MoveObjectInteraction : InteractionMode
{
    // ---- State ----

    private PropNetworkIdentifier currentlyMoving;
    /// <summary>
    /// Behaviour of the prop being moved, passed to distanceVisuals.Update. It is null during stack
    /// grabs and after any commit or cancel.
    /// </summary>
    private PropBehaviour _movingPropBehaviour;
    /// <summary>
    /// Switches ModeUpdate between choosing a prop and placing it. While it is true, tooltips are
    /// replaced with an empty list.
    /// </summary>
    private bool selectedSomething = false;

    /// <summary>
    /// reference to object with distance visuals behavior.
    /// </summary>
    public PropPlacementDistanceVisuals distanceVisuals;
    /// <summary>
    /// Placement settings for the carried prototype, loaded when a move or stack grab starts. They
    /// stay at their default when the prototype has no entry.
    /// </summary>
    PropPlacementSettings _settings;

    // ---- Stack-grab state ----
    private bool _isStackGrab;
    /// <summary>
    /// The stack the items are taken from. It is used as the source in the queued actions, and it
    /// is never accepted as a merge target.
    /// </summary>
    private PropNetworkIdentifier _sourceStackIdentifier;
    /// <summary>
    /// Prototype of the grabbed items. Only stacks of this prototype are accepted as merge targets.
    /// </summary>
    private PropPrototypeId _stackGrabPrototype;
    /// <summary>
    /// Number of items taken, clamped when the grab starts to at least 1 and at most the source
    /// stack's size.
    /// </summary>
    private byte _stackGrabAmount;

    // ---- Hold-to-delete state ----
    private const float deleteHoldTime = 1.5f;
    /// <summary>
    /// Seconds the right button has been held on _deleteHoldTarget. Removal is queued once it
    /// reaches deleteHoldTime, which is 1.5 s.
    /// </summary>
    private float _deleteHoldTimer = 0f;
    private IAmMovable _deleteHoldTarget;

    // ---- Interaction ----
    public float interactionRange = 10f;

    // ---- Prefabs ----
    public GameObject movedPropPrefab;
    /// <summary>
    /// Used for stack grabs. It must contain a HologramStack as well as a HologramProp, while
    /// movedPropPrefab needs only a HologramProp.
    /// </summary>
    public GameObject stackingPropPrefab;

    // ---- Active hologram ----
    private GameObject _activeHologram;
    /// <summary>
    /// Components found inside _activeHologram. _activeHologramStack is null unless the hologram
    /// was created for a stack.
    /// </summary>
    private HologramProp _activeHologramProp;
    private HologramStack _activeHologramStack;

    // ---- Rotation ----
    public float rotationAmount = 37f;
    /// <summary>
    /// Added to rotationAmount per unit of vertical scroll: a delta of 1 raises it from 37 to 43.
    /// </summary>
    const float rotateSpeed = 6f;

    // ---- Recursion guard ----
    HashSet<GameObject> _excludedRoots = null;

    public override ResearchId requiredResearch => ResearchId.Base;

    public override string GetUIID() => "move-mode";
    public override string GetEnglishName() => "Move Machine mode";

    static readonly List<VisualElement> noTooltips = new List<VisualElement>();

    /// <summary>
    /// While something is carried, the normal tooltips are replaced by a shared empty list.
    /// Otherwise the default tooltips apply.
    /// </summary>
    public override bool TryOverrideTooltips(out List<VisualElement> tooltips)
    {
        if (selectedSomething)
        {
            tooltips = noTooltips;
            return true;
        }

        tooltips = null;
        return false;
    }

    public override TooltipRequestTags RequestedTooltipTags => TooltipRequestTags.PropRefund;

    // ---- Lifecycle ----

    void Awake()
    {
        // Hands this tool's transform to the distance visuals before any Update or Cleanup call on
        // them.
        distanceVisuals.Initialize(transform);
    }

    /// <summary>
    /// Instantiates hologram gameobject, spawns ghost prop inside it as child
    /// </summary>
    /// <param name="forStack">spawns stacking prop hologram if true</param>
    void CreateHologram(PropPrototypeId prototypeId, bool forStack)
    {
        // The previous hologram is destroyed first, so at most one exists. The new instance is
        // parented to this tool's transform, and the ghost of prototypeId is spawned inside it.
        DestroyActiveHologram();

        GameObject prefab = forStack ? stackingPropPrefab : movedPropPrefab;
        _activeHologram = Instantiate(prefab, transform);
        _activeHologramProp = _activeHologram.GetComponentInChildren<HologramProp>();
        _activeHologramStack = forStack
            ? _activeHologram.GetComponentInChildren<HologramStack>()
            : null;
        _activeHologramProp.SpawnHologram(prototypeId);
    }

    void DestroyActiveHologram()
    {
        if (_activeHologram != null)
        {
            // Unity's Destroy takes effect only after the current update, so the references are
            // nulled here to stop use of the dying object.
            Destroy(_activeHologram);
        }
        _activeHologram = null;
        _activeHologramProp = null;
        _activeHologramStack = null;
    }

    public override void DeactivateMode()
    {
        // Resets the hold, stack-grab, exclusion and hologram fields, clears the distance visuals
        // and drops the highlight.
        base.DeactivateMode();
        DestroyActiveHologram();
        distanceVisuals.Cleanup();
        _deleteHoldTarget = null;
        _deleteHoldTimer = 0f;
        _isStackGrab = false;
        _stackGrabAmount = 0;
        _excludedRoots = null;
        gameHud.ClearCrosshairProgress();
        ChangeHighlight(null);
    }

    /// <summary>
    /// Returns the IAmMovable on the first raycast hit's transform, or null when there is no hit or
    /// the hit is farther than interactionRange.
    /// </summary>
    private IAmMovable CheckMovableEndUnderCursor()
    {
        FirstPersonController c = PiperMain.p.game.playerObject;
        if (c.raycastHitsCount == 0)
        {
            return null;
        }

        RaycastHit hit = c.raycastHits[0];
        if (hit.distance > interactionRange)
        {
            return null;
        }
        return hit.transform.GetComponent<IAmMovable>();
    }

    /// <summary>
    /// Select prop for moving by handle
    /// </summary>
    public unsafe void StartMovingPropByHandle(PropHandle handle)
    {
        // Reads the prop by handle, records it as the moving prop and enters stage two with a
        // plain, non-stack hologram, its placement settings and the set of objects the collision
        // check should ignore. It does not set _movingPropBehaviour; the stage-one click path sets
        // that before calling it.
        World w = PiperMain.p.game.world;
        currentlyMoving = new PropNetworkIdentifier(w.get(handle));
        selectedSomething = true;

        CreateHologram(currentlyMoving.propPrototypeId, false);
        // store placement settings of moving prop for recognising hovered obstacles
        Constants.propPlacementSettings.TryGetValue(currentlyMoving.propPrototypeId, out _settings);
        _excludedRoots = BuildExclusionSet(handle);
    }

    // returns set of moving prop, (if any) the pipes attatched to it
    private static unsafe HashSet<GameObject> BuildExclusionSet(PropHandle handle)
    {
        // Walks every node of the moved prop and every connection point of each node, and adds the
        // synced pipe body for each connected pair. Props or pipes with no synced object add
        // nothing to the set.
        World w = PiperMain.p.game.world;
        Prop* movingProp = w.get(handle);

        var set = new HashSet<GameObject>();

        PropBehaviour movedPropBehaviour = PiperMain.p.game.syncer.propSyncer.tryGet(handle);
        if (movedPropBehaviour != null)
        {
            set.Add(movedPropBehaviour.gameObject);
        }

        for (int ni = 0; ni < movingProp->nodeCount; ni++)
        {
            Node* node = w.get(movingProp->getNode(ni));
            for (int ci = 0; ci < node->connectionPointCount; ci++)
            {
                var cpHandle = node->getConnectionPoint(ci);
                ConnectionPoint* cp = w.get(cpHandle);
                // A connection point with no partner has no pipe to look up.
                if (cp->connectedTo == null) continue;
                // The pipe object is looked up by the pair of connected points.
                var pair = new ConnectionPair(w, cpHandle, cp->connectedTo);
                PipeBody pipeBody = PiperMain.p.game.syncer.pipeSyncer.tryGet(pair);
                if (pipeBody != null)
                {
                    set.Add(pipeBody.gameObject);
                }
            }
        }
        return set;
    }

    /// <summary>
    /// Highlights only in stage one. While something is carried, the highlight is left as
    /// ModeUpdate set it.
    /// </summary>
    public override void UpdateHighlight()
    {
        if (!selectedSomething)
        {
            var movableObject = CheckMovableEndUnderCursor();
            ChangeHighlight(movableObject != null ? movableObject.GetGameObject() : null);
        }
    }

    public override unsafe bool ModeUpdate()
    {
        base.ModeUpdate();

        gameHud.ChangeLeftClickPrompt("", true, "");
        gameHud.ChangeRightClickPrompt("", true, "");

        // When the carried prop no longer exists in the world, the selection is dropped. Stack
        // grabs are exempt because currentlyMoving is not set for them.
        if (selectedSomething && (!_isStackGrab) && currentlyMoving.tryGet(PiperMain.p.game.world) == null)
        {
            selectedSomething = false;
            distanceVisuals.Cleanup();
            return false;
        }

        // === STAGE 1: Select prop to move ===
        if (!selectedSomething)
        {
            // Coming from the supertool, the selector is sent to mode index 0 on any frame where
            // nothing is carried.
            if (cameFromSuperTool)
            {
                Object.FindObjectOfType<InteractionModeSelector>().SkipToMode(0);
            }

            IAmMovable movableObject = CheckMovableEndUnderCursor();
            // Set when a delete hold is cancelled this frame, so a fresh right-click in the same
            // frame cannot restart it.
            bool holdInterruptedThisFrame = false;

            // Release right mouse button cancels hold-delete
            if (_deleteHoldTarget != null)
            {
                // A delete hold continues only while the same movable stays under the cursor and
                // the right button stays down.
                bool stillTargetingSame = movableObject == _deleteHoldTarget;
                if (!stillTargetingSame || !InputFixed.GetMouseButton(1))
                {
                    _deleteHoldTarget = null;
                    _deleteHoldTimer = 0f;
                    gameHud.ClearCrosshairProgress();
                    holdInterruptedThisFrame = true;
                }
            }

            if (movableObject != null)
            {
                World w = PiperMain.p.game.world;
                var handle = movableObject.GetHandle();
                // The prototype id labels the move prompt and, through PropPrototypes, names the
                // prop in the remove prompt.
                PropPrototypeId prototypeId = w.get(handle)->prototypeId;
                bool isGrab = movableObject is IAmStackGrabZone;
                gameHud.ChangeLeftClickPrompt(isGrab ? "Take from stack" : $"Move ({prototypeId})", true, "");

                if (movableObject.CanBeDeletedViaMove())
                {
                    string propName = PropPrototypes.instance[prototypeId].name;
                    gameHud.ChangeRightClickPrompt("Remove " + propName, true, "", true);

                    // Right-click hold-to-delete
                    if (_deleteHoldTarget == null && !holdInterruptedThisFrame && InputFixed.GetMouseButtonDown(1))
                    {
                        _deleteHoldTarget = movableObject;
                        _deleteHoldTimer = 0f;
                    }

                    // Progress is _deleteHoldTimer divided by 1.5: 0.75 s held shows 0.5. At 1.5 s
                    // or more, a removal with craft-cost refund is queued for the prop behaviour
                    // on the movable's GameObject, and the hold resets.
                    if (_deleteHoldTarget == movableObject)
                    {
                        _deleteHoldTimer += Time.deltaTime;
                        gameHud.SetCrosshairProgress(_deleteHoldTimer / deleteHoldTime);

                        if (_deleteHoldTimer >= deleteHoldTime)
                        {
                            PiperMain.p.game.inputActionManager.add(new RemovePropWithCraftCostRefundData
                            {
                                prop = new PropNetworkIdentifier(Utils.getPropBehaviour(movableObject.GetGameObject().transform))
                            });
                            _deleteHoldTarget = null;
                            _deleteHoldTimer = 0f;
                            gameHud.ClearCrosshairProgress();
                        }
                    }
                }

                if (InputFixed.GetMouseButtonDown(0))
                {
                    if (isGrab)
                    {
                        // Stack grab — take items from the stack
                        Prop* p = w.get(handle);
                        _sourceStackIdentifier = new PropNetworkIdentifier(p);
                        _stackGrabPrototype = p->prototypeId;
                        // how many items the player clicked the count would be (grab one item if player grabbed high in stack)
                        int grabIndex = ((IAmStackGrabZone)movableObject).GetGrabIndex();
                        // The amount is stackSize - grabIndex + 1, clamped between 1 and
                        // stackSize. With 5 items, a grabIndex of 1 takes all 5, 4 takes 2, and 7
                        // still takes 1. The result is cast to byte.
                        _stackGrabAmount = (byte)Mathf.Clamp(p->data.stackable.stackSize - grabIndex + 1, 1, p->data.stackable.stackSize);

                        _isStackGrab = true;
                        selectedSomething = true;

                        CreateHologram(_stackGrabPrototype, true);
                        Constants.propPlacementSettings.TryGetValue(_stackGrabPrototype, out _settings);
                        _excludedRoots = null; // stack contents don't travel with the hologram
                    }
                    else
                    {
                        // The behaviour is read from the hovered GameObject here, because
                        // StartMovingPropByHandle works from the handle alone.
                        _movingPropBehaviour = Utils.getPropBehaviour(movableObject.GetGameObject().transform);
                        StartMovingPropByHandle(handle);
                    }
                    ChangeHighlight(null);
                    _deleteHoldTarget = null;
                    _deleteHoldTimer = 0f;
                    gameHud.ClearCrosshairProgress();
                    // Returning true on the selection frame skips stage two until the next frame,
                    // so the same click is not also read as a placement.
                    return true;
                }
            }

            // Runs on every stage-one frame that has no click. Re-highlighting the same object
            // repeats HighlightOff and HighlightOn.
            ChangeHighlight(movableObject != null ? movableObject.GetGameObject() : null);
        }

        // === STAGE 2: Move selected prop ===
        if (selectedSomething)
        {
            gameHud.ChangeRightClickPrompt("Cancel placement", true, "");
            // Cancel placement
            if (InputFixed.GetMouseButtonDown(1))
            {
                // Cancelling drops only local state and the hologram; nothing has been queued for
                // the carried prop or stack.
                selectedSomething = false;
                _movingPropBehaviour = null;
                _isStackGrab = false;
                _stackGrabAmount = 0;
                _excludedRoots = null;
                DestroyActiveHologram();
                distanceVisuals.Cleanup();
                ChangeHighlight(null);
                return true;
            }

            // --- Stack-grab: look for an existing stack to merge into ---
            StackableCrateBehaviour targetStack = null;
            bool targetStackFull = false;
            // Only a stack grab can aim at another stack. The target must be a stackable movable
            // of the same prototype that exists in the world, differs from the source, and has
            // room for the whole grabbed amount.
            if (_isStackGrab)
            {
                FirstPersonController c = PiperMain.p.game.playerObject;

                if (c.raycastHitsCount > 0 && c.raycastHits[0].distance <= interactionRange)
                {
                    RaycastHit hit = c.raycastHits[0];
                    IAmMovable movable = hit.transform.GetComponent<IAmMovable>();
                    StackableCrateBehaviour hoveredStack = movable != null && movable.isStackable
                        ? movable.GetGameObject().GetComponent<StackableCrateBehaviour>()
                        : null;

                    if (hoveredStack != null && !hoveredStack.propHandle.Equals(PropHandle.Null))
                    {
                        World w = PiperMain.p.game.world;
                        Prop* hovered = w.tryGet(hoveredStack.propHandle);
                        Prop* source = _sourceStackIdentifier.tryGet(w);
                        var sourceSelfHandle = source != null ? source->getHandleToSelf() : PropHandle.Null;
                        if (hovered != null && source != null
                            && hovered->prototypeId == _stackGrabPrototype
                            && !hoveredStack.propHandle.Equals(sourceSelfHandle))
                        {
                            // With maxStackSize 10 and 7 items in the target, grabbing 3 fits,
                            // while grabbing 4 marks the target full.
                            if (hovered->data.stackable.stackSize + _stackGrabAmount <= hovered->data.stackable.maxStackSize)
                            {
                                targetStack = hoveredStack;
                            }
                            else
                            {
                                targetStackFull = true;
                            }
                        }
                    }
                }
            }

            // Merge preview: the hologram snaps to the target stack's position and rotation, shows
            // as valid, and receives the target's current size and the grabbed amount.
            if (targetStack != null)
            {
                Prop* targetProp = PiperMain.p.game.world.tryGet(targetStack.propHandle);
                int targetStackSize = targetProp != null ? targetProp->data.stackable.stackSize : 0;
                _activeHologram.SetActive(true);
                _activeHologram.transform.position = targetStack.transform.position;
                _activeHologram.transform.rotation = targetStack.transform.rotation;
                _activeHologramStack.SetVisibleRange(targetStackSize, _stackGrabAmount);
                _activeHologramProp.SetState(true);

                gameHud.ChangeLeftClickPrompt("Stack", true, "");

                // After a merge click, all selection state resets as it does after free placement.
                // If the target vanished since the check above, nothing is queued.
                if (InputFixed.GetMouseButtonDown(0))
                {
                    if (targetProp != null)
                    {
                        PiperMain.p.game.inputActionManager.add(new StackToStackData
                        {
                            sourceStack = _sourceStackIdentifier,
                            targetStack = new PropNetworkIdentifier(targetProp),
                            amount = _stackGrabAmount
                        });
                    }
                    distanceVisuals.Cleanup();
                    ChangeHighlight(null);
                    currentlyMoving = default;
                    _movingPropBehaviour = null;
                    _isStackGrab = false;
                    _stackGrabAmount = 0;
                    _excludedRoots = null;
                    DestroyActiveHologram();
                    selectedSomething = false;
                }
            }
            else if (targetStackFull)
            {
                // A full target hides the hologram and disables the prompt. There is no fallback
                // to free placement on that frame.
                _activeHologram.SetActive(false);
                gameHud.ChangeLeftClickPrompt("Stack", false, "Not enough space in stack");
            }
            else
            {
                // Free placement on a surface
                Utils.PlacementInfo placement = Utils.GetAttachSurfaceAtCursor(interactionRange);

                // With no surface within interactionRange, the visuals are hidden and the prompt
                // is disabled until the cursor finds one.
                if (!placement.valid)
                {
                    distanceVisuals.Cleanup();
                    _activeHologram.SetActive(false);
                    gameHud.ChangeLeftClickPrompt("Place", false, "Can't place here");
                    return false;
                }

                // update distance visuals data each frame
                distanceVisuals.Update(placement.position, placement.normal, _settings, _movingPropBehaviour);

                // Moves pass the moved prop's own handle to the distance rules; stack grabs pass
                // PropHandle.Null.
                PropHandle movedPropHandle = PropHandle.Null;
                // if player moves already placed prop, their bodies do not count as collision
                if (!_isStackGrab)
                {
                    Prop* movingProp = currentlyMoving.tryGet(PiperMain.p.game.world);
                    if (movingProp != null)
                    {
                        movedPropHandle = movingProp->getHandleToSelf();
                    }
                }

                // Check if cursor hovers forbiden place
                bool isPlacementAllowed = distanceVisuals.IsPlacementAllowed(placement.position, _settings, out var reason, movedPropHandle);

                // The collision test uses the carried prototype at the surface point raised 0.01
                // along the normal, turned by the current rotationAmount. It runs only if the
                // distance rules passed, and _excludedRoots lets a moved prop ignore itself and
                // its pipes.
                PropPrototypeId collisionPrototypeId = _isStackGrab ? _stackGrabPrototype : currentlyMoving.propPrototypeId;
                Vector3 collisionPosition = placement.position + placement.normal * 0.01f;
                Quaternion collisionRotation =
                    Utils.ComputeHologramRotation(placement.normal, rotationAmount);

                // check if hologram hits other prop or pipe
                if (isPlacementAllowed)
                {
                    var blocks = PlacementCollision.Check(collisionPrototypeId, collisionPosition, collisionRotation, _excludedRoots);
                    if (blocks.Count > 0)
                    {
                        isPlacementAllowed = false;
                        reason = PlacementCollision.DescribeBlock(blocks);
                    }
                }

                // Scrolling changes rotationAmount after this frame's rotation was computed, so
                // the change shows from the next frame.
                rotationAmount += InputFixed.mouseScrollDelta.y * rotateSpeed;

                _activeHologram.SetActive(true);
                _activeHologram.transform.position = collisionPosition;
                _activeHologram.transform.rotation = collisionRotation;
                if (_isStackGrab)
                {
                    _activeHologramStack.SetVisibleRange(0, _stackGrabAmount);
                }
                _activeHologramProp.SetState(isPlacementAllowed);
                HologramInInteractionRange();
                // A check that fails with an empty reason falls back to a generic message.
                string errorMessage = isPlacementAllowed ? "" : (reason.Length > 0 ? reason : "Can't place here");
                gameHud.ChangeLeftClickPrompt("Place", isPlacementAllowed, errorMessage);

                // A blocked placement returns before the click check, so clicking does nothing.
                if (!isPlacementAllowed)
                {
                    return false;
                }

                if (InputFixed.GetMouseButtonDown(0))
                {
                    if (_isStackGrab)
                    {
                        // The queued position is the raw surface point, while the hologram sits
                        // 0.01 above it. The rotation is taken from the hologram's Euler angles.
                        PiperMain.p.game.inputActionManager.add(new PropFromStackData
                        {
                            sourceStack = _sourceStackIdentifier,
                            position = (Vec3f)placement.position,
                            eulerRotation = (Vec3f)_activeHologram.transform.eulerAngles,
                            amount = _stackGrabAmount
                        });
                    }
                    else
                    {
                        PiperMain.p.game.inputActionManager.add(new MovePropData
                        {
                            prop = currentlyMoving,
                            position = (Vec3f)placement.position,
                            eulerRotation = (Vec3f)_activeHologram.transform.eulerAngles
                        });
                    }

                    // State resets as soon as the action is queued, so the tool is back in stage
                    // one on the next frame.
                    distanceVisuals.Cleanup();
                    ChangeHighlight(null);
                    currentlyMoving = default;
                    _movingPropBehaviour = null;
                    _isStackGrab = false;
                    _stackGrabAmount = 0;
                    _excludedRoots = null;
                    DestroyActiveHologram();
                    selectedSomething = false;
                }
            }
        }

        // Stage two never returns true; only picking something up and cancelling do.
        return false;
    }

    // Check if hologram within interaction range
    private bool HologramInInteractionRange() {
        // Measures from this tool's own transform to the hologram against interactionRange. It
        // returns false when there is no hologram.
        if (_activeHologram == null)
        {
            return false;
        }

        return Vector3.Distance(transform.position, _activeHologram.transform.position) < interactionRange;
    }

    /// <summary>
    /// Unlike CheckMovableEndUnderCursor, this uses interactDistance and also requires
    /// isSuperAccessable, which is false unless an implementer overrides it.
    /// </summary>
    public override bool ObjectOfInterestUnderCursor()
    {
        FirstPersonController c = PiperMain.p.game.playerObject;
        return c.raycastHitsCount > 0 && c.raycastHits[0].distance <= interactDistance && 
            c.raycastHits[0].collider.GetComponent<IAmMovable>() != null &&
            c.raycastHits[0].collider.GetComponent<IAmMovable>().isSuperAccessable();
    }
}
