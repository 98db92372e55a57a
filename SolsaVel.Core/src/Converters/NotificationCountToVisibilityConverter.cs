/*
 * Shows the notification badge only for a positive count; zero and negative counts collapse it.
 */
using System;
using System.Globalization;
using MvvmCross.Plugin.Visibility;
using MvvmCross.UI;

namespace SolsaVel.Core.Converters
{
    public class NotificationCountToVisibilityConverter : MvxBaseVisibilityValueConverter<int>
    {
        protected override MvxVisibility Convert(int value, object parameter, CultureInfo culture)
        {
            return value > 0 ? MvxVisibility.Visible : MvxVisibility.Collapsed;
        }
    }
}
