/*
 * Builds the created and modified date text for a load-list entry. A bool parameter switches
 * between two-line output and single-line output. In two-line mode the result always holds one
 * newline, so rows keep the same height even when a date is missing.
 */
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Services.Models.FileService;
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace SolsaVel.Core.Converters
{
    public class GroupingLoadItemToDateStringConverter : MvxValueConverter<GroupingLoadItem, string>
    {
        protected override string Convert(GroupingLoadItem value, Type targetType, object parameter, CultureInfo culture)
        {
            // "as bool?" accepts a boxed bool; any other parameter, null included, means
            // single-line.
            var multiLine = parameter as bool? ?? false;
            // A null entry or an autosave grouping shows no dates, only the placeholder that keeps
            // the line count.
            if( value == null || value.Grouping?.IsAutosaveGrouping == true) 
                return multiLine ? "\n" : " ";
            var dateTimeFormatInfo = culture?.DateTimeFormat;

            // Both texts are built up front with GetValueOrDefault, but a text is only returned
            // when its date actually has a value, so a default date never reaches the screen.
            var sinceCreated = value.CreatedAt.GetValueOrDefault().GetTimeSinceDateReplacement(dateTimeFormatInfo);
            var sinceLastModified = value.LastModified.GetValueOrDefault().GetTimeSinceDateReplacement(dateTimeFormatInfo);

            var modifiedString = Strings.Localisation.Load_Measurement_Date_Modified + " " + sinceLastModified;
            var createdString = Strings.Localisation.Load_Measurement_Date_Created + " " + sinceCreated;
            // Decision table: no dates gives a blank; only modified gives modified then a newline;
            // created but not modified, or never modified, gives a newline then created; both give
            // "modified\ncreated" in two-line mode, or only the modified text in single-line mode.
            if (!value.CreatedAt.HasValue)
                if (!value.LastModified.HasValue)
                    return multiLine ? "\n" : " ";
                else
                    return multiLine?modifiedString + "\n":modifiedString;
            else if(!value.LastModified.HasValue || !value.HasBeenModified) 
                return multiLine?"\n" + createdString:createdString;
            else
                return multiLine?modifiedString + "\n" + createdString:
                modifiedString;
        }
    }
}
