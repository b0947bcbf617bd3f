/*
 * Drives the substrate maker's screen from world state each frame; both views are built once, and
 * only which one is displayed changes. UpdateScreen first asks PropLogic whether a substrate is
 * available, and if so it shows the ready view and updates nothing else. Otherwise
 * UpdateEffortStack fills the three readouts and reports whether effort is below the minimum. That
 * result picks the banner text, its class and the time readout, while the ring and the percent
 * label follow the next substrate's completion. A second stylesheet and ring palette switch on
 * once enough substrates are claimed.
 */
using UnityEngine;
using UnityEngine.UIElements;

// Shows substrate construction: a progress ring plus an effort stack readout.
// While a finished substrate waits for collection, it swaps to a ready message.
public class SubstrateMakerScreen : ScreenController
{
    public StyleSheet finalStyles;

    /// <summary>
    /// Set once the final sheet has been added so it is not added again every frame;
    /// resetVisualisation clears it.
    /// </summary>
    bool appliedFinalStyles;

    VisualElement buildingView;
    VisualElement completeView;

    Label statusBanner;
    CircularProgress progressRing;
    VisualElement effortStack;
    StatReadoutElement minEffortReadout;
    StatReadoutElement currentEffortReadout;
    StatReadoutElement capEffortReadout;
    Label timeValue;
    /// <summary>
    /// Banner blink state; the timer counts seconds toward the next 0.5 s toggle.
    /// </summary>
    bool blinkVisible = true;
    float blinkTimer = 0f;

    protected override void BuildScreen(string screenName = "")
    {
        base.BuildScreen("substrate.status");

        VisualElement content = doc.rootVisualElement.Q<VisualElement>("content");
        content.AddToClassList("substrate-building");

        BuildBuildingView(content);
        BuildCompleteView(content);
    }

    void BuildBuildingView(VisualElement content)
    {
        buildingView = new VisualElement();
        buildingView.AddToClassList("substrate-view");
        content.Add(buildingView);

        statusBanner = new Label("Substrate construction in progress");
        statusBanner.AddToClassList("substrate-banner");
        buildingView.Add(statusBanner);

        VisualElement body = new VisualElement();
        body.AddToClassList("substrate-body");
        buildingView.Add(body);

        VisualElement left = new VisualElement();
        left.AddToClassList("substrate-left");
        body.Add(left);

        progressRing = new CircularProgress();
        progressRing.AddToClassList("substrate-ring");
        left.Add(progressRing);

        VisualElement right = new VisualElement();
        right.AddToClassList("substrate-right");
        body.Add(right);

        effortStack = new VisualElement();
        effortStack.AddToClassList("substrate-effort-stack");
        right.Add(effortStack);

        minEffortReadout = new StatReadoutElement("Minimum Effort", "0");
        currentEffortReadout = new StatReadoutElement("Effort Applied", "0");
        capEffortReadout = new StatReadoutElement("Effort Cap", "0");
        minEffortReadout.AddToClassList("stat-readout-compact");
        currentEffortReadout.AddToClassList("stat-readout-compact");
        capEffortReadout.AddToClassList("stat-readout-compact");
        // Added in cap, applied, minimum order, which is their top-to-bottom order in the stack.
        effortStack.Add(capEffortReadout);
        effortStack.Add(currentEffortReadout);
        effortStack.Add(minEffortReadout);

        VisualElement timeBlock = new VisualElement();
        timeBlock.AddToClassList("substrate-time-block");
        buildingView.Add(timeBlock);

        Label timeTitle = new Label("Time until completion");
        timeTitle.AddToClassList("substrate-time-title");
        timeBlock.Add(timeTitle);

        timeValue = new Label("");
        timeValue.AddToClassList("substrate-time-value");
        timeBlock.Add(timeValue);
    }

    void BuildCompleteView(VisualElement content)
    {
        completeView = new VisualElement();
        completeView.AddToClassList("substrate-view");
        content.Add(completeView);

        Label line = new Label("SUBSTRATE READY FOR COLLECTION");
        line.AddToClassList("substrate-complete-label");
        completeView.Add(line);
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        // Clearing the flag lets UpdateScreen run the claimed-substrates check again on the next
        // frame.
        appliedFinalStyles = false;
    }

