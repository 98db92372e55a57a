/*
 * Maps tolerance presets to radius figures and converts lengths to metres.
 * RadiusSizeToConvertedFloat returns a number in the display unit (centimetres for Metres, inches
 * for Feet), and CalculateRadius turns that number into metres. The plain conversions use fixed
 * factors of 3.281 feet and 39.37 inches per metre.
 */
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.Settings;

namespace SolsaVel.Core.ViewModels.Measurement.SettingOut;

/// <summary>
/// Extensions on top of MeasuringUnitsSettings
/// </summary>
public static class SettingOutConversionHelper
{
	#region Constants

	/// <summary>
	/// None and unrecognised presets fall back to the Default values, which equal the Medium ones.
	/// </summary>
	public const float DefaultMetricRadius = 5.0f;

	public const float SmallMetricRadius = 2.5f;

	public const float MediumMetricRadius = 5.0f;

	public const float LargeMetricRadius = 10.0f;

	public const float DefaultImperialRadius = 2.0f;

	public const float SmallImperialRadius = 1.0f;

	public const float MediumImperialRadius = 2.0f;

	public const float LargeImperialRadius = 4.0f;

	#endregion

	#region Conversions

	public static float MetersToFeet(float meters) => meters * 3.281f;
	public static float FeetToMeters(float feet) => feet / 3.281f;
	public static float InchesToMeters(float inches) => inches / 39.37f;
	public static float CentimetersToMeters(float cm) => cm / 100f;

	#endregion

	#region Radius

	public static float RadiusSizeToConvertedFloat(RadiusSize size, MeasuringUnitsSettings.SettingOutUnits unit)
	{
		// Any unit other than Metres is treated as imperial.
		bool metric = unit == MeasuringUnitsSettings.SettingOutUnits.Metres;
		return size switch
		{
			RadiusSize.None => metric ? DefaultMetricRadius : DefaultImperialRadius,
			RadiusSize.Small => metric ? SmallMetricRadius : SmallImperialRadius,
			RadiusSize.Medium => metric ? MediumMetricRadius : MediumImperialRadius,
			RadiusSize.Large => metric ? LargeMetricRadius : LargeImperialRadius,
			_ => metric ? DefaultMetricRadius : DefaultImperialRadius,
		};
	}

	/// <summary>
	/// Example: Medium in Metres gives 5 cm, which is 0.05 m; Medium in Feet gives 2 inches, which
	/// is 2 / 39.37 ≈ 0.0508 m.
	/// </summary>
	public static float CalculateRadius(RadiusSize radiusSizePreset, MeasuringUnitsSettings.SettingOutUnits unit) 
	{
		float radius = RadiusSizeToConvertedFloat(radiusSizePreset, unit);

		// convert from centimetres to metres if metric, else convert from inches to metres
		return unit == MeasuringUnitsSettings.SettingOutUnits.Metres
			? CentimetersToMeters(radius) : InchesToMeters(radius);
	}

	#endregion
}
