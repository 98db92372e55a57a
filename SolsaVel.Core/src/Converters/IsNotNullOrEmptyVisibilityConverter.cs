/*
 * Visibility converter that shows a view only when the bound collection has at least one item, and
 * collapses it when the collection is null or empty.
 */
using System;
using System.Collections;
using System.Globalization;
using MvvmCross.Plugin.Visibility;
using MvvmCross.UI;

namespace SolsaVel.Core.Converters
{
    public class IsNotNullOrEmptyVisibilityConverter : MvxBaseVisibilityValueConverter<ICollection>
    {
        protected override MvxVisibility Convert(ICollection value, object parameter, CultureInfo culture) => 
            value != null && value.Count > 0 ? MvxVisibility.Visible : MvxVisibility.Collapsed;
    }
}
