using System;

/// <summary>
/// The ship's voyage: accelerate at a constant proper acceleration up to a cruise speed, cruise, then decelerate
/// at the same rate to rest at the destination. Special relativity: a phase of constant proper acceleration a
/// changes the rapidity phi linearly with ship (proper) time, tau = c/a * dphi; the coordinate time is
/// c/a * d(sinh phi) and the distance c^2/a * d(cosh phi). Speeds in m/s, distances in metres, times in seconds.
/// </summary>
public static class RelativisticVoyage
{
	const double SpeedOfLight = 299792458.0;
	const double MetresPerLightYear = 9.4607304725808e15;
	const double StandardGravity = 9.80665;

	public struct VoyageResult
	{
		// Coordinate (outside observer) durations of the phases; they add up to TimeUntilArrival.
		public double AccelDuration;
		public double CruiseDuration;
		public double DecelDuration;
		public double TimeUntilArrival;
		// Time that passes aboard the ship over the whole voyage.
		public double ShipElapsedTime;
	}

	public struct VoyageSpeed
	{
		public double SpeedFraction;
	}

	public static double LightYearsToMetres(double ly) => ly * MetresPerLightYear;

	public static double MetresToLightYears(double m) => m / MetresPerLightYear;

	public static double GravityToMs2(double g) => g * StandardGravity;

	/// <summary>
	/// The plan of a voyage: start rapidity, cruise (peak) rapidity, and the distances of the three phases.
	/// </summary>
	struct Plan
	{
		public double accel;
		public double phi0, phiCruise;
		public double accelDist, cruiseDist, decelDist;
		public double accelTime, cruiseTime, decelTime;
		public double accelShipTime, cruiseShipTime, decelShipTime;
	}

	static double rapidity(double v)
	{
		// Beta is clamped just under 1 because atanh(1) is infinite. Negative speeds count as 0.
		var beta = Math.Clamp(v / SpeedOfLight, 0.0, 1.0 - 1e-15);
		return Math.Atanh(beta);
	}

	static Plan makePlan(double totalDist_m, double v0_ms, double accel_ms2, double vmax_ms)
	{
		SUtil.ReleaseAssert(accel_ms2 > 0);
		var c = SpeedOfLight;
		var p = new Plan();
		p.accel = accel_ms2;
		p.phi0 = rapidity(v0_ms);
		// The cruise rapidity is never below the start rapidity. A ship already faster than vmax
		// keeps its speed, and its acceleration phase has zero length.
		p.phiCruise = Math.Max(p.phi0, rapidity(vmax_ms));

		// At 1 g, c^2/a is about 9.16e15 m (about 0.97 light years), and c/a is about 3.06e7 s
		// (about 0.97 years).
		var lengthScale = c * c / accel_ms2;
		var accelDist = lengthScale * (Math.Cosh(p.phiCruise) - Math.Cosh(p.phi0));
		// Deceleration always ends at rest, so it runs from phiCruise down to rapidity 0.
		var decelDist = lengthScale * (Math.Cosh(p.phiCruise) - 1.0);
		if (accelDist + decelDist > totalDist_m)
		{
			// Too short to reach the cruise speed: turn round at the peak rapidity that covers the distance exactly.
			var coshPeak = (totalDist_m / lengthScale + Math.Cosh(p.phi0) + 1.0) / 2.0;
			// Max(1, ...) keeps acosh in its domain. The peak never drops below the start
			// rapidity.
			p.phiCruise = Math.Max(p.phi0, Math.Acosh(Math.Max(1.0, coshPeak)));
			accelDist = lengthScale * (Math.Cosh(p.phiCruise) - Math.Cosh(p.phi0));
			decelDist = lengthScale * (Math.Cosh(p.phiCruise) - 1.0);
		}
		p.accelDist = accelDist;
		p.decelDist = decelDist;
		// Clamped so that rounding never gives a negative cruise distance.
		p.cruiseDist = Math.Max(0.0, totalDist_m - accelDist - decelDist);

		var timeScale = c / accel_ms2;
		p.accelTime = timeScale * (Math.Sinh(p.phiCruise) - Math.Sinh(p.phi0));
		p.decelTime = timeScale * Math.Sinh(p.phiCruise);
		var cruiseSpeed = c * Math.Tanh(p.phiCruise);
		// Without a cruise phase the cruise speed can be 0, so no division is made.
		p.cruiseTime = p.cruiseDist > 0 ? p.cruiseDist / cruiseSpeed : 0.0;

		p.accelShipTime = timeScale * (p.phiCruise - p.phi0);
		p.decelShipTime = timeScale * p.phiCruise;
		// While cruising, ship time runs slower by gamma = cosh(phiCruise).
		p.cruiseShipTime = p.cruiseTime / Math.Cosh(p.phiCruise);
		return p;
	}

