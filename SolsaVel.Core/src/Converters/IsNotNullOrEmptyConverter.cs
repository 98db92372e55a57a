/*
 * Converts a collection to true only when it holds at least one item.
 */
using System;
using System.Collections;
using System.Globalization;
using MvvmCross.Converters;
using MvvmCross.Plugin.Visibility;
using MvvmCross.UI;

namespace SolsaVel.Core.Converters
{
    public class IsNotNullOrEmptyConverter : MvxValueConverter<ICollection, bool>
    {
        /// <summary>
        /// For a null collection the lifted comparison yields false, so null and empty both give
        /// false.
        /// </summary>
        protected override bool Convert(ICollection value, Type targetType, object parameter, CultureInfo culture) => value?.Count > 0;
    }
}
