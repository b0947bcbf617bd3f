using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// On-board UI for an access-server prop.
///
/// Two stacked views — show one at a time based on the sector's access level:
///   the building view while levels 0-6 are unlocking;
///   the complete view once all 7 levels are done.
///
/// Building-state display:
///   • Circular ring filling clockwise based on overall sector unlock %.
///   • Effort readouts with one cell marked:
///       - current effort highlighted while it lies between minimum and cap
///       - cap highlighted if effort > cap
///       - current effort in warning state + halted banner if effort < min
///   • "Time until next level".
/// </summary>
public class AccessServerScreen : ScreenController
{
    private Label sectorLabel;
    private VisualElement buildingView;
    private VisualElement completeView;

    // Building-view widgets
    private Label statusBanner;
    private CircularProgress progressRing;
    private VisualElement effortStack;
    private StatReadoutElement minEffortReadout;
    private StatReadoutElement currentEffortReadout;
    private StatReadoutElement capEffortReadout;
    private Label timeValue;

    // Status banner blink — toggled in UpdateScreen.
    private bool blinkVisible = true;
    private float blinkTimer;

    protected override void BuildScreen(string screenName = "")
    {
        base.BuildScreen("access.status");
        var root = doc.rootVisualElement.Q<VisualElement>("content");
        root.AddToClassList("substrate-building");

        sectorLabel = new Label { text = "Sector" };
        sectorLabel.AddToClassList("substrate-time-title");
        root.Add(sectorLabel);

        BuildBuildingView(root);
        BuildCompleteView(root);
    }

    private void BuildBuildingView(VisualElement content)
    {
        buildingView = new VisualElement();
        buildingView.AddToClassList("substrate-view");
        content.Add(buildingView);

        statusBanner = new Label { text = "Access level increasing" };
        statusBanner.AddToClassList("substrate-banner");
        buildingView.Add(statusBanner);

        var body = new VisualElement();
        body.AddToClassList("substrate-body");
        buildingView.Add(body);

        // Left column: circular overall-progress ring.
        var left = new VisualElement();
        left.AddToClassList("substrate-left");
        body.Add(left);

        progressRing = new CircularProgress();
        progressRing.AddToClassList("substrate-ring");
        left.Add(progressRing);

        // Right column: 3-row effort table.
        var right = new VisualElement();
        right.AddToClassList("substrate-right");
        body.Add(right);

        effortStack = new VisualElement();
        effortStack.AddToClassList("substrate-effort-stack");
        right.Add(effortStack);

        minEffortReadout     = new StatReadoutElement("Minimum Effort", "0");
        currentEffortReadout = new StatReadoutElement("Effort Applied", "0");
        capEffortReadout     = new StatReadoutElement("Effort Cap", "0");

        // Compact readout boxes, applied as a CSS class.
        minEffortReadout.AddToClassList("stat-readout-compact");
        currentEffortReadout.AddToClassList("stat-readout-compact");
        capEffortReadout.AddToClassList("stat-readout-compact");

        // Added in the order cap, current, min.
        effortStack.Add(capEffortReadout);
        effortStack.Add(currentEffortReadout);
        effortStack.Add(minEffortReadout);

        // Bottom: time-until-next-level.
        var timeBlock = new VisualElement();
        timeBlock.AddToClassList("substrate-time-block");
        buildingView.Add(timeBlock);

        var timeTitle = new Label { text = "Time until next level" };
        timeTitle.AddToClassList("substrate-time-title");
        timeBlock.Add(timeTitle);

        timeValue = new Label { text = "" };
        timeValue.AddToClassList("substrate-time-value");
        timeBlock.Add(timeValue);
    }

    private void BuildCompleteView(VisualElement content)
    {
        completeView = new VisualElement();
        completeView.AddToClassList("substrate-view");
        content.Add(completeView);

        var label = new Label { text = "SECTOR FULLY UNLOCKED" };
        label.AddToClassList("substrate-complete-label");
        completeView.Add(label);
    }


