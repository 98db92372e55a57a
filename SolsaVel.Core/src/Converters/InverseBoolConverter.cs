/*
 * Binding converter that negates a bool, for example to show a view while a flag is false.
 */
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace SolsaVel.Core.Converters
{
    public class InverseBoolConverter : MvxValueConverter<bool, bool>
    {
        protected override bool Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return !value;
        }
    }
}