    protected override void UpdateScreen()
    {
        base.UpdateScreen();

        World world = PiperMain.p.game.world;
        bool substrateReady = PropLogic.getAvailableSubstrates(world) > 0;

        // Swap to the final palette once more than 7 substrates have been claimed.
        if (!appliedFinalStyles && world.data.goalData.substratesClaimed > Constants.FINAL_SUBSTRATE && finalStyles != null)
        {
            appliedFinalStyles = true;
            doc.rootVisualElement.styleSheets.Add(finalStyles);
        }

        progressRing.finalTheme = appliedFinalStyles;

        buildingView.style.display = substrateReady ? DisplayStyle.None : DisplayStyle.Flex;
        completeView.style.display = substrateReady ? DisplayStyle.Flex : DisplayStyle.None;

        if (substrateReady)
        {
            // The early return leaves the banner, blink timer, ring and readouts as they were
            // until building resumes.
            return;
        }

        bool halted = UpdateEffortStack(world);

        statusBanner.text = halted
            ? "Insufficient effort to continue process"
            : "Substrate construction in progress";
        statusBanner.EnableInClassList("halted", halted);

        // Subtracting 0.5 keeps the overshoot, so a timer at 0.52 becomes 0.02 and the toggle rate
        // stays steady under uneven frame times. Opacity alternates between 1 and 0.15 whether or
        // not the process is halted.
        blinkTimer += Time.deltaTime;
        if (blinkTimer >= 0.5f)
        {
            blinkTimer -= 0.5f;
            blinkVisible = !blinkVisible;
            statusBanner.style.opacity = blinkVisible ? 1f : 0.15f;
        }

        float completion = PropLogic.GetNextSubstrateCompletion(world);
        progressRing.progress = Mathf.Clamp01(completion);
        // The label reuses the clamped value, so 0.456 shows 46% and values outside 0..1 show 0%
        // or 100%.
        progressRing.Q<Label>("percent").text = $"{Mathf.RoundToInt(Mathf.Clamp01(completion) * 100f)}%";

        timeValue.text = halted ? "HALTED" : Utils.formatSecondsAsTime(PropLogic.GetSecondsUntilNextSubstrate(world));
    }

	bool UpdateEffortStack(World world)
	{
		SubstrateBuildData buildData = PropLogic.GetCurrentSubstrateBuildData(world);
		int currentEffort = PropLogic.calculateSubstrateEffort(world);

		minEffortReadout.Value = $"{buildData.minEffort}";
		currentEffortReadout.Value = $"{currentEffort}";
		capEffortReadout.Value = $"{buildData.effortCap}";

		// Every readout is reset first, so only the case chosen below leaves a warning or
		// highlight.
		minEffortReadout.SetState(StatReadoutState.Normal);
		minEffortReadout.SetHighlighted(false);
		currentEffortReadout.SetState(StatReadoutState.Normal);
		currentEffortReadout.SetHighlighted(false);
		capEffortReadout.SetState(StatReadoutState.Normal);
		capEffortReadout.SetHighlighted(false);

		// Halted is checked first and returns early. With min 10 and cap 20, effort 5 flags
		// applied effort as a warning and returns true. Effort 25 highlights the cap and returns
		// false, and effort 15 highlights applied effort and returns false.
		bool halted = currentEffort < buildData.minEffort;
		bool capped = currentEffort > buildData.effortCap;

		if (halted)
		{
			currentEffortReadout.SetState(StatReadoutState.Warning);
			return halted;
		}

		if (capped)
		{
			capEffortReadout.SetHighlighted(true);
			return halted;
		}

		currentEffortReadout.SetHighlighted(true);
		return halted;
	}

	// Circle progress bar drawn with Painter2D so it stays crisp at any size.
	class CircularProgress : VisualElement
	{
		static readonly Color TrackColor = new Color(0f, 0.25f, 0f);
		static readonly Color FillColor = new Color(0.678f, 1f, 0f);
		static readonly Color FinalTrackColor = new Color(0.15f, 0.05f, 0.25f);
		static readonly Color FinalFillColor = new Color(0.66f, 0.4f, 1f);

		private float _progress;
		public float progress
		{
			get => _progress;
			// Each set requests a repaint; finalTheme is a plain field and is picked up by
			// whichever repaint comes next.
			set { _progress = value; MarkDirtyRepaint(); }
		}

		public bool finalTheme;

		public CircularProgress()
		{
			generateVisualContent += Draw;

			// Named so UpdateScreen can find it with Q<Label>("percent").
			Label percent = new Label { name = "percent" };
			percent.AddToClassList("substrate-percent");
			Add(percent);
		}

		void Draw(MeshGenerationContext ctx)
		{
			float width = resolvedStyle.width;
			float height = resolvedStyle.height;
			// Before layout resolves, the size is zero and nothing is drawn.
			if (width <= 0 || height <= 0) return;

			Painter2D paint = ctx.painter2D;
			Vector2 center = new Vector2(width / 2, height / 2);
			// Inset by 10 so the 10-wide stroke stays inside the element; a 200 by 150 element
			// gets radius 65.
			float radius = Mathf.Min(width, height) / 2 - 10f;

			paint.lineWidth = 10f;
			paint.lineCap = LineCap.Round;

			// Track
			paint.strokeColor = finalTheme ? FinalTrackColor : TrackColor;
			paint.BeginPath();
			paint.Arc(center, radius, new Angle(0f), new Angle(360f));
			paint.Stroke();

			if (_progress > 0.001f)
			{
				// Fill, sweeping clockwise from 12 o'clock
				paint.strokeColor = finalTheme ? FinalFillColor : FillColor;
				paint.BeginPath();
				// Angles are in degrees and y points down in UI space, so -90 is 12 o'clock and
				// increasing angles turn clockwise. Progress 0.25 ends at 0 degrees, which is 3
				// o'clock.
				paint.Arc(center, radius, new Angle(-90f), new Angle(-90f + (360f * _progress)));
				paint.Stroke();
			}
		}
	}
}