    protected override unsafe void UpdateScreen()
    {
        base.UpdateScreen();

        var world = PiperMain.p.game.world;
        var prop = owner.propHandle.p;
        var sector = prop->data.accessServer.sector;
        int currentLevel = world.getSectorAccessLevel(sector);

        sectorLabel.text = currentLevel < 7
            ? $"{Constants.sectorNames[(int)sector]} — Level {currentLevel} → {currentLevel + 1}"
            : $"{Constants.sectorNames[(int)sector]} — Level {currentLevel} / 7";

        bool isComplete = currentLevel >= 7;
        buildingView.style.display = isComplete ? DisplayStyle.None : DisplayStyle.Flex;
        completeView.style.display = isComplete ? DisplayStyle.Flex : DisplayStyle.None;

        if (isComplete)
            return;

        bool halted = UpdateEffortStack(world, prop, sector, currentLevel);

        statusBanner.text = halted ? "Insufficient effort to continue process" : "Access level increasing";
        statusBanner.EnableInClassList("halted", halted);

        // Blink the status banner every 0.5 s.
        blinkTimer += Time.deltaTime;
        if (blinkTimer >= 0.5f)
        {
            blinkTimer -= 0.5f;
            blinkVisible = !blinkVisible;
            statusBanner.style.opacity = blinkVisible ? 1f : 0.15f;
        }

        // Overall circular progress = completion across all 7 levels of the sector.
        float completion = PropLogic.GetAccessServerCompletion(world, prop);
        progressRing.progress = Mathf.Clamp01(completion);
        var pct = progressRing.Q<Label>("percent");
        pct.text = $"{Mathf.RoundToInt(Mathf.Clamp01(completion) * 100f)}%";

        // Time until next level. Marked HALTED when effort is below the
        // minimum and the countdown stops being meaningful.
        timeValue.text = halted
            ? "HALTED"
            : Utils.formatSecondsAsTime(PropLogic.GetSecondsUntilNextAccessLevel(world, prop));
    }

    /// <summary>
    /// Refreshes the three-row effort readout stack and returns true when the
    /// current decrypter effort is below the level's minimum requirement —
    /// in which case the level is halted.
    /// </summary>
    private unsafe bool UpdateEffortStack(World world, Prop* prop, SectorId sector, int level)
    {
        var cfg = Constants.accessServerLevelConfigs[(int)sector][level];
        int effort = PropLogic.calculateDecrypterEffort(world, prop);

        minEffortReadout.Value = $"{cfg.minEffort}";
        currentEffortReadout.Value = $"{effort}";
        capEffortReadout.Value = $"{cfg.effortCap}";

        // Reset the per-column state each frame so just one element is ever
        // highlighted (or non-static).
        minEffortReadout.SetState(StatReadoutState.Normal);
        minEffortReadout.SetHighlighted(false);
        currentEffortReadout.SetState(StatReadoutState.Normal);
        currentEffortReadout.SetHighlighted(false);
        capEffortReadout.SetState(StatReadoutState.Normal);
        capEffortReadout.SetHighlighted(false);

        bool halted = effort < cfg.minEffort;
        bool aboveCap = effort > cfg.effortCap;

        if (halted)
        {
            // Below minimum: progress halted. Highlight the Current Effort
            // readout with the warning state so the player can see
            // which value is the problem at a glance.
            currentEffortReadout.SetState(StatReadoutState.Warning);
        }
        else if (aboveCap)
        {
            // Above the level's cap: highlighted cap value is a hint
            // that the player could un-assign some terminals.
            capEffortReadout.SetHighlighted(true);
        }
        else
        {
            // Effort is "having an effect without being wasted" — highlight
            // the current effort cell as the desired steady state.
            currentEffortReadout.SetHighlighted(true);
        }

        return halted;
    }

    /// <summary>
    /// A clockwise circular progress ring drawn with <see cref="Painter2D"/>.
    /// Two arcs: a dim full circle (the track) underneath; a lime arc starting
    /// at the top whose sweep grows clockwise from 0° to 360° as
    /// <see cref="progress"/> goes from 0 → 1. The <c>percent</c> Label sits
    /// in the middle.
    /// </summary>
    private class CircularProgress : VisualElement
    {
        private float _progress;
        public float progress
        {
            get => _progress;
            set
            {
                _progress = value;
                MarkDirtyRepaint();
            }
        }

        public CircularProgress()
        {
            generateVisualContent += Draw;
            var pct = new Label { name = "percent" };
            pct.AddToClassList("substrate-percent");
            Add(pct);
        }

        private void Draw(MeshGenerationContext ctx)
        {
            float w = resolvedStyle.width;
            float h = resolvedStyle.height;
            if (w <= 0f || h <= 0f)
                return;

            var p = ctx.painter2D;
            var center = new Vector2(w / 2f, h / 2f);
            const float lineWidth = 10f;
            float radius = Mathf.Min(w, h) / 2f - lineWidth;

            // Track (full circle, dim green).
            p.lineWidth = lineWidth;
            p.lineCap = LineCap.Round;
            p.strokeColor = new Color(0f, 0.25f, 0f);
            p.BeginPath();
            p.Arc(center, radius, 0f, 360f, ArcDirection.Clockwise);
            p.Stroke();

            // Progress arc, top → clockwise around.
            if (_progress > 0.001f)
            {
                p.strokeColor = new Color(0.678f, 1f, 0f); // lime
                p.BeginPath();
                p.Arc(center, radius, -90f, -90f + 360f * _progress, ArcDirection.Clockwise);
                p.Stroke();
            }
        }
    }
}
