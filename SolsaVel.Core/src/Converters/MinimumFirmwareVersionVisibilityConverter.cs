/*
 * Shows a view only when a firmware version string is at least the minimum version given as the
 * converter parameter, comparing the two with IsGreaterThanOrEqualTo.
 */
using SolsaVel.Core.Utilities;
using MvvmCross.Plugin.Visibility;
using MvvmCross.UI;
using System;
using System.Globalization;

namespace SolsaVel.Core.Converters
{
    public class MinimumFirmwareVersionVisibilityConverter : MvxBaseVisibilityValueConverter<string>
    {
        public MinimumFirmwareVersionVisibilityConverter()
        {
        }

        protected override MvxVisibility Convert(string value, object parameter, CultureInfo culture)
        {
            // Blank input or the literal "..." collapses the view, and so does a parameter that is
            // not a string.
            if (!string.IsNullOrWhiteSpace(value) && value != "...")
            {
                if (parameter is string minimumFirmwareVersionString)
                {
                    return value.IsGreaterThanOrEqualTo(minimumFirmwareVersionString) ? MvxVisibility.Visible : MvxVisibility.Collapsed;
                }
            }

            return MvxVisibility.Collapsed;
        }
    }
}
