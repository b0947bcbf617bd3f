/*
 * Draws a four-segment journey bar (time already underway, acceleration, cruise, deceleration)
 * together with readouts for remaining ship time and time until arrival. BuildScreen models
 * timeAlreadyUnderway of travel from rest at minimum acceleration to derive the starting distance
 * and speed, then sizes the segments from the voyage left after that point. UpdateScreen reruns
 * the voyage model on every refresh with accelBonus and maxSpeedBonus applied, resizes the
 * segments by name and refreshes both readouts, which only exist once BuildScreen has run.
 */
using System;
using PiperPayloadScriptMod;
using PiperPayloadScriptMod.UIToolkit;
using UnityEngine;
using UnityEngine.UIElements;

namespace PiperPayloadScriptMod;

public class LifeSupportScreen : ScreenController
{
	private StatReadoutElement shipTimeReadout;

	private StatReadoutElement arrivalTimeReadout;

	/// <summary>
	/// Absolute arrival time on the clock used by shipLaunchTime and currentTime; rewritten on
	/// every refresh.
	/// </summary>
	private double arrivalTimeStamp = 0.0;

	[Range(0f, 1f)]
	public float accelBonus;

	[Range(0f, 1f)]
	public float maxSpeedBonus;

	/// <summary>
	/// Light-years covered before the remaining voyage starts; replaced in BuildScreen before
	/// UpdateScreen reads it.
	/// </summary>
	private double startDistance = 28.0325334400815;

	private double startSpeed = 0.486645512706169;

