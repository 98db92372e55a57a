/*
 * Formats a measurement record's dates for display, and decides whether a "modified" indicator
 * should be visible. The base converter picks one date by its Display mode and hands the
 * formatting to NullableMeasurmentDateTimeToStringConverter, passing the mode along as the
 * parameter. The subclasses fix the mode in parameterless constructors. The two visibility
 * converters compare the last-modified and created times.
 */
using SolsaVel.Core.Database.Models;
using SolsaVel.Core.Strings;
using MvvmCross.Converters;
using MvvmCross.Plugin.Visibility;
using System;
using System.Globalization;
using MvvmCross.UI;

namespace SolsaVel.Core.Converters
{
    public class MeasurementDboToDateStringConverter : MvxValueConverter<Measurement, string>
    {
        /// <summary>
        /// Chooses which of the measurement's dates is formatted; it is set only through the
        /// constructors here.
        /// </summary>
        public DateToDisplay Display { get; set; } = DateToDisplay.Default;
        private NullableMeasurmentDateTimeToStringConverter _innerConverter = new NullableMeasurmentDateTimeToStringConverter();
        public MeasurementDboToDateStringConverter()
        {
            Display = DateToDisplay.Default;
        }

        /// <summary>
        /// Used by the subclasses to fix the mode, so each date kind has its own parameterless
        /// converter type.
        /// </summary>
        public MeasurementDboToDateStringConverter(DateToDisplay display)
        {
            Display = display;
        }
        protected override string Convert(Measurement value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null measurement gives a null date in every mode. Default, Autosave and any other
            // mode fall back to the measurement's own GetDate().
            DateTime? date = Display switch
            {
                DateToDisplay.Created => value?.CreatedAt,
                DateToDisplay.Modified => value?.LastModified,
                DateToDisplay.Opened => value?.LastOpened,
                _ => value?.GetDate(),
            };
            // Display is passed as the converter parameter, so the inner converter receives the
            // mode as well as the date; a result that is not a string becomes null.
            return _innerConverter.Convert(date, targetType, Display, culture) as string;
        }
    }
    public class MeasurementDboToCreatedDateStringConverter:MeasurementDboToDateStringConverter
    {
        public MeasurementDboToCreatedDateStringConverter() : base(DateToDisplay.Created) { }
    }
    public class MeasurementDboToModifiedDateStringConverter : MeasurementDboToDateStringConverter
    {
        public MeasurementDboToModifiedDateStringConverter() : base(DateToDisplay.Modified) { }
    }

    public class MeasurementDboToOpenedDateStringConverter : MeasurementDboToDateStringConverter
    {
        public MeasurementDboToOpenedDateStringConverter() : base(DateToDisplay.Opened) { }
    }
    public class MeasurementDboToAutosavedDateStringConverter : MeasurementDboToDateStringConverter
    {
        public MeasurementDboToAutosavedDateStringConverter() : base(DateToDisplay.Autosave) { }
    }

    /// <summary>
    /// Shows the view only when LastModified differs from CreatedAt.
    /// </summary>
    public class MeasurementDboHasModifiedVisibilityConverter : MvxBaseVisibilityValueConverter<Measurement>
    {
        protected override MvxVisibility Convert(Measurement value, object parameter, CultureInfo culture)
        {
            DateTime? lastModified = value?.LastModified;
            DateTime? created = value?.CreatedAt;
            // Nullable equality counts two nulls as equal, so a null measurement, or one with
            // neither date, collapses the view; a missing value on only one side counts as
            // different.
            if (lastModified == created)
                return MvxVisibility.Collapsed;
            return MvxVisibility.Visible;
        }
    }
    /// <summary>
    /// Exact inverse of MeasurementDboHasModifiedVisibilityConverter: visible when the two times
    /// match, both null included.
    /// </summary>
    public class MeasurementDboHasModifiedInvertedVisibilityConverter : MvxBaseVisibilityValueConverter<Measurement>
    {
        protected override MvxVisibility Convert(Measurement value, object parameter, CultureInfo culture)
        {
            DateTime? lastModified = value?.LastModified;
            DateTime? created = value?.CreatedAt;
            if (lastModified == created)
                return MvxVisibility.Visible;
            return MvxVisibility.Collapsed;
        }
    }
}
