/*
 * Shows two voyage countdowns: remaining ship time and time until cryogenic failure. BuildScreen
 * works out where a ship at minimum acceleration would be after timeAlreadyUnderway, storing that
 * distance in light years and its speed as a fraction of light speed. Each UpdateScreen recomputes
 * the rest of the trip from that point with the bonus-adjusted drive. Both countdowns subtract the
 * world's elapsed seconds, taken from the current tick.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UIElements;

public class CryoFailureScreen : ScreenController
{
    private StatReadoutElement shipTimeReadout;
    private StatReadoutElement cryoFailureReadout;

    [Range(0f, 1f)]
    public float accelBonus;

    [Range(0f, 1f)]
    public float maxSpeedBonus;

    // Drive parameters captured by BuildScreen and reused in UpdateScreen.
    private double startDistance = 28.0325334400815;
    private double startSpeed = 0.486645512706169;

    protected override void BuildScreen(string screenName = "")
    {
        base.BuildScreen("cryo.status");
        var root = doc.rootVisualElement.Q<VisualElement>("content");

        // The speed cap passed here is 1.49896229e+08 m/s, half of the 299792458 m/s used in
        // UpdateScreen.
        startDistance = RelativisticVoyage.MetresToLightYears(RelativisticVoyage.GetDistanceAtTime(
            RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance),
            0.0,
            RelativisticVoyage.GravityToMs2(Constants.minAcceleration),
            1.49896229e+08,
            Constants.timeAlreadyUnderway
        ));
        startSpeed = RelativisticVoyage.GetSpeedAtTime(
            RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance),
            0.0,
            RelativisticVoyage.GravityToMs2(Constants.minAcceleration),
            1.49896229e+08,
            Constants.timeAlreadyUnderway
        ).SpeedFraction;

        shipTimeReadout = new StatReadoutElement("Remaining ship time", "4,999,999,999");
        root.Add(shipTimeReadout);

        cryoFailureReadout = new StatReadoutElement("Time until cryogenic failure", "4,999,999,999");
        cryoFailureReadout.SetState(StatReadoutState.Warning);
        root.Add(cryoFailureReadout);
    }

    protected override void UpdateScreen()
    {
        base.UpdateScreen();

        // Bonuses scale linearly: an accelBonus of 0.5 adds 0.02 g to minAcceleration, and a
        // maxSpeedBonus of 0.5 adds about 0.15 to minSpeed.
        double gravity = 0.04 * accelBonus + Constants.minAcceleration;
        double maxSpeedFraction = 0.3f * (double)maxSpeedBonus + Constants.minSpeed;
        var voyage = RelativisticVoyage.Calculate(
            RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance - startDistance),
            299792458.0 * startSpeed,
            RelativisticVoyage.GravityToMs2(gravity),
            299792458.0 * maxSpeedFraction
        );
        var elapsedSeconds = PiperMain.p.game.world.data.currentTick / Constants.TICKS_PER_SECOND;
        // The voyage's total ship time, less the time already underway and the time elapsed in
        // game.
        shipTimeReadout.Value = Utils.formatSecondsAsTime(voyage.ShipElapsedTime - Constants.timeAlreadyUnderway - elapsedSeconds);
        double cryoFailureSeconds = Constants.cryoFailureDuration - elapsedSeconds;
        cryoFailureReadout.Value = Utils.formatSecondsAsTime(cryoFailureSeconds);
    }
}
