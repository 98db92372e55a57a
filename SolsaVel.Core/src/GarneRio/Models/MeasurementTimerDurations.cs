/*
 * Holds three timer phase durations, green, yellow and red, fixed at construction.
 */
namespace SolsaVel.Core.GarneRio.Models;

public class MeasurementTimerDurations
{
	public MeasurementTimerDurations(TimeSpan greenDuration, TimeSpan yellowDuration, TimeSpan redDuration)
	{
		GreenDuration = greenDuration;
		YellowDuration = yellowDuration;
		RedDuration = redDuration;
	}

	public TimeSpan GreenDuration { get; }
	public TimeSpan YellowDuration { get; }
	public TimeSpan RedDuration { get; }
	/// <summary>
	/// The sum of all three phases, so 10 s + 5 s + 3 s gives 18 s.
	/// </summary>
	public TimeSpan TotalDuration => GreenDuration + YellowDuration + RedDuration;
}
