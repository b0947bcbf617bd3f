/*
 * Connects a simulated prop, reached through propHandle and its raw pointers into the world, to
 * its Unity GameObject and its tooltip UI. Child NodeBody, MachinePart and ScreenController
 * components are gathered lazily, once, and then driven together. resetVisualisation sets them up,
 * FixedUpdate forwards to updateVisualisation on each physics step, and PrepareForPool passes pool
 * preparation on to parts and screens. createTooltips builds a PropTooltip and keeps it in
 * _propTooltip, so updateTooltips and subclass overrides can later find named rows in it. Static
 * helpers build and refresh per-connection-point fluid rows that subclasses attach to that
 * tooltip, and build and refresh must walk nodes and points in the same order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Handles visualizing logic for the state in <see cref="Prop"/>.
/// Derive from this class to add more advanced game-code handling of logic in props.
/// </summary>
[SelectionBase]
public abstract class PropBehaviour : MonoBehaviour, TooltipProvider
{
    /// <summary>
    /// Handle to the managed/simulated data of this prop.
    ///
    /// Set when the data has been created by the activation process, OR when saved data was
    /// loaded into this prefab. 
    /// </summary>
    [NonSerialized] public PropHandle propHandle;
    
    /// <summary>
    /// PropPrototypeId of this Prop. Must be assigned for new props in the constructor!
    /// </summary>
    [NonSerialized] public readonly PropPrototypeId PropPrototypeId;
    
    /// <summary>
    /// Internal backing field for <see cref="myNodeBodies"/>.
    /// </summary>
    private bool _myNodeBodiesInitialized;
    private List<NodeBody> _myNodeBodies;
    
    /// <summary>
    /// Collected on first read and cached from then on, so NodeBody children added or removed later
    /// are not picked up. Disabled children are included and the order is fixed, which matters
    /// because resetVisualisation gives each body its index in this list.
    /// </summary>
    public List<NodeBody> myNodeBodies
    {
        get
        {
            if (!_myNodeBodiesInitialized)
            {
                // The flag is set before the lookup, so the lookup runs at most once, even when it
                // returns an empty list.
                _myNodeBodiesInitialized = true;
                _myNodeBodies = Utils.getComponentsInChildrenFixedOrderIncludingDisabled<NodeBody>(gameObject);
            }

            return _myNodeBodies;
        }
    }
    
    
    /// <summary>
    /// Internal backing field for <see cref="parts"/>.
    /// </summary>
    private bool _myMachinePartsInitialized;
    private List<MachinePart> _myMachineParts;
    
    /// <summary>
    /// The machine's <see cref="MachinePart">MachineParts</see>.
    /// </summary>
    public List<MachinePart> parts
    {
        get
        {
            if (!_myMachinePartsInitialized)
            {
                _myMachinePartsInitialized = true;
                _myMachineParts = Utils.getComponentsInChildrenFixedOrderIncludingDisabled<MachinePart>(gameObject);
            
                // Each part is given its owning GameObject only once, when the list is first
                // built.
                foreach (var machinePart in _myMachineParts) {
                    machinePart.owner = gameObject;
                }
            }

            return _myMachineParts;
        }
    }
    
    private bool _myScreenControllersInitialized;
    private List<ScreenController> _myScreenControllers;
    
    public List<ScreenController> screens
    {
        get
        {
            if (!_myScreenControllersInitialized)
            {
                _myScreenControllersInitialized = true;
                _myScreenControllers = Utils.getComponentsInChildrenFixedOrderIncludingDisabled<ScreenController>(gameObject);
            
                foreach (var machinePart in _myScreenControllers) {
                    // Screens receive this behaviour itself as owner, while machine parts receive
                    // the GameObject.
                    machinePart.owner = this;
                }
            }

            return _myScreenControllers;
        }
    }

    /// <summary>
    /// The derived parameterless constructors pass their fixed prototype id here, and the readonly
    /// field cannot change afterwards.
    /// </summary>
    protected PropBehaviour(PropPrototypeId propPrototypeId)
    {
        PropPrototypeId = propPrototypeId;
    }

    /// <summary>
    /// Resets the cosmetic part of the object, enabling/disabling the right visual objects in
    /// response to properties of the Prop.
    /// </summary>
    public virtual void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        // Reads propHandle.real, so the handle must already be assigned before this runs.
        debugText = $"PropHandle\n" +
            $"  index={propHandle.real.v}\n" +
            $"  playerIndex={propHandle.real.playerIndex}\n" +
            $"  uid={propHandle.real.perPlayerGeneration}";
        
        // Each body gets this behaviour and its position in myNodeBodies, so the list order
        // decides each body's index.
        for (var i = 0; i < myNodeBodies.Count; i++)
        {
            var node = myNodeBodies[i];
            node.setup(this, i);
        }

        foreach (var part in parts)
        {
            part.resetVisualization();
        }

        foreach (var screen in screens)
        {
            screen.resetVisualisation(isNewlyPlacedByPlayer);
        }
    }

    /// <summary>
    /// Runs on every physics step rather than every rendered frame, so part visuals follow the
    /// fixed timestep.
    /// </summary>
    public void FixedUpdate()
    {
        updateVisualisation();
    }

    /// <summary>
    /// Called after the PropBehaviour is done updating.
    /// Subclasses may override this to call their own update logic after.
    /// </summary>
    public virtual void updateVisualisation()
    {
        foreach (var machinePart in parts)
        {
            machinePart.updateVisualization();
        }
    }

    /// <summary>
    /// Passes pool preparation on to every machine part and screen. Node bodies are not included,
    /// and the cached lists are left as they are.
    /// </summary>
    public virtual void PrepareForPool()
    {
        foreach (var machinePart in parts)
        {
            machinePart.PrepareForPool();
        }

        foreach (var screen in screens)
        {
            screen.PrepareForPool();
        }
    }

    /// <summary>
    /// Rebuilt by resetVisualisation from the handle's index, player index and per-player
    /// generation.
    /// </summary>
    public string debugText = default;
    

    /// <summary>
    /// Empty per-frame hook for subclasses; ReplicatorBehavior calls it through base.Update.
    /// </summary>
    public virtual void Update()
    {
    }

    /// <summary>
    /// Passed to PropTooltip.Create as its third argument; RefreshableLootBehavior returns true
    /// here.
    /// </summary>
    protected virtual bool showVerbose => false;
    /// <summary>
    /// While this is false, a PropRefund request gets an empty tooltip list.
    /// </summary>
    public virtual bool IsRefundable => false;
    /// <summary>
    /// Set by each non-refund createTooltips call and read by updateTooltips and subclass
    /// overrides; it stays null until the first such call.
    /// </summary>
    protected PropTooltip _propTooltip;

    public virtual unsafe List<VisualElement> createTooltips(TooltipRequestTags requestedTags) {
        // A refund request is answered before anything else and never touches _propTooltip.
        if (requestedTags.HasFlag(TooltipRequestTags.PropRefund)) {
            if (!IsRefundable) {
                return new List<VisualElement>();
            } else {
                return new List<VisualElement>() { PropRefundInfoTooltip.Create(propHandle) };
            }
        }
        
        _propTooltip = PropTooltip.Create(propHandle, false, showVerbose);

        // Here the status row is added only for requests without the Normal flag, and only when
        // the prop has nodes. Subclasses such as ReducerBehaviour add it themselves for Normal
        // requests.
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal) && propHandle.p->nodeCount > 0) {
            addActiveStatusTooltip(_propTooltip);  
        }
        
        return new List<VisualElement> { _propTooltip };
    }

    public virtual unsafe void updateTooltips(TooltipRequestTags requestedTags) {
        // Mirrors createTooltips: it returns for refund requests, for Normal requests and for
        // props without nodes, the cases where this class added no status row.
        if (requestedTags.HasFlag(TooltipRequestTags.PropRefund)) {
            return;
        }
        
        if (requestedTags.HasFlag(TooltipRequestTags.Normal)) {
            return;
        }
        
        if (propHandle.p->nodeCount == 0) {
            return;
        }
        
        // The null-conditional lookup makes this return when no tooltip has been built yet or when
        // the row named satisfied is missing.
        var statusElement = _propTooltip?.Q<StatusElement>("satisfied");
        if (statusElement == null) {
            return;
        }
        
        // Only node 0's satisfied flag decides the status, even for props with several nodes.
        var isConnected = propHandle.p->getNode(0).p->satisfied;
        statusElement.status = isConnected ? "Active" : "Inactive";
        statusElement.SetCorrectness(isConnected);
    }

    public static void addActiveStatusTooltip(TooltipElement tooltip)
    {
        // The row is named satisfied so that updateTooltips and subclass overrides can find it by
        // name; it shows Inactive until the first update.
        var row = new StatusElement { name = "satisfied", status = "Inactive" };
        row.SetCorrectness(false);
        tooltip.Q(null, "tooltip-heading-row").Add(row);
    }

    
    /// <summary>
    /// A node with no body counts as visible; a node with a body is visible only while its
    /// GameObject is active in the hierarchy.
    /// </summary>
    private static unsafe bool nodeIsVisible(Node* node)
    {
        var body = node->body();
        return (body == null) || body.gameObject.activeInHierarchy;
    }
    
    /// <summary>
    /// Appends an optional Inputs header and one row per visible input point that has a static
    /// fluid type, then an Outputs section only if some visible output qualifies. Rows carry the
    /// tooltip-input-item and tooltip-output-item classes that updateFluidOnlyNeedTooltip queries
    /// and matches by position.
    /// </summary>
    public static unsafe void addFluidOnlyNeedTooltip(PropHandle propHandle, TooltipElement tooltip, bool includeHeader = true) {
        var world = PiperMain.p.game.world;
        var p = propHandle.p;
        
        if (includeHeader)
        {
            var header = new Label
            {
                text= "Inputs:"
            };
            header.AddToClassList("hudtext");
            header.AddToClassList("tooltip-section-header");
            tooltip.Add(header);
        }

        // Input rows come out in node order, then in connection point order;
        // updateFluidOnlyNeedTooltip relies on that same order.
        for (var i = 0; i < p->nodeCount; i++)
        {
            var node = world.get(p->getNode(i));
                
            // Ignore nodes that are hidden (e.g is behind an animation)
            if (!nodeIsVisible(node))
            {
                continue;
            }
                            
            for (var pointIdx = 0; pointIdx < node->connectionPointCount; pointIdx++)
            {
                var point = world.get(node->getConnectionPoint(pointIdx));
                var conType = point->connectionType;
                                
                // We include input points always. We assume that an input is satisfied when it has a connection to a pipe with a fluid of the necessary fluid type.
                if (conType == ConnectionPointType.Input)
                {
                    var type = point->staticItemType;
                                    
                    if (type != FluidPrototypeId.None) {
                        // When the node pairs this fluid as a passthrough, the row's direction
                        // shows Passthrough instead of Input.
                        var hasPassthrough = PropLogic.nodeHasPassthroughPair(world, node, type);
                        var inputConnected = point->connectedTo != null;
                        bool correctType = false;
                        var msgText = "Not Connected";
                        // A connected pipe counts as correct only when its current fluid equals
                        // the point's static type. A pipe holding no fluid therefore shows Wrong
                        // Fluid here, while the update pass shows Pipe Empty for it.
                        if (inputConnected) {
                            correctType = world.get(point->connectedTo)->currentItemType == type;
                            msgText = correctType ? "Connected" : "Wrong Fluid";
                        }

                        var status = new ConnectionPointStatusElement();
                        status.AddToClassList("tooltip-input-item");

                        status.direction = hasPassthrough ? "Passthrough" : conType.ToString();
                        status.SetFluid(type);
                        status.msg = msgText;
                        // Marked correct only when the point is connected to a pipe carrying the
                        // required fluid.
                        status.SetCorrectness(inputConnected && correctType);
                                        
                        tooltip.Add(status);
                    }
                }
            }
        }

        // This first pass only decides whether any visible output has a fluid type and no
        // passthrough pair; the inner break and the outer loop condition stop at the first one
        // found.
        var showOutputs = false;
        for (var i = 0; i < p->nodeCount && !showOutputs; i++)
        {
            var node = world.get(p->getNode(i));
                
            // Ignore nodes that are hidden (e.g is behind an animation)
            if (!nodeIsVisible(node)) {
                continue;
            }
                            
            for (var pointIdx = 0; pointIdx < node->connectionPointCount; pointIdx++)
            {
                var point = world.get(node->getConnectionPoint(pointIdx));
                var conType = point->connectionType;
                                
                if ((conType == ConnectionPointType.Output) && (point->staticItemType != FluidPrototypeId.None)
                    && !PropLogic.nodeHasPassthroughPair(world, node, point->staticItemType))
                {
                    showOutputs = true;
                    break;
                }
            }
        }
        
        // When no output qualifies, no rule, header or output rows are added, and
        // updateFluidOnlyNeedTooltip then skips its output pass.
        if (showOutputs)
        {
            var rule = new VisualElement();
            rule.AddToClassList("tooltip-rule");
            tooltip.Add(rule);

            var header = new Label
            {
                text = "Outputs:"
            };
            header.AddToClassList("hudtext");
            header.AddToClassList("tooltip-section-header");
            tooltip.Add(header);


            for (var i = 0; i < p->nodeCount; i++)
            {                
                var node = world.get(p->getNode(i));

                // Ignore nodes that are hidden (e.g is behind an animation)
                if (!nodeIsVisible(node))
                {
                    continue;
                }

                for (var pointIdx = 0; pointIdx < node->connectionPointCount; pointIdx++)
                {
                    var point = world.get(node->getConnectionPoint(pointIdx));
                    var conType = point->connectionType;

                    if (conType == ConnectionPointType.Output)
                    {
                        var type = point->staticItemType;

                        // Uses the same filter as the detection pass, so whenever this section is
                        // shown it gets at least one row.
                        if (type != FluidPrototypeId.None && !PropLogic.nodeHasPassthroughPair(world, node, type))
                        {
                            // PropLogic.outputPointSatisfied decides whether the row reads Active
                            // or Inactive.
                            var satisfied = PropLogic.outputPointSatisfied(world, point);
                            var status = new ConnectionPointStatusElement();
                            status.AddToClassList("tooltip-output-item");
                            
                            status.direction = conType.ToString();
                            status.SetFluid(type);
                            status.msg = satisfied ? "Active" : "Inactive";
                            status.SetCorrectness(satisfied);
                            
                            tooltip.Add(status);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns false at the first input point with a static fluid type that is either unconnected
    /// or connected to a pipe carrying another fluid. All other points are ignored, so a node
    /// without such inputs counts as satisfied.
    /// </summary>
    static unsafe bool isNodeSatisfied(Node* node) {
        var world = PiperMain.p.game.world;
        for (var pointIdx = 0; pointIdx < node->connectionPointCount; pointIdx++) {
            var point = world.get(node->getConnectionPoint(pointIdx));
            
            if (point->connectionType == ConnectionPointType.Input && point->staticItemType != FluidPrototypeId.None) {
                if (point->connectedTo == null) {
                    return false;
                }

                if (world.get(point->connectedTo)->currentItemType != point->staticItemType) {
                    return false;
                }
            }
        }

        return true;
    }


    /// <summary>
    /// Updates the rows made by addFluidOnlyNeedTooltip in place. It walks nodes and points in the
    /// same order and with the same filters, pairing each qualifying point with the row at the same
    /// position.
    /// </summary>
    public static unsafe void updateFluidOnlyNeedTooltip(PropHandle propHandle, TooltipElement tooltip) {
        var world = PiperMain.p.game.world;
        var p = propHandle.p;
        
        // ---------- INPUTS ----------

        var inputs = tooltip.Query<ConnectionPointStatusElement>(null, "tooltip-input-item").ToList();
        // idx advances for every qualifying point, even where no row exists at that position, so
        // each later point keeps its own position.
        var idx = 0;

        for (var i = 0; i < p->nodeCount; i++)
        {
            var node = world.get(p->getNode(i));
            if (!nodeIsVisible(node))
            {
                continue;
            }
            
            for (var pointIdx = 0; pointIdx < node->connectionPointCount; pointIdx++)
            {
                var point = world.get(node->getConnectionPoint(pointIdx));
                var conType = point->connectionType;
                                
                if (conType == ConnectionPointType.Input)
                {
                    var type = point->staticItemType;
                    
                    if (type != FluidPrototypeId.None) {
                        var hasPassthrough = PropLogic.nodeHasPassthroughPair(world, node, type);
                        
                        bool correctType = false;
                        var msgText = "Not Connected";
                        var inputConnected = point->connectedTo != null;
                        if (inputConnected) {
                            var currentType = world.get(point->connectedTo)->currentItemType;
                            // Unlike the build pass, a connected pipe holding no fluid is reported
                            // as Pipe Empty and marked incorrect.
                            if (currentType == FluidPrototypeId.None) {
                                msgText = "Pipe Empty";
                            } else {
                                correctType = currentType == type;
                                msgText = correctType ? "Connected" : "Wrong Fluid";
                            }
                        }
                        
                        if (idx < inputs.Count) {
                            inputs[idx].direction =  hasPassthrough ? "Passthrough" : conType.ToString();
                            inputs[idx].SetFluid(type);
                            inputs[idx].SetCorrectness(inputConnected && correctType);
                            inputs[idx].msg = msgText;
                        }
                        idx += 1;
                    }
                }
            }
        }
        
        var outputs = tooltip.Query<ConnectionPointStatusElement>(null, "tooltip-output-item").ToList();
        // The output pass runs only when the build pass created output rows. Only the message and
        // correctness change here, because direction and fluid were set when the rows were built.
        if (outputs.Count > 0) {
            idx = 0;
            
            for (var i = 0; i < p->nodeCount; i++) {
                var node = world.get(p->getNode(i));

                if (!nodeIsVisible(node))
                    continue;
                
                for (var pointIdx = 0; pointIdx < node->connectionPointCount; pointIdx++) {
                    var point = world.get(node->getConnectionPoint(pointIdx));
                    var conType = point->connectionType;
                                    
                    if (conType == ConnectionPointType.Output && point->staticItemType != FluidPrototypeId.None && !PropLogic.nodeHasPassthroughPair(world, node, point->staticItemType))
                    {
                        var satisfied = PropLogic.outputPointSatisfied(world, point);
                        if (idx < outputs.Count) {
                            outputs[idx].msg = satisfied ? "Active" : "Inactive";
                            outputs[idx].SetCorrectness(satisfied);
                        }
                        idx += 1;
                    }
                }
            }
        }
    }
}
