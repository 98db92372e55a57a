/*
 * Turns a double-tap sensitivity level into its localised label for display; Unknown and any
 * unlisted value show as an ellipsis.
 */
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Strings;
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace SolsaVel.Core.Converters;

public class DoubleTapToStringConverter : MvxValueConverter<DoubleTapLevel, string>
{
    /// <summary>
    /// Lets code call the conversion directly with the current culture; the conversion ignores the
    /// parameter.
    /// </summary>
    public string Convert(DoubleTapLevel level)
    {
        return Convert(level, typeof(string), null!, CultureInfo.CurrentCulture);
    }

    protected override string Convert(DoubleTapLevel value, Type targetType, object parameter, CultureInfo culture)
    {
		switch (value)
		{
			case DoubleTapLevel.Low:
				return Localisation.Double_Tap_Low;
			case DoubleTapLevel.Medium:
				return Localisation.Double_Tap_Medium;
			case DoubleTapLevel.High:
				return Localisation.Double_Tap_High;
			case DoubleTapLevel.Unknown:
			default:
				return "...";
		}
	}
}