	/// <summary>
	/// Rapidity and distance covered at coordinate time t_s after the start.
	/// </summary>
	static void stateAtTime(in Plan p, double t_s, out double phi, out double dist)
	{
		var c = SpeedOfLight;
		var timeScale = c / p.accel;
		var lengthScale = c * c / p.accel;
		// Negative times count as the start.
		t_s = Math.Max(0.0, t_s);
		if (t_s <= p.accelTime)
		{
			// Inverts t = timeScale * (sinh phi - sinh phi0).
			phi = Math.Asinh(Math.Sinh(p.phi0) + t_s / timeScale);
			dist = lengthScale * (Math.Cosh(phi) - Math.Cosh(p.phi0));
		}
		else if (t_s <= p.accelTime + p.cruiseTime)
		{
			phi = p.phiCruise;
			dist = p.accelDist + c * Math.Tanh(p.phiCruise) * (t_s - p.accelTime);
		}
		else if (t_s <= p.accelTime + p.cruiseTime + p.decelTime)
		{
			var td = t_s - p.accelTime - p.cruiseTime;
			// Max(0, ...) keeps rounding from giving a negative rapidity at the end of braking.
			phi = Math.Asinh(Math.Max(0.0, Math.Sinh(p.phiCruise) - td / timeScale));
			dist = p.accelDist + p.cruiseDist + lengthScale * (Math.Cosh(p.phiCruise) - Math.Cosh(phi));
		}
		else
		{
			// After arrival the ship is at rest at the full distance.
			phi = 0.0;
			dist = p.accelDist + p.cruiseDist + p.decelDist;
		}
	}

	public static double GetDistanceAtTime(double totalDist_m, double v0_ms, double accel_ms2, double vmax_ms, double t_s)
	{
		var plan = makePlan(totalDist_m, v0_ms, accel_ms2, vmax_ms);
		stateAtTime(plan, t_s, out _, out var dist);
		return dist;
	}

	public static VoyageSpeed GetSpeedAtTime(double totalDist_m, double v0_ms, double accel_ms2, double vmax_ms, double t_s)
	{
		var plan = makePlan(totalDist_m, v0_ms, accel_ms2, vmax_ms);
		stateAtTime(plan, t_s, out var phi, out _);
		// v/c = tanh(phi).
		return new VoyageSpeed { SpeedFraction = Math.Tanh(phi) };
	}

	public static VoyageResult Calculate(double dist_m, double v0_ms, double accel_ms2, double vmax_ms)
	{
		var plan = makePlan(dist_m, v0_ms, accel_ms2, vmax_ms);
		return new VoyageResult
		{
			AccelDuration = plan.accelTime,
			CruiseDuration = plan.cruiseTime,
			DecelDuration = plan.decelTime,
			TimeUntilArrival = plan.accelTime + plan.cruiseTime + plan.decelTime,
			ShipElapsedTime = plan.accelShipTime + plan.cruiseShipTime + plan.decelShipTime,
		};
	}
}
