/*
 * Shows the habitation lockdown screen: a blinking "Lockdown in effect" label above a fixed notice
 * text. BuildScreen starts a looping DOTween that writes alpha. UpdateScreen reads alpha on every
 * refresh to switch the warning between orange and dark orange.
 */
using DG.Tweening;
using PiperPayloadScriptMod;
using PiperPayloadScriptMod.UIToolkit;
using UnityEngine;
using UnityEngine.UIElements;

namespace PiperPayloadScriptMod;

public class HabLockdownScreen : ScreenController
{
	private Tween blinkTween;

	private float alpha;

	protected override void BuildScreen(string screenName = "")
	{
		base.BuildScreen("hab.lockdown");
		VisualElement content = doc.rootVisualElement.Q<VisualElement>("content");
		content.Add(new Label
		{
			name = "lockdownWarning",
			text = "Lockdown in effect"
		}.AddClass("blink"));
		content.Add(new Label
		{
			text = "Repair crews may only leave the emergency habitation module in the event of ship malfunction. No malfunctions have been detected. If you are unable to return to your cryopod, then please live out the rest of your life in the emergency habitation."
		}.AddClass("notice-box"));
		// alpha goes from 0 to 255 over 0.5 s and back; a loop count of -1 keeps it running
		// forever.
		blinkTween = DOTween.To((float x) =>
		{
			alpha = x;
		}, 0f, 255f, 0.5f).SetLoops(-1, LoopType.Yoyo);
		blinkTween.Play();
	}

	protected override void UpdateScreen()
	{
		base.UpdateScreen();
		Color orange = new Color(1f, 0.647f, 0f);
		Color darkOrange = new Color(0.5f, 0.32f, 0f);
		// Looks the label up by name on each refresh; alpha below 125 gives orange, and anything
		// higher gives dark orange.
		doc.rootVisualElement.Q<Label>("lockdownWarning").style.color = new StyleColor((alpha < 125f) ? orange : darkOrange);
	}
}
