using System;
using System.Globalization;
using BravaFen;
using MvvmCross.Plugin.Visibility;
using MvvmCross.UI;

namespace SolsaVel.Core.Converters
{
    /// <summary>
    /// Shows the video control only when BravodexWarningToVideoConverter gives a non-empty file
    /// list for the same warning and parameter.
    /// </summary>
    public class BravodexWarningToVideoVisibilityConverter : MvxBaseVisibilityValueConverter<BravodexWarning>
    {
        private BravodexWarningToVideoConverter _videoConverter = new BravodexWarningToVideoConverter();
                
        protected override MvxVisibility Convert(BravodexWarning value, object parameter, CultureInfo culture)
        {
            var o = _videoConverter.Convert(value, typeof(BravodexWarning), parameter, culture);

            // A null result, meaning no video for this type, collapses the control.
            if (!(o is string[] s))
            {
                return MvxVisibility.Collapsed;
            }

            return s.Length > 0 ? MvxVisibility.Visible : MvxVisibility.Collapsed;
        }
    }
}
