/*
 * Visibility converter that shows a view only when the bound collection is null or empty, for
 * example as an empty-state placeholder.
 */
using System;
using System.Collections;
using System.Globalization;
using MvvmCross.Plugin.Visibility;
using MvvmCross.UI;

namespace SolsaVel.Core.Converters
{
    public class IsNotNullOrEmptyInvertedVisibilityConverter : MvxBaseVisibilityValueConverter<ICollection>
    {
        /// <summary>
        /// Null is treated like an empty collection, so it also gives Visible.
        /// </summary>
        protected override MvxVisibility Convert(ICollection value, object parameter, CultureInfo culture) => 
            value != null && value.Count > 0 ? MvxVisibility.Collapsed : MvxVisibility.Visible;
    }
}
