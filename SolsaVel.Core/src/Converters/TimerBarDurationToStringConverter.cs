using System;
using System.Globalization;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using MvvmCross.Converters;

namespace SolsaVel.Core.Converters
{
    public class TimerBarDurationToStringConverter : MvxValueConverter<TimerBarDuration, string>
    {
        public string Convert(TimerBarDuration value) => Convert(value, typeof(string), null, CultureInfo.CurrentCulture);

        protected override string Convert(TimerBarDuration value, Type targetType, object parameter, CultureInfo culture)
            => value == TimerBarDuration.Extended ? Localisation.Timer_Bar_Duration_Extended_Title : Localisation.Timer_Bar_Duration_Default_Title;
    }
}
