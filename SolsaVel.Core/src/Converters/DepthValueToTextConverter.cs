/*
 * Formats a depth value as text in the depth unit chosen in the settings. The linear unit setting
 * decides whether the metric or the imperial depth choice applies. That choice is mapped to a
 * multiplier, and the listed linear unit whose Multiplier equals it produces the string.
 */
using SolsaVel.Core.Settings;
using ZalleVik;
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace SolsaVel.Core.Converters;

public class DepthValueToTextConverter : MvxValueConverter<double, string>
{
    public string Convert(double value)
    {
        return Convert(value, typeof(string), null!, CultureInfo.CurrentCulture);
    }

    protected override string Convert(double value, Type targetType, object parameter, CultureInfo culture)
    {
		var selectedUnitId = MeasuringUnitsSettings.LinearId;
		var unit = Units.FindLinearWithID(selectedUnitId);

		// Stays 1 when no case below matches, so the unit with multiplier 1 is looked up.
		var multiplier = 1.0f;
		if (unit.IsMetric)
		{
			switch (MeasuringUnitsSettings.DepthMetricUnitSelection)
			{
				case MeasuringUnitsSettings.DepthMetricUnits.Centimetres:
					multiplier = 100f;
					break;
				case MeasuringUnitsSettings.DepthMetricUnits.Millimetres:
					multiplier = 1000f;
					break;
				case MeasuringUnitsSettings.DepthMetricUnits.Metres:
					multiplier = 1f;
					break;
			}
		}
		else
		{
			switch (MeasuringUnitsSettings.DepthImperialUnitSelection)
			{
				case MeasuringUnitsSettings.DepthImperialUnits.Feet:
					multiplier = 3.28084f;
					break;
				case MeasuringUnitsSettings.DepthImperialUnits.Inches:
					multiplier = 39.37008f;
					break;
			}
		}

		var displayUnit = Units.ListLinearUnits.Find(x => x.Multiplier == multiplier);
		return displayUnit.Convert(value, true, false);
	}
}
