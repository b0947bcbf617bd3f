/*
 * Shows the cryogenics life left, which is cryoFailureDuration minus the world's elapsed seconds,
 * above a "No issues found" label whose colour blinks.
 */
using DG.Tweening;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;

public class CryoTimeDisplay : ScreenController
{
    private StatReadoutElement cryoLifeCycleReadout;
    private Tween blinkTween;
    private float alpha;

    protected override void BuildScreen(string screenName = "")
    {
        base.BuildScreen("cryo.lifecycle");
        var root = doc.rootVisualElement.Q<VisualElement>("content");

        cryoLifeCycleReadout = new StatReadoutElement("Expected cryogenics life cycle", "4,999,999,999");
        cryoLifeCycleReadout.SetState(StatReadoutState.Normal);
        root.Add(cryoLifeCycleReadout);

        var noIssuesWarning = new Label { name = "noIssuesWarning" };
        noIssuesWarning.text = "No issues found";
        noIssuesWarning.AddToClassList("blink");
        root.Add(noIssuesWarning);

        // alpha runs from 0 to 255 in 0.5 s and back again forever, since a -1 loop count with
        // Yoyo reverses each pass; UpdateScreen only reads it.
        blinkTween = DOTween.To(x => alpha = x, 0, 255, 0.5f).SetLoops(-1, LoopType.Yoyo);
        blinkTween.Play();
    }

    protected override void UpdateScreen()
    {
        base.UpdateScreen();
        double cryoLifecycleSeconds = Constants.cryoFailureDuration - PiperMain.p.game.world.data.currentTick / Constants.TICKS_PER_SECOND;
        cryoLifeCycleReadout.Value = Utils.formatSecondsAsTime(cryoLifecycleSeconds);
        var color = Color.lawnGreen;
        var darkColor = Color.darkGreen;
        var noIssuesWarning = doc.rootVisualElement.Q<Label>("noIssuesWarning");
        // The label is looked up by name every frame. An alpha under 125 shows lawn green and
        // anything higher shows dark green, so the colour flips once during each pass.
        noIssuesWarning.style.color = new StyleColor(alpha < 125f ? color : darkColor);
    }
}
