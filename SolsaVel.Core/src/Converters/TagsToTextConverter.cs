/*
 * Builds one comma-separated line from a tag collection, or a placeholder key for null or empty
 * input. Custom tags come first under their own names. The other tags follow after their names
 * pass through the measurement-mode name converter, and each group is sorted on its own.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SolsaVel.Core.Database.Models;
using MvvmCross.Converters;

namespace SolsaVel.Core.Converters
{
    public class TagsToTextConverter : MvxValueConverter<IEnumerable<Tag>, string>
    {
        /// <summary>
        /// One converter instance is reused for every non-custom tag name.
        /// </summary>
        private MeasurementModeStringToNameConverter _modeTextConverter = new MeasurementModeStringToNameConverter();
        protected override string Convert(IEnumerable<Tag> value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Count() enumerates the whole sequence before the two filtered passes below enumerate
            // it again.
            if (value == null || (value != null && value.Count() == 0))
                return "_Tags_None";

            List<string> names = new List<string>();

            names.AddRange(
            (
                value
                .Where(x => x.IsCustom)
                .Select(x => x.Name)
                .OrderBy(x => x)
            ));
            // Sorting happens after conversion, so this group is ordered by the displayed text,
            // and a custom "Zed" still precedes any converted name.
            names.AddRange(
            (
                value
                .Where(x => !x.IsCustom)
                .Select(x => _modeTextConverter.Convert(x.Name, typeof(string), parameter, culture) as string)
                .OrderBy(x => x)
            ));

            return string.Join(", ", names);
        }

    }
}
