/*
 * Gives every in-world screen a shared UI Toolkit frame: a header with a ship clock, a named
 * content area and a footer. Awake caches the UIDocument and the launch offset. OnEnable attaches
 * the stylesheet and builds the frame, and Update calls UpdateScreen every frame. Subclasses
 * override BuildScreen and UpdateScreen, call the base versions first, then work inside the
 * "content" element.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class ScreenController : MonoBehaviour
{
    protected UIDocument doc;

	public StyleSheet styles;

	protected string leftClickVerb = "";
	protected string rightClickVerb = "";
	protected string scrollVerb = "";

	protected bool leftClickEnabled;
	protected bool rightClickEnabled;
	protected bool scrollEnabled;

	public PropBehaviour owner;

	protected double shipLaunchTime;

	protected double currentTime;

	public bool LeftClickEnabled => leftClickEnabled;
	public string LeftClickVerb => leftClickVerb;
	public bool RightClickEnabled => rightClickEnabled;
	public string RightClickVerb => rightClickVerb;
	public bool ScrollEnabled => scrollEnabled;
	public string ScrollVerb => scrollVerb;

	private void Awake()
    {
        doc = GetComponent<UIDocument>();
        // Fixed offset in seconds added to the time since startup; UpdateScreen adds elapsed game
        // time on top of it.
        shipLaunchTime = Time.time + 2365200000d;
	}

    private void OnEnable()
    {
        doc.rootVisualElement.styleSheets.Add(styles);
        BuildScreen();
    }

    private void Update()
    {
        UpdateScreen();
    }

    public virtual void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
    }

    public virtual void PrepareForPool()
    {
    }

    protected virtual void BuildScreen(string screenName = "")
    {
        doc.rootVisualElement.AddToClassList("screen");

        BuildHeader();
        BuildContent();
        BuildFooter(screenName);
    }

    protected void BuildContent()
    {
        // Named so subclasses can find it with Q("content") after calling base.BuildScreen.
        var content = new VisualElement { name = "content" };
        content.AddToClassList("content");
        doc.rootVisualElement.Add(content);
    }

    protected void BuildHeader()
    {
        var header = new VisualElement();
        header.AddToClassList("header");
        doc.rootVisualElement.Add(header);

        header.Add(new Label { text = $"ship OS v3.541125" });
        Label shipDateLabel = new Label { name = "shipdate", text = "date string" };
        shipDateLabel.AddToClassList("right-justify");
        header.Add(shipDateLabel);
    }

    protected void BuildFooter(string screenName=""  )
    {
        var footer = new VisualElement();
        footer.AddToClassList("footer");
        doc.rootVisualElement.Add(footer);

        footer.Add(new Label { text = screenName });
    }

    public virtual void BasicInteraction(InteractionMode mode, SCInputButton button)
	{
	}

	protected virtual void UpdateScreen()
    {
        // Sums the launch offset, the fixed underway time and the elapsed game seconds. The long
        // cast drops any fraction, and FromUnixTimeSeconds reads the total as seconds since 1970
        // UTC.
        currentTime = shipLaunchTime + Constants.timeAlreadyUnderway + PiperMain.p.game.world.data.currentTick/Constants.TICKS_PER_SECOND ;
        // display this.
        System.DateTimeOffset dateTime = System.DateTimeOffset.FromUnixTimeSeconds((long)currentTime);
        string dateTimeString = dateTime.ToString("hh:mm dd/MM/yyyy");
		// Finds the label by the name BuildHeader gave it, so BuildScreen must have run before the
		// first update.
		doc.rootVisualElement.Q<Label>("shipdate").text = dateTimeString;
    }
}
