/*
 * Turns a sequence of selectable tags into display text. It joins the names of the selected tags,
 * sorted, with commas, and returns a placeholder key when the input is null or nothing is
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SolsaVel.Core.ViewModels.Measurement.Models;
using MvvmCross.Converters;

namespace SolsaVel.Core.Converters
{
    public class SelectableTagsToSelectedTextConverter : MvxValueConverter<IEnumerable<SelectableTag>, string>
    {
        protected override string Convert(IEnumerable<SelectableTag> value, Type targetType, object parameter,
            CultureInfo culture)
        {
            if (value == null)
                return "_Tags_None_Selected";

            // Where is lazy, so Count and Select below each enumerate the source again.
            var selectedValues = value?.Where(x => x.IsSelected);
            if (selectedValues != null && selectedValues?.Count() == 0)
                return "_Tags_None_Selected";

            // For example, selected names "b" and "a" give "a, b".
            return string.Join(", ",
                (
                    selectedValues.Select(x => x.Name).OrderBy(x => x)
                ));
        }
    }
}
