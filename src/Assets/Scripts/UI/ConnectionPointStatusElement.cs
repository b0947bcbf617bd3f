/*
 * Builds a HUD row of a direction label, a fluid name and a status label, and marks the status as
 * correct, incorrect or neither through stylesheet classes. The status and direction labels are
 * looked up by name on each access. The fluid slot shows either a real fluid with its icon,
 * through SetFluid, or plain placeholder text, through the fluid setter. SetCorrectness and
 * SetNeutral share the correctness and initialized flags.
 */
using UnityEngine.UIElements;

public class ConnectionPointStatusElement : VisualElement
{
    new public class UxmlFactory : UxmlFactory<ConnectionPointStatusElement, UxmlTraits> { }

    /// <summary>
    /// Only meaningful while initialized is true; false is also the default, so it cannot tell on
    /// its own whether a class has been applied yet.
    /// </summary>
    private bool correctness = false;
    private bool initialized = false;
    private readonly FluidNameElement fluidElement;

    public string direction
	{
        get => this.Q<Label>("direction").text;
        set => this.Q<Label>("direction").text = value;
    }

    public string fluid
    {
        set => fluidElement.SetPlaceholder(value);
    }

    public void SetFluid(FluidPrototypeId fluidId)
    {
        fluidElement.SetFluid(fluidId);
    }

    public string msg
	{
		get => this.Q<Label>("status").text;
		set => this.Q<Label>("status").text = value;
	}

    public ConnectionPointStatusElement()
	{
        Add(new Label { name = "direction" });
        this.Q<Label>("direction").AddToClassList("hud-text");
        fluidElement = new FluidNameElement();
        fluidElement.AddToClassList("hud-text");
        Add(fluidElement);
        Add(new Label { name = "status" });
        this.Q<Label>("status").AddToClassList("hud-text");
    }
	public void SetCorrectness(bool state)
	{
        // Skips restyling only when the same state was already applied; the initialized check
        // makes the first call after construction or SetNeutral apply its class even when the
        // state is false.
        if (state == correctness && initialized) return;
        // Both classes are removed first so exactly one of them is present afterwards.
        this.Q<Label>("status").RemoveFromClassList("incorrect");
        this.Q<Label>("status").RemoveFromClassList("correct");
        this.Q<Label>("status").AddToClassList(state ? "correct" : "incorrect");
		correctness = state;
        initialized = true;
    }

    public void SetNeutral()
    {
        this.Q<Label>("status").RemoveFromClassList("incorrect");
        this.Q<Label>("status").RemoveFromClassList("correct");
        correctness = false;
        // Resetting initialized makes the next SetCorrectness apply its class even if it passes
        // false.
        initialized = false;
    }

    public void SetHighlighted(bool highlighted)
    {
        if (highlighted)
        {
            AddToClassList("fluid-highlighted");
        }
        else
        {
            RemoveFromClassList("fluid-highlighted");
        }
    }
}
