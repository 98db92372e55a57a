// Stand-in for MvvmCross value converters (MvvmCross.Converters), MvxVisibility (MvvmCross.UI) and the
// Visibility plugin's base converter (MvvmCross.Plugin.Visibility).
using System;
using System.Globalization;
using MvvmCross.Converters;
using MvvmCross.UI;

namespace MvvmCross.Converters
{
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => Convert(value == null ? default : (TFrom)value, targetType, parameter, culture);

        protected abstract TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class MvxValueConverter<TFrom> : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => Convert(value == null ? default : (TFrom)value, targetType, parameter, culture);

        protected abstract object Convert(TFrom value, Type targetType, object parameter, CultureInfo culture);
    }
}

namespace MvvmCross.UI
{
    public enum MvxVisibility
    {
        Visible,
        Collapsed
    }
}

namespace MvvmCross.Plugin.Visibility
{
    public abstract class MvxBaseVisibilityValueConverter<T> : MvxValueConverter<T, MvxVisibility>
    {
        protected sealed override MvxVisibility Convert(T value, Type targetType, object parameter, CultureInfo culture)
            => Convert(value, parameter, culture);

        protected abstract MvxVisibility Convert(T value, object parameter, CultureInfo culture);
    }
}
