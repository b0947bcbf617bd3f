/*
 * Runs the engine status screen, which shows a blinking acceleration warning, the current
 * acceleration rate and the time left until acceleration ends. BuildScreen models
 * timeAlreadyUnderway of travel from rest at minimum acceleration to get the ship's starting
 * distance and speed. UpdateScreen reuses those two fields on every refresh, recomputing the
 * voyage with accelBonus and maxSpeedBonus applied. A looping DOTween writes alpha, and
 * UpdateScreen reads it to pick the warning colour, so BuildScreen must run before UpdateScreen.
 */
using System;
using DG.Tweening;
using PiperPayloadScriptMod;
using PiperPayloadScriptMod.UIToolkit;
using UnityEngine;
using UnityEngine.UIElements;

namespace PiperPayloadScriptMod;

public class EngineScreen : ScreenController
{
	/// <summary>
	/// UpdateScreen scales this to add up to 0.04 to Constants.minAcceleration before GravityToMs2
	/// converts the sum.
	/// </summary>
	[Range(0f, 1f)]
	public float accelBonus;

	/// <summary>
	/// UpdateScreen scales this by 0.3 and adds it to Constants.minSpeed, giving a fraction of
	/// 299792458 m/s.
	/// </summary>
	[Range(0f, 1f)]
	public float maxSpeedBonus;

	private Tween blinkTween;

	private float alpha;

	private StatReadoutElement accelRateReadout;

	private StatReadoutElement cruiseETAReadout;

	/// <summary>
	/// Light-years already covered before the remaining voyage starts; BuildScreen overwrites it
	/// before UpdateScreen reads it.
	/// </summary>
	private double startDistance = 28.0325334400815;

	private double startSpeed = 0.486645512706169;

	protected override void BuildScreen(string screenName = "")
	{
		base.BuildScreen("engine.status");
		VisualElement content = doc.rootVisualElement.Q<VisualElement>("content");
		content.Add(new Label
		{
			name = "accelWarning",
			text = "* UNDER ACCELERATION *"
		}.AddClass("blink"));
		accelRateReadout = new StatReadoutElement("Acceleration", "4,999,999,999");
		content.Add(accelRateReadout);
		// Models travel from rest for timeAlreadyUnderway seconds at minimum acceleration, with a
		// speed cap of 149896229 m/s (half of 299792458), then converts the distance back to
		// light-years.
		startDistance = RelativisticVoyage.MetresToLightYears(RelativisticVoyage.GetDistanceAtTime(RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance), 0.0, RelativisticVoyage.GravityToMs2(Constants.minAcceleration), 149896229.0, Constants.timeAlreadyUnderway));
		// Same run as above, read as a fraction of 299792458 m/s; UpdateScreen multiplies it back
		// into m/s.
		startSpeed = RelativisticVoyage.GetSpeedAtTime(RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance), 0.0, RelativisticVoyage.GravityToMs2(Constants.minAcceleration), 149896229.0, Constants.timeAlreadyUnderway).SpeedFraction;
		RelativisticVoyage.Calculate(RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance - startDistance), 299792458.0 * startSpeed, RelativisticVoyage.GravityToMs2(Constants.minAcceleration), 149896229.0);
		cruiseETAReadout = new StatReadoutElement("Time until cruise", "4,999,999,999");
		content.Add(cruiseETAReadout);
		// alpha rises from 0 to 255 over 0.5 s and falls back; a loop count of -1 repeats this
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
		// For example, accelBonus 0.5 adds 0.02 to the minimum acceleration.
		double gravity = 0.04 * accelBonus + Constants.minAcceleration;
		// 0.30000001192092896 is the float 0.3 widened to double, so a maxSpeedBonus of 1 adds
		// about 0.3 to minSpeed.
		double maxSpeedFraction = 0.30000001192092896 * maxSpeedBonus + Constants.minSpeed;
		RelativisticVoyage.VoyageResult voyageResult = RelativisticVoyage.Calculate(RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance - startDistance), 299792458.0 * startSpeed, RelativisticVoyage.GravityToMs2(gravity), 299792458.0 * maxSpeedFraction);
		// Subtracts the game seconds already elapsed (currentTick / TICKS_PER_SECOND) from the
		// full acceleration phase of the remaining voyage.
		cruiseETAReadout.Value = Utils.formatSecondsAsTime(voyageResult.AccelDuration - PiperMain.p.game.world.data.currentTick / Constants.TICKS_PER_SECOND);
		accelRateReadout.Value = RelativisticVoyage.GravityToMs2(gravity).ToString("F4") + " m/s/s";
		Color lawnGreen = Color.lawnGreen;
		Color darkGreen = Color.darkGreen;
		Label accelWarning = doc.rootVisualElement.Q<Label>("accelWarning");
		// The label is lawn green while alpha is below 125 and dark green otherwise, so it
		// alternates as the tween swings up and down.
		accelWarning.style.color = new StyleColor((alpha < 125f) ? lawnGreen : darkGreen);
	}
}
