using System;
using System.Globalization;
using MvvmCross.Converters;
using ZalleVik;
using static SolsaVel.Core.Settings.MeasuringUnitsSettings;

namespace SolsaVel.Core.Converters
{
    /// <summary>
    /// Depth unit choice to its unit symbol, found by the same multipliers DepthValueToTextConverter uses.
    /// </summary>
    public class DepthUnitToTextConverter : MvxValueConverter<Enum, string>
    {
        public string Convert(Enum value) => Convert(value, typeof(string), null, CultureInfo.CurrentCulture);

        protected override string Convert(Enum value, Type targetType, object parameter, CultureInfo culture)
        {
            var multiplier = value switch
            {
                DepthMetricUnits.Centimetres => 100f,
                DepthMetricUnits.Millimetres => 1000f,
                DepthImperialUnits.Feet => Units.ConvertToFeet,
                DepthImperialUnits.Inches => Units.ConvertToInch,
                _ => 1f
            };
            return Units.ListLinearUnits.Find(x => x.Multiplier == multiplier)?.Display;
        }
    }
}
