/*
 * Shows an element only when the bound enum value equals the converter parameter, which must be
 * that enum value itself, and collapses it otherwise.
 */
using MvvmCross.Converters;
using MvvmCross.Plugin.Visibility;
using MvvmCross.UI;
using System;
using System.Globalization;

namespace SolsaVel.Core.Converters
{
	public class EnumCompareToVisibilityConverter : MvxBaseVisibilityValueConverter<Enum>
	{
        protected override MvxVisibility Convert(Enum value, object parameter, CultureInfo culture)
        {
            return value.Equals(parameter) ? MvxVisibility.Visible : MvxVisibility.Collapsed;
        }
    }
}
