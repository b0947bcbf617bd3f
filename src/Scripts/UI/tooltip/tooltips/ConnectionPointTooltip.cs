/*
 * Builds and refreshes a tooltip for one connection point of a prop. Create fills the fixed
 * heading and subtitle, adds a note for omni inputs, and then calls UpdateState to set the status
 * message and correctness. Update repeats only that status step. The flags chosen at creation
 * decide which fluids an omni input treats as correct.
 */
using UnityEngine.UIElements;

public class ConnectionPointTooltip : TooltipElement
{
    private readonly Label _nameLabel;
    private readonly Label _dirLabel;
    private readonly Label _subtitleLabel;
    private readonly ConnectionPointStatusElement _statusElement;

    /// <summary>
    /// Set only in Create and read by UpdateState to pick the omni rules.
    /// </summary>
    private bool _isOmni;
    private bool _isOverclocker;
    private bool _isDecrypter;

    public ConnectionPointTooltip()
    {
        VisualElement headingRow = new();
        headingRow.AddToClassList("tooltip-heading-row");

        VisualElement nameRow = new();
        nameRow.AddToClassList("tooltip-heading-name-row");
        headingRow.Add(nameRow);

        _nameLabel = new Label { name = "heading" };
        _nameLabel.AddToClassList("hudtext-large");
        nameRow.Add(_nameLabel);

        _dirLabel = new Label { name = "heading-suffix" };
        _dirLabel.AddToClassList("hudtext-large");
        nameRow.Add(_dirLabel);

        _subtitleLabel = new Label();
        _subtitleLabel.AddToClassList("tooltip-subtitle");
        headingRow.Add(_subtitleLabel);

        Add(headingRow);

        _statusElement = new ConnectionPointStatusElement();
        _statusElement.AddToClassList("tooltip-cp-status");
        Add(_statusElement);
    }

    /// <summary>
    /// The handle's raw pointer is dereferenced here and in UpdateState, so it has to point at a
    /// live connection point for as long as the tooltip is updated.
    /// </summary>
    public static unsafe ConnectionPointTooltip Create(ConnectionPointHandle handle, bool isOmni = false, bool isOverclocker = false, bool isDecrypter = false)
    {
        ConnectionPointTooltip tip = new();
        tip._isOmni = isOmni;
        tip._isOverclocker = isOverclocker;
        tip._isDecrypter = isDecrypter;

        ConnectionPoint* p = handle.p;
        // Goes from the point to its owner and then to that owner's owner to reach the prop whose
        // prototype name appears in the subtitle.
        Prop* ownerProp = (*p).owner.p->owner.p;
        // The enum name, such as Input or Output, becomes both the heading suffix and the status
        // direction.
        string typeLabel = (*p).connectionType.ToString();

        if (isOmni)
        {
            tip._nameLabel.text = "Omni";
            tip._dirLabel.text = " Input";
            tip._statusElement.fluid = "Omni";
        }
        else
        {
            FluidNameStyle.Apply(tip._nameLabel, (*p).staticItemType);
            tip._dirLabel.text = " " + typeLabel;
            tip._statusElement.SetFluid((*p).staticItemType);
        }

        tip._subtitleLabel.text = $"CONNECTION POINT ON {PropPrototypes.instance[ownerProp->prototypeId].name.ToUpper()}";
        tip._statusElement.direction = typeLabel;

        if (isOmni)
        {
            Label omniNote = new Label { text = "Accepts any type of fluid as input" };
            omniNote.AddToClassList("hudtext");
            omniNote.AddToClassList("tooltip-omni-note");
            // Index 1 places the note between the heading row and the status element.
            tip.Insert(1, omniNote);
        }

        tip.UpdateState(handle);
        return tip;
    }

    /// <summary>Updates connection and correctness state each tick.</summary>
    public void Update(ConnectionPointHandle handle)
    {
        UpdateState(handle);
    }

    private unsafe void UpdateState(ConnectionPointHandle handle)
    {
        ConnectionPoint* p = handle.p;

        // Outputs show Active or Inactive depending on whether the point is satisfied.
        if ((*p).connectionType == ConnectionPointType.Output)
        {
            bool satisfied = PropLogic.outputPointSatisfied(PiperMain.p.game.world, p);
            _statusElement.msg = satisfied ? "Active" : "Inactive";
            _statusElement.SetCorrectness(satisfied);
            return;
        }

        // Any other connection type falls through and leaves the status unchanged.
        if ((*p).connectionType == ConnectionPointType.Input)
        {
            // Omni checks run in order and stop at the first failure: no connection, then an empty
            // pipe (None), then for an overclocker a fluid missing from goalSinkNodeValues, or for
            // a decrypter a fluid missing from decrypterNodeValues.
            if (_isOmni)
            {
                if ((*p).connectedTo == null)
                {
                    _statusElement.msg = "Not Connected";
                    _statusElement.SetCorrectness(false);
                    return;
                }

                FluidPrototypeId connectedFluid = (*PiperMain.p.game.world.get((*p).connectedTo)).currentItemType;

                if (connectedFluid == FluidPrototypeId.None)
                {
                    _statusElement.msg = "Empty Pipe";
                    _statusElement.SetCorrectness(false);
                    return;
                }

                if (_isOverclocker && !Constants.goalSinkNodeValues.ContainsKey(connectedFluid))
                {
                    _statusElement.msg = "Wrong Fluid";
                    _statusElement.SetCorrectness(false);
                    return;
                }

                if (_isDecrypter && !Constants.decrypterNodeValues.ContainsKey(connectedFluid))
                {
                    _statusElement.msg = "Wrong Fluid";
                    _statusElement.SetCorrectness(false);
                    return;
                }

                _statusElement.msg = "Connected";
                _statusElement.SetCorrectness(true);
                return;
            }

            bool connected = (*p).connectedTo != null;
            // A plain input is correct only when the connected pipe currently carries the input's
            // fixed fluid; a connected pipe holding any other fluid shows Wrong Fluid.
            bool correct = connected && (*PiperMain.p.game.world.get((*p).connectedTo)).currentItemType == (*p).staticItemType;
            _statusElement.msg = !connected ? "Not Connected" : correct ? "Connected" : "Wrong Fluid";
            _statusElement.SetCorrectness(connected && correct);
        }
    }
}
