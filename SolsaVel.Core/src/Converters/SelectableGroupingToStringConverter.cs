/*
 * Shows the name of the selected grouping, or the none-selected text when there is no usable name.
 */
using SolsaVel.Core.Strings;
using System;
using System.Globalization;
using SolsaVel.Core.ViewModels.Measurement.Models;
using MvvmCross.Converters;

namespace SolsaVel.Core.Converters
{
    public class SelectableGroupingToStringConverter : MvxValueConverter<SelectableGrouping, string>
    {
        protected override string Convert(SelectableGrouping value, Type targetType, object parameter, CultureInfo culture)
        {
            // The null-conditional chain covers a null value, a null Grouping, and a null or empty
            // Name; each of these gives Grouping_None_Selected.
            if (String.IsNullOrEmpty(value?.Grouping?.Name))
            {
                return Localisation.Grouping_None_Selected;
            }

            return value?.Grouping?.Name;
        }
    }
}
