using System;
using DG.Tweening;
using PiperPayloadScriptMod;
using PiperPayloadScriptMod.UIToolkit;
using UnityEngine;
using UnityEngine.UIElements;

namespace PiperPayloadScriptMod;

public class EngineScreen : ScreenController
{
	[Range(0f, 1f)]
	public float accelBonus;

	[Range(0f, 1f)]
	public float maxSpeedBonus;

	private Tween blinkTween;

	private float alpha;

	private StatReadoutElement accelRateReadout;

	private StatReadoutElement cruiseETAReadout;

	private double startDistance = 28.0325334400815;

	private double startSpeed = 0.486645512706169;

	protected override void BuildScreen(string screenName = "")
	{
		base.BuildScreen("engine.status");
		VisualElement visualElement = doc.rootVisualElement.Q<VisualElement>("content");
		visualElement.Add(new Label
		{
			name = "accelWarning",
			text = "* UNDER ACCELERATION *"
		}.AddClass("blink"));
		accelRateReadout = new StatReadoutElement("Acceleration", "4,999,999,999");
		visualElement.Add(accelRateReadout);
		startDistance = RelativisticVoyage.MetresToLightYears(RelativisticVoyage.GetDistanceAtTime(RelativisticVoyage.LightYearsToMetres(163.0), 0.0, RelativisticVoyage.GravityToMs2(0.005), 149896229.0, 3405997728.0));
		startSpeed = RelativisticVoyage.GetSpeedAtTime(RelativisticVoyage.LightYearsToMetres(163.0), 0.0, RelativisticVoyage.GravityToMs2(0.005), 149896229.0, 3405997728.0).SpeedFraction;
		RelativisticVoyage.Calculate(RelativisticVoyage.LightYearsToMetres(163.0 - startDistance), 299792458.0 * startSpeed, RelativisticVoyage.GravityToMs2(0.005), 149896229.0);
		cruiseETAReadout = new StatReadoutElement("Time until cruise", "4,999,999,999");
		visualElement.Add(cruiseETAReadout);
		blinkTween = DOTween.To((float x) =>
		{
			alpha = x;
		}, 0f, 255f, 0.5f).SetLoops(-1, LoopType.Yoyo);
		blinkTween.Play();
	}

	protected override void UpdateScreen()
	{
		base.UpdateScreen();
		double num = 0.04 * (double)accelBonus + 0.005;
		double num2 = 0.30000001192092896 * (double)maxSpeedBonus + 0.5;
		RelativisticVoyage.VoyageResult voyageResult = RelativisticVoyage.Calculate(RelativisticVoyage.LightYearsToMetres(163.0 - startDistance), 299792458.0 * startSpeed, RelativisticVoyage.GravityToMs2(num), 299792458.0 * num2);
		cruiseETAReadout.Value = Utils.formatSecondsAsTime(voyageResult.AccelDuration - PiperMain.p.game.world.data.currentTick / 60UL);
		accelRateReadout.Value = RelativisticVoyage.GravityToMs2(num).ToString("F4") + " m/s/s";
		Color lawnGreen = Color.lawnGreen;
		Color darkGreen = Color.darkGreen;
		Label label = doc.rootVisualElement.Q<Label>("accelWarning");
		label.style.color = new StyleColor((alpha < 125f) ? lawnGreen : darkGreen);
	}
}
