/*
 * Converter that returns the negation of its bool input, the same result as InverseBoolConverter.
 */
using System;
using MvvmCross.Converters;
using System.Globalization;

namespace SolsaVel.Core.Converters
{
    public class IsFalseConverter : MvxValueConverter<bool, bool>
    {
        protected override bool Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return !value;
        }
    }
}
