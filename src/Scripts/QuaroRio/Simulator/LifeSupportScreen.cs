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

	private double arrivalTimeStamp = 0.0;

	[Range(0f, 1f)]
	public float accelBonus;

	[Range(0f, 1f)]
	public float maxSpeedBonus;

	private double startDistance = 28.0325334400815;

	private double startSpeed = 0.486645512706169;

	protected override void BuildScreen(string screenName = "")
	{
		base.BuildScreen(screenName);
		VisualElement visualElement = doc.rootVisualElement.Q<VisualElement>("content");
		VisualElement visualElement2 = new VisualElement
		{
			name = "journey-plan"
		};
		visualElement.Add(visualElement2);
		VisualElement ele = new VisualElement
		{
			name = "prior"
		}.AddClass("phase");
		VisualElement ele2 = new VisualElement
		{
			name = "accel"
		}.AddClass("phase");
		VisualElement ele3 = new VisualElement
		{
			name = "cruise"
		}.AddClass("phase");
		VisualElement ele4 = new VisualElement
		{
			name = "decel"
		}.AddClass("phase");
		visualElement2.Add(ele);
		visualElement2.Add(ele2);
		visualElement2.Add(ele3);
		visualElement2.Add(ele4);
		startDistance = RelativisticVoyage.MetresToLightYears(RelativisticVoyage.GetDistanceAtTime(RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance), 0.0, RelativisticVoyage.GravityToMs2(Constants.minAcceleration), 149896229.0, Constants.timeAlreadyUnderway));
		startSpeed = RelativisticVoyage.GetSpeedAtTime(RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance), 0.0, RelativisticVoyage.GravityToMs2(Constants.minAcceleration), 149896229.0, Constants.timeAlreadyUnderway).SpeedFraction;
		RelativisticVoyage.VoyageResult voyageResult = RelativisticVoyage.Calculate(RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance - startDistance), 299792458.0 * startSpeed, RelativisticVoyage.GravityToMs2(Constants.minAcceleration), 149896229.0);
		double num = voyageResult.TimeUntilArrival + Constants.timeAlreadyUnderway;
		double num2 = Constants.timeAlreadyUnderway / num * 100.0;
		double num3 = voyageResult.AccelDuration / num * 100.0;
		double num4 = voyageResult.CruiseDuration / num * 100.0;
		double num5 = voyageResult.DecelDuration / num * 100.0;
		ele.style.width = new StyleLength(new Length((float)num2, LengthUnit.Percent));
		ele2.style.width = new StyleLength(new Length((float)num3, LengthUnit.Percent));
		ele3.style.width = new StyleLength(new Length((float)num4, LengthUnit.Percent));
		ele4.style.width = new StyleLength(new Length((float)num5, LengthUnit.Percent));
		shipTimeReadout = new StatReadoutElement("Remaining ship time", "4,999,999,999");
		visualElement.Add(shipTimeReadout);
		arrivalTimeReadout = new StatReadoutElement("Time until arrival", "4,999,999,999");
		visualElement.Add(arrivalTimeReadout);
		arrivalTimeStamp = shipLaunchTime + voyageResult.ShipElapsedTime;
	}

	protected override void UpdateScreen()
	{
		base.UpdateScreen();
		double num = 0.04 * accelBonus + Constants.minAcceleration;
		double num2 = 0.30000001192092896 * maxSpeedBonus + Constants.minSpeed;
		RelativisticVoyage.VoyageResult voyageResult = RelativisticVoyage.Calculate(RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance - startDistance), 299792458.0 * startSpeed, RelativisticVoyage.GravityToMs2(num), 299792458.0 * num2);
		arrivalTimeStamp = shipLaunchTime + Constants.timeAlreadyUnderway + voyageResult.TimeUntilArrival;
		double num3 = voyageResult.TimeUntilArrival + Constants.timeAlreadyUnderway;
		double num4 = Constants.timeAlreadyUnderway / num3 * 100.0;
		double num5 = voyageResult.AccelDuration / num3 * 100.0;
		double num6 = voyageResult.CruiseDuration / num3 * 100.0;
		double width = voyageResult.DecelDuration / num3 * 100.0;
		doc.rootVisualElement.Q<VisualElement>("prior").style.width = new StyleLength(new Length((float)num4, LengthUnit.Percent));
		doc.rootVisualElement.Q<VisualElement>("accel").style.width = new StyleLength(new Length((float)num5, LengthUnit.Percent));
		doc.rootVisualElement.Q<VisualElement>("cruise").style.width = new StyleLength(new Length((float)num6, LengthUnit.Percent));
		doc.rootVisualElement.Q<VisualElement>("decel").style.width = new StyleLength(new Length((float)width, LengthUnit.Percent));
		arrivalTimeReadout.Value = Utils.formatSecondsAsTime(arrivalTimeStamp - currentTime - Constants.timeAlreadyUnderway);
		shipTimeReadout.Value = Utils.formatSecondsAsTime(voyageResult.ShipElapsedTime - Constants.timeAlreadyUnderway - PiperMain.p.game.world.data.currentTick / Constants.TICKS_PER_SECOND);
	}
}
