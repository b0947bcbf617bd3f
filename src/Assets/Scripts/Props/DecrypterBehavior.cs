/*
 * Builds and refreshes the hover tooltip of a decrypter prop. createTooltips adds fixed parts to
 * the shared _propTooltip: a decrypt-fluid input row, an effort label, and one element per
 * prototype upgrade slot. It also appends a separate fluid-value table. updateTooltips fills these
 * parts on each refresh from the prop's first node and that node's first input point, so it must
 * run after createTooltips, because it finds elements by name or class and indexes the lists built
 * there.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class DecrypterBehavior : PropBehaviour, IAmMovable
{
    TooltipElement _fluidListTooltip;
    /// <summary>
    /// Holds one entry per Decrypter upgrade slot in prototype order; updateTooltips indexes it in
    /// that same order.
    /// </summary>
    List<UpgradeStatusElement> _upgradeElements = new List<UpgradeStatusElement>();

    public DecrypterBehavior() : base(PropPrototypeId.Decrypter)
    {
    }

    public override bool IsRefundable => true;

    protected override bool showVerbose => true;

    PropHandle IAmMovable.GetHandle() => propHandle;
    GameObject IAmMovable.GetGameObject() => gameObject;

    public override void updateVisualisation()
    {
        base.updateVisualisation();
    }

    public override List<VisualElement> createTooltips(TooltipRequestTags requestedTags)
    {
        List<VisualElement> elements = base.createTooltips(requestedTags);  // Keep active status
        // Refund and other non-normal requests get only the base elements.
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
            return elements;

        PropBehaviour.addActiveStatusTooltip(_propTooltip);

        Label fluidHeaderLabel = new Label {
            text = "Input:"
        };
        fluidHeaderLabel.AddToClassList("hudtext");
        fluidHeaderLabel.AddToClassList("tooltip-section-header");
        _propTooltip.Add(fluidHeaderLabel);

        // Placeholder row that reads as not connected until updateTooltips finds an input point.
        // The omni class is the key that updateTooltips uses to query it.
        var decryptFluid = new ConnectionPointStatusElement();
        decryptFluid.AddToClassList("tooltip-input-item");
        decryptFluid.AddToClassList("tooltip-omni-input-item");
        decryptFluid.direction = "Input";
        decryptFluid.fluid = "Decrypt Fluid";
        decryptFluid.msg = "Not Connected";
        decryptFluid.SetCorrectness(false);
        _propTooltip.Add(decryptFluid);


        // Elements to be updated
        Label effortLabel = new Label { name = "effort" };
        effortLabel.AddToClassList("hudtext");
        _propTooltip.extraContent.Add(effortLabel);


        // Fluid List

        var fluidListRule = new VisualElement();
        fluidListRule.AddToClassList("tooltip-rule");
        _propTooltip.extraContent.Add(fluidListRule);


        // Upgrade Heading
        Label upgradeHeadingLabel = new Label {
            text = "Upgrades:"
        };
        upgradeHeadingLabel.AddToClassList("hudtext");
        upgradeHeadingLabel.AddToClassList("tooltip-section-header");
        _propTooltip.extraContent.Add(upgradeHeadingLabel);


        // Upgrades
        _upgradeElements.Clear();
        foreach (var upgradeSlot in PropPrototypes.instance[PropPrototypeId.Decrypter].upgradeSlots)
        {
            var upgradeElem = new UpgradeStatusElement();
            upgradeElem.upgradeName = upgradeSlot.upgradeName;
            upgradeElem.upgradeDesc = upgradeSlot.desc;
            upgradeElem.SetItem(upgradeSlot.itemType);
            upgradeElem.SetActive(false);
            _upgradeElements.Add(upgradeElem);
            _propTooltip.extraContent.Add(upgradeElem);
        }


        _fluidListTooltip = BuildFluidListTooltip();
        elements.Add(_fluidListTooltip);


        return elements;
    }

    public override unsafe void updateTooltips(TooltipRequestTags requestedTags)
    {
        base.updateTooltips(requestedTags);
        if (!requestedTags.HasFlag(TooltipRequestTags.Normal))
            return;

        Prop* prop = propHandle.p;


        // Active status

        Node* node = prop->getNode(0).p;
        bool solved = node->satisfied;
        _propTooltip.Q<StatusElement>("satisfied").status = solved ? "Active" : "Inactive";
        _propTooltip.Q<StatusElement>("satisfied").SetCorrectness(solved);


        // Connection Point Status

        ConnectionPoint* inputPoint = null;
        // Takes the first Input point of node 0. If there is none, the row keeps its placeholder
        // and the effort stays 0.
        for (int i = 0; i < node->connectionPointCount; i++)
        {
            ConnectionPoint* testPoint = PiperMain.p.game.world.get(node->getConnectionPoint(i));
            if (testPoint->connectionType == ConnectionPointType.Input)
            {
                inputPoint = testPoint;
                break;
            }
        }

        int effort = 0;


        var decryptFluid = _propTooltip.Q<ConnectionPointStatusElement>(null, "tooltip-omni-input-item");
        World world = PiperMain.p.game.world;
        if (inputPoint != null)
        {
            // Grab connection
            bool isConnected = inputPoint->connectedTo != null;
            FluidPrototypeId connectionFluidType = isConnected ? world.get(inputPoint->connectedTo)->currentItemType : FluidPrototypeId.None;

            // Fluid type
            FluidPrototypeId fluid = inputPoint->staticItemType != FluidPrototypeId.None ? inputPoint->staticItemType : connectionFluidType;
            if (fluid != FluidPrototypeId.None)
            {
                decryptFluid.SetFluid(fluid);
            }
            else
            {
                // NOTE: We assume that decryptors can always attach to decrypt fluid
                decryptFluid.fluid = "Decrypt Fluid";
            }

            // Connection status // Errors
            if (!isConnected)
            {
                decryptFluid.msg = "Not Connected";
                decryptFluid.SetCorrectness(false);
            }
            else if (connectionFluidType == FluidPrototypeId.None)
            {
                // A connected pipe with no current item counts as empty. A fluid with no entry in
                // decrypterNodeValues is reported as the wrong fluid.
                decryptFluid.msg = "Empty Pipe";
                decryptFluid.SetCorrectness(false);
            }
            else if (Constants.decrypterNodeValues.ContainsKey(connectionFluidType) == false)
            {
                decryptFluid.msg = "Wrong Fluid";
                decryptFluid.SetCorrectness(false);
            }
            else
            {
                decryptFluid.msg = "Connected";
                decryptFluid.SetCorrectness(true);
            }

            // Decrypt Effort from Fluid previewing
            // Grab effort independent of current connection
            Constants.decrypterNodeValues.TryGetValue(inputPoint->staticItemType, out var fluidValue);
            // Effort is keyed on the point's static type rather than the pipe's fluid, so the
            // preview does not depend on what is currently connected.
            effort = fluidValue.value;

            
            // Check for upgrades
            if (prop->getUpgraded(0))
            {
                // Upgrade slot 0 doubles the effort; for example, a fluid worth 5 shows 10.
                effort *= 2;
            }

            UpdateFluidListTooltip(_fluidListTooltip, inputPoint);
        }


        // A satisfied node shows the effort as current; any other node shows it as a preview.
        _propTooltip.Q<Label>("effort").text = solved ? $"Contributing {effort} effort" : $"Would contribute {effort} effort";



        // Upgrades
        var upgradeSlots = PropPrototypes.instance[PropPrototypeId.Decrypter].upgradeSlots;

        // Element i matches slot i because _upgradeElements was built from this same upgradeSlots
        // list. Each slot's group selects the upgrade flag to read.
        int slotIndex = 0;
        foreach (var upgradeSlot in upgradeSlots)
        {
            _upgradeElements[slotIndex].SetActive(prop->getUpgraded(upgradeSlot.group));
            slotIndex++;
        }
    }

    /// <summary>
    /// Builds a standalone table: a header row, then one neutral row per entry of
    /// Constants.decrypterNodeFluidTypes showing that fluid's value. The value lookup uses the
    /// indexer, so every listed type needs an entry in decrypterNodeValues.
    /// </summary>
    public static TooltipElement BuildFluidListTooltip()
    {
        TooltipElement tooltip = new TooltipElement();


        Label fluidHeaderLabel = new Label {
            text = "Decrypt Values:"
        };
        fluidHeaderLabel.AddToClassList("hudtext");
        fluidHeaderLabel.AddToClassList("tooltip-section-header");
        tooltip.Add(fluidHeaderLabel);

        
        var headerColumn = new VisualElement();
        headerColumn.AddToClassList("fluid-list-header");

            var fluidLabel = new Label() { text = "Fluid" };
            fluidLabel.AddToClassList("header-fluid");
            
            var effortLabel = new Label() { text = "Effort" };
            effortLabel.AddToClassList("header-effort");

            headerColumn.Add(fluidLabel);
            headerColumn.Add(effortLabel);
        
        tooltip.Add(headerColumn);


        // Pre-allocated fluid types and values
        foreach (var fluidType in Constants.decrypterNodeFluidTypes)
        {
            int fluidValue = Constants.decrypterNodeValues[fluidType].value;

            var fluid = new ConnectionPointStatusElement();
            fluid.AddToClassList("tooltip-fluid-item");
            fluid.direction = "";
            fluid.SetFluid(fluidType);
            fluid.msg = $"{fluidValue}";
            fluid.SetNeutral();

            tooltip.Add(fluid);
        }

        return tooltip;
    }

    /// <summary>
    /// Highlights the row whose fluid matches what the connected pipe currently carries. With no
    /// connection, the current fluid is None.
    /// </summary>
    public static unsafe void UpdateFluidListTooltip(TooltipElement tooltip, ConnectionPoint* inputPoint)
    {
        // Fluid Type?
        FluidPrototypeId currentFluid = inputPoint->connectedTo != null
            ? PiperMain.p.game.world.get(inputPoint->connectedTo)->currentItemType
            : FluidPrototypeId.None;



        // Alter visuals to identify fluid in line

        var fluidList = tooltip.Query<ConnectionPointStatusElement>(null, "tooltip-fluid-item").ToList();
        // Rows are matched to decrypterNodeFluidTypes by position, which works because
        // BuildFluidListTooltip added them in that same order.
        for (int i = 0; i < Constants.decrypterNodeFluidTypes.Length; i++)
        {
            bool isMatch = Constants.decrypterNodeFluidTypes[i] == currentFluid;

            // Due to how fluid shows neutrally by default, 
            // we need to re-set it on each update otherwise it'll stay highlighted
            fluidList[i].SetNeutral();
            fluidList[i].SetHighlighted(isMatch);
        }
    }
}
