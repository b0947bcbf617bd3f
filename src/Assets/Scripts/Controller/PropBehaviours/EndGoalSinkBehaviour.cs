/*
 * Runs the goal sink's visuals and tooltips from node 0 of its prop. The particle arcs show only
 * when that node is satisfied, substrate is not halted and no substrates remain available. Their
 * number scales with the effort of the fluid type on connection point 0, and each installed
 * upgrade doubles it. createTooltips builds the tooltip elements and updateTooltips then finds
 * them by name or class, so create must run first with the Normal tag.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class EndGoalSinkBehaviour : AnimatedMachineBehaviour, IAmMovable
{
    /// <summary>
    /// Arcs indicator: switched off whenever the sink is inactive or substrates are still
    /// available, otherwise sized by updateVisualisation from the effort value.
    /// </summary>
    public ParticleSystemIndicator satisfiedSystem;

    protected override bool showVerbose => true;
    public override bool IsRefundable => true;

    /// <summary>
    /// Set in the editor; nothing in this class reads it at runtime.
    /// </summary>
    [FormerlySerializedAs("startingInput")] public FluidPrototypeId editorOnly_startingInput = FluidPrototypeId.Matter;
    
    /// <summary>
    /// One element per upgrade slot whose item type isn't None, in slot order; updateTooltips walks
    /// the slots with the same filter, so the indexes line up.
    /// </summary>
    private List<UpgradeStatusElement> _upgradeElements = new();
    private TooltipElement _fluidListTooltip;

    public EndGoalSinkBehaviour() : base(PropPrototypeId.EndGoalSink)
    {
    }

    #region movable interface

    public PropHandle GetHandle()
    {
        return propHandle;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
    #endregion
    
    /// <summary>
    /// IsConnected and IsSatisfied both read node 0's satisfied flag, so the sink counts as
    /// connected exactly when it is satisfied.
    /// </summary>
    protected override unsafe bool IsConnected()
    {
        return propHandle.p->getNode(0).p->satisfied;
    }

    protected override unsafe bool IsSatisfied()
    {
        return propHandle.p->getNode(0).p->satisfied;
    }

    /// <summary>
    /// Applies the same rule as updateVisualisation (satisfied, not halted, no substrates
    /// available), but passes true as SetState's second argument where the update path passes none.
    /// </summary>
    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        var world = PiperMain.p.game.world;
        
        var active = IsSatisfied() && !PropLogic.IsSubstrateHalted(world);
        satisfiedSystem.SetState(active && PropLogic.getAvailableSubstrates(world) == 0, true);
    }

    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();

        World world = PiperMain.p.game.world;
        var active = IsSatisfied() && !PropLogic.IsSubstrateHalted(world);
        
        // The Animator is optional here; without one the animation step is skipped and the
        // particles still update.
        var animator = GetComponent<Animator>();
        if (animator != null)
            animator.SetBool("satisfied", active);
        
        //old particle system
        satisfiedSystem.SetState(active);
        if (!active)
            return;
        
        // While any substrates are still available the arcs stay off and no sizing is done; they
        // appear only once none remain.
        var inputArcsLow = PropLogic.getAvailableSubstrates(world) > 0;
        satisfiedSystem.SetState(!inputArcsLow);
        if (inputArcsLow)
            return;
        
        
        //get the actual node effort value, to determine how many arcs to show
        Prop* prop = propHandle.p;
        ConnectionPoint* connectionPoint = prop->getNode(0).p->getConnectionPoint(0).p;
        // Effort comes from the fluid type fixed on connection point 0 (staticItemType), not the
        // fluid now in the pipe; upgrade groups 0 and 1 each double it, so both together give four
        // times the base.
        float nodeEffort = Constants.goalSinkNodeValues[connectionPoint->staticItemType].value;
        if (prop->getUpgraded(0))
            nodeEffort *= 2f;
        if (prop->getUpgraded(1))
            nodeEffort *= 2f;
        
        // Arcs scale linearly, with effort 100 giving 50: a base of 10 with one upgrade gives
        // effort 20, effectiveness 0.2, a burst of 10 arcs and an emission rate of 2.
        float maxPossibleEffort = 50f;
        float effectiveness = nodeEffort / 100;
        float burstArcs = effectiveness * maxPossibleEffort;
        satisfiedSystem.SetBurstAmount(Mathf.CeilToInt(burstArcs));
        satisfiedSystem.SetEmissionRate(burstArcs/5f);
    }
    
    /// <summary>
    /// Builds the fixed tooltip structure; the input starts as Not Connected and the outputcount
    /// label starts empty until updateTooltips fills them in.
    /// </summary>
    public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        var tooltips = base.createTooltips(requestedTags);
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
            return tooltips;

        PropBehaviour.addActiveStatusTooltip(_propTooltip);

        var inputHeader = new Label { text = "Inputs:" };
        inputHeader.AddToClassList("hudtext");
        inputHeader.AddToClassList("tooltip-section-header");
        _propTooltip.Add(inputHeader);

        var inputItem = new ConnectionPointStatusElement();
        inputItem.AddToClassList("tooltip-input-item");
        inputItem.AddToClassList("tooltip-omni-input-item");
        inputItem.direction = "Input";
        inputItem.fluid = "Omni Input";
        inputItem.msg = "Not Connected";
        inputItem.SetCorrectness(false);
        _propTooltip.Add(inputItem);

        var omniNote = new Label { text = "Accepts all listed fluid types" };
        omniNote.AddToClassList("hudtext");
        omniNote.AddToClassList("tooltip-omni-note");
        _propTooltip.Add(omniNote);

        var produceHeader = new Label { text = "Produces:" };
        produceHeader.AddToClassList("hudtext");
        produceHeader.AddToClassList("tooltipsection");
        _propTooltip.extraContent.Add(produceHeader);

        var outputCount = new Label { name = "outputcount" };
        outputCount.AddToClassList("hudtext");
        outputCount.style.marginLeft = 5;
        _propTooltip.extraContent.Add(outputCount);

        // The accepted-fluid list is a second tooltip returned with the main one; it is kept so
        // updateTooltips can highlight its rows.
        _fluidListTooltip = BuildFluidListTooltip();
        tooltips.Add(_fluidListTooltip);

        var emptyRule = new VisualElement();
        emptyRule.AddToClassList("tooltip-rule");
        _propTooltip.extraContent.Add(emptyRule);

        var upgradesHeader = new Label { text = "Upgrades:" };
        upgradesHeader.AddToClassList("hudtext");
        upgradesHeader.AddToClassList("tooltip-section-header");
        _propTooltip.extraContent.Add(upgradesHeader);

        // Cleared so a repeated createTooltips call rebuilds the list from the start rather than
        // appending behind old entries, which would shift the indexes updateTooltips uses.
        _upgradeElements.Clear();

        foreach (var slot in PropPrototypes.instance[PropPrototypeId.EndGoalSink].upgradeSlots)
        {
            if (slot.itemType == InventoryItemPrototypeId.None)
                continue;

            var upgrade = new UpgradeStatusElement();
            upgrade.upgradeName = slot.upgradeName;
            upgrade.upgradeDesc = slot.desc;
            upgrade.SetItem(slot.itemType);
            upgrade.SetActive(false);
            _upgradeElements.Add(upgrade);
            _propTooltip.extraContent.Add(upgrade);
        }
        
        return tooltips;
    }

    /// <summary>
    /// The input message is chosen in order: no linked pipe, then a pipe holding no fluid, then a
    /// fluid missing from goalSinkNodeValues, else Connected.
    /// </summary>
    public override unsafe void updateTooltips(TooltipRequestTags requestedTags)
    {
        base.updateTooltips(requestedTags);
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
            return;

        var prop = propHandle.p;
        var node = prop->getNode(0).p;
        var connectionPoint = node->getConnectionPoint(0).p;
        bool connected = connectionPoint->connectedTo != null;

        var inputElement = _propTooltip.Q<ConnectionPointStatusElement>(classes: "tooltip-omni-input-item");
        if (!connected)
        {
            inputElement.msg = "Not Connected";
            inputElement.SetCorrectness(false);
        }
        else
        {
            var pipe = PiperMain.p.game.world.get(connectionPoint->connectedTo);
            FluidPrototypeId pipeFluid = pipe->currentItemType;
            if (pipeFluid == FluidPrototypeId.None)
            {
                inputElement.msg = "Empty Pipe";
                inputElement.SetCorrectness(false);
            }
            else if (!Constants.goalSinkNodeValues.ContainsKey(pipeFluid))
            {
                inputElement.msg = "Wrong Fluid";
                inputElement.SetCorrectness(false);
            }
            else
            {
                inputElement.msg = "Connected";
                inputElement.SetCorrectness(true);
            }
        }

        _propTooltip.Q<StatusElement>("satisfied").status = node->satisfied ? "Active" : "Inactive";
        _propTooltip.Q<StatusElement>("satisfied").SetCorrectness(node->satisfied);

        // Same doubling as updateVisualisation, so the figure shown matches what sizes the arcs;
        // it appears whether or not the node is satisfied, with only the wording changing.
        float nodeEffort = Constants.goalSinkNodeValues[connectionPoint->staticItemType].value;
        if (prop->getUpgraded(0))
            nodeEffort *= 2f;
        if (prop->getUpgraded(1))
            nodeEffort *= 2f;

        _propTooltip.Q<Label>("outputcount").text = node->satisfied
            ? $"Contributing {nodeEffort} effort"
            : $"Would contribute {nodeEffort} effort";
        
        UpdateFluidListTooltip(_fluidListTooltip, connectionPoint);

        //upgrades
        var upgradeSlots = PropPrototypes.instance[PropPrototypeId.EndGoalSink].upgradeSlots;
        // i advances only for slots that got an element in createTooltips, keeping it aligned with
        // _upgradeElements; each element's state comes from its slot's group.
        int i = 0;
        foreach (var slot in upgradeSlots)
        {
            if (slot.itemType == InventoryItemPrototypeId.None)
                continue;
            
            _upgradeElements[i].SetActive(prop->getUpgraded(slot.group));
            i++;
        }
    }

    /// <summary>
    /// Static and independent of any instance; it adds one row per entry of goalSinkNodeFluidTypes,
    /// in that order, each showing that fluid's effort value.
    /// </summary>
    public static TooltipElement BuildFluidListTooltip()
    {
        var tooltip = new TooltipElement();

        var acceptHeader = new Label { text = "Accepted Fluids:" };
        acceptHeader.AddToClassList("hudtext");
        acceptHeader.AddToClassList("tooltip-section-header");
        tooltip.Add(acceptHeader);


        var header = new VisualElement();
        header.AddToClassList("fluid-list-header");

        var fluidLabel = new Label { text = "Fluid" };
        fluidLabel.AddToClassList("header-fluid");

        var effortLabel = new Label { text = "Effort" };
        effortLabel.AddToClassList("header-effort");


        header.Add(fluidLabel);
        header.Add(effortLabel);
        tooltip.Add(header);

        foreach (var fluid in Constants.goalSinkNodeFluidTypes)
        {
            int effortValue = Constants.goalSinkNodeValues[fluid].value;

            var element = new ConnectionPointStatusElement();
            element.AddToClassList("tooltip-fluid-item");
            element.direction = "";
            element.SetFluid(fluid);
            element.msg = $"{effortValue}";
            element.SetNeutral();

            tooltip.Add(element);
        }

        return tooltip;
    }

    /// <summary>
    /// Highlights the row for the fluid the linked pipe currently holds, and with no link
    /// connectedFluid stays None. Rows are paired with goalSinkNodeFluidTypes by index, relying on
    /// the query returning them in the order BuildFluidListTooltip added them.
    /// </summary>
    public static unsafe void UpdateFluidListTooltip(TooltipElement tooltip, ConnectionPoint* connectionPoint)
    {
        bool connected = connectionPoint->connectedTo != null;
        FluidPrototypeId connectedFluid = FluidPrototypeId.None;

        if (connected)
            connectedFluid = PiperMain.p.game.world.get(connectionPoint->connectedTo)->currentItemType;

        var fluidElements = tooltip.Query<ConnectionPointStatusElement>(classes: "tooltip-fluid-item").ToList();

        for (int i = 0; i < Constants.goalSinkNodeFluidTypes.Length; i++)
        {
            bool isConnected = Constants.goalSinkNodeFluidTypes[i] == connectedFluid;
            // Every row gets both calls on each update, so a row stops being highlighted once the
            // pipe's fluid changes.
            fluidElements[i].SetNeutral();
            fluidElements[i].SetHighlighted(isConnected);
        }
    }
}
