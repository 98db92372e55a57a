/*
 * Formats a warning's level into the localised level format string: Warning maps to level name 1,
 * Error to 2, Tip to 3, and any other level to the no-level name.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using SolsaVel.Core.Strings;
using BravaFen;

namespace SolsaVel.Core.Converters;

public class BravodexWarningToLevelFormatConverter : MvxValueConverter<BravodexWarning, string>
{
    protected override string Convert(BravodexWarning value, Type targetType, object parameter, CultureInfo culture)
    {
        // Every branch uses the same format string, so only the inserted level name differs.
        return value.Level switch
        {
            BravodexWarning.WarningLevel.Tip => string.Format(Localisation.Warning_Detail_Level_Format, Localisation.WarningLevel3),
            BravodexWarning.WarningLevel.Error => string.Format(Localisation.Warning_Detail_Level_Format, Localisation.WarningLevel2),
            BravodexWarning.WarningLevel.Warning => string.Format(Localisation.Warning_Detail_Level_Format, Localisation.WarningLevel1),
            _ => string.Format(Localisation.Warning_Detail_Level_Format, Localisation.Warning_Level_None),
        };
    }
}