	protected override void BuildScreen(string screenName = "")
	{
		// Forwards the caller's screenName unchanged to the base screen.
		base.BuildScreen(screenName);
		VisualElement content = doc.rootVisualElement.Q<VisualElement>("content");
		// Holds the phase segments in order (prior, accel, cruise, decel); each one gets a
		// percentage width below.
		VisualElement journeyPlan = new VisualElement
		{
			name = "journey-plan"
		};
		content.Add(journeyPlan);
		VisualElement priorPhase = new VisualElement
		{
			name = "prior"
		}.AddClass("phase");
		VisualElement accelPhase = new VisualElement
		{
			name = "accel"
		}.AddClass("phase");
		VisualElement cruisePhase = new VisualElement
		{
			name = "cruise"
		}.AddClass("phase");
		VisualElement decelPhase = new VisualElement
		{
			name = "decel"
		}.AddClass("phase");
		journeyPlan.Add(priorPhase);
		journeyPlan.Add(accelPhase);
		journeyPlan.Add(cruisePhase);
		journeyPlan.Add(decelPhase);
		// Models travel from rest for timeAlreadyUnderway seconds at minimum acceleration, with a
		// speed cap of 149896229 m/s (half of 299792458), then converts the distance back to
		// light-years.
		startDistance = RelativisticVoyage.MetresToLightYears(RelativisticVoyage.GetDistanceAtTime(RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance), 0.0, RelativisticVoyage.GravityToMs2(Constants.minAcceleration), 149896229.0, Constants.timeAlreadyUnderway));
		// Same run, read as a fraction of 299792458 m/s for later conversion back into m/s.
		startSpeed = RelativisticVoyage.GetSpeedAtTime(RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance), 0.0, RelativisticVoyage.GravityToMs2(Constants.minAcceleration), 149896229.0, Constants.timeAlreadyUnderway).SpeedFraction;
		// The remaining voyage covers the original distance minus what is already covered,
		// starting at the derived speed.
		RelativisticVoyage.VoyageResult voyageResult = RelativisticVoyage.Calculate(RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance - startDistance), 299792458.0 * startSpeed, RelativisticVoyage.GravityToMs2(Constants.minAcceleration), 149896229.0);
		// Widths are shares of the whole trip. For example, 50 s underway plus 150 s until arrival
		// gives a total of 200 s, so the prior segment is 25%.
		double totalTime = voyageResult.TimeUntilArrival + Constants.timeAlreadyUnderway;
		double priorPercent = Constants.timeAlreadyUnderway / totalTime * 100.0;
		double accelPercent = voyageResult.AccelDuration / totalTime * 100.0;
		double cruisePercent = voyageResult.CruiseDuration / totalTime * 100.0;
		double decelPercent = voyageResult.DecelDuration / totalTime * 100.0;
		priorPhase.style.width = new StyleLength(new Length((float)priorPercent, LengthUnit.Percent));
		accelPhase.style.width = new StyleLength(new Length((float)accelPercent, LengthUnit.Percent));
		cruisePhase.style.width = new StyleLength(new Length((float)cruisePercent, LengthUnit.Percent));
		decelPhase.style.width = new StyleLength(new Length((float)decelPercent, LengthUnit.Percent));
		shipTimeReadout = new StatReadoutElement("Remaining ship time", "4,999,999,999");
		content.Add(shipTimeReadout);
		arrivalTimeReadout = new StatReadoutElement("Time until arrival", "4,999,999,999");
		content.Add(arrivalTimeReadout);
		// Starting arrival time; UpdateScreen replaces it on each refresh with a different sum.
		arrivalTimeStamp = shipLaunchTime + voyageResult.ShipElapsedTime;
	}

	protected override void UpdateScreen()
	{
		base.UpdateScreen();
		// accelBonus from 0 to 1 adds up to 0.04; for example, 0.75 adds 0.03 to minAcceleration.
		double accelG = 0.04 * accelBonus + Constants.minAcceleration;
		// 0.30000001192092896 is the float 0.3 widened to double, so the bonus adds up to about
		// 0.3 to minSpeed.
		double maxSpeedFraction = 0.30000001192092896 * maxSpeedBonus + Constants.minSpeed;
		RelativisticVoyage.VoyageResult voyageResult = RelativisticVoyage.Calculate(RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance - startDistance), 299792458.0 * startSpeed, RelativisticVoyage.GravityToMs2(accelG), 299792458.0 * maxSpeedFraction);
		arrivalTimeStamp = shipLaunchTime + Constants.timeAlreadyUnderway + voyageResult.TimeUntilArrival;
		double totalTime = voyageResult.TimeUntilArrival + Constants.timeAlreadyUnderway;
		double priorPercent = Constants.timeAlreadyUnderway / totalTime * 100.0;
		double accelPercent = voyageResult.AccelDuration / totalTime * 100.0;
		double cruisePercent = voyageResult.CruiseDuration / totalTime * 100.0;
		double decelPercent = voyageResult.DecelDuration / totalTime * 100.0;
		// Segments are re-queried by name on each refresh, so those names must not collide with
		// other elements in the document.
		doc.rootVisualElement.Q<VisualElement>("prior").style.width = new StyleLength(new Length((float)priorPercent, LengthUnit.Percent));
		doc.rootVisualElement.Q<VisualElement>("accel").style.width = new StyleLength(new Length((float)accelPercent, LengthUnit.Percent));
		doc.rootVisualElement.Q<VisualElement>("cruise").style.width = new StyleLength(new Length((float)cruisePercent, LengthUnit.Percent));
		doc.rootVisualElement.Q<VisualElement>("decel").style.width = new StyleLength(new Length((float)decelPercent, LengthUnit.Percent));
		// Substituting arrivalTimeStamp leaves shipLaunchTime + TimeUntilArrival - currentTime.
		arrivalTimeReadout.Value = Utils.formatSecondsAsTime(arrivalTimeStamp - currentTime - Constants.timeAlreadyUnderway);
		// Subtracts both the time already underway and the game seconds elapsed (currentTick /
		// TICKS_PER_SECOND) from the ship's elapsed time.
		shipTimeReadout.Value = Utils.formatSecondsAsTime(voyageResult.ShipElapsedTime - Constants.timeAlreadyUnderway - PiperMain.p.game.world.data.currentTick / Constants.TICKS_PER_SECOND);
	}
}
