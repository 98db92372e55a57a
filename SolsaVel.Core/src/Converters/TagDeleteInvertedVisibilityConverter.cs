/*
 * Maps a selectable tag to a visibility and collapses the element only when the inner tag is
 * custom. A null tag, a null inner tag or a non-custom tag shows it, which is the exact inverse of
 * TagDeleteVisibilityConverter.
 */
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.ViewModels.Measurement.Models;
using MvvmCross;
using MvvmCross.Converters;
using MvvmCross.Plugin.Visibility;
using MvvmCross.UI;
using MvvmCross.ViewModels;
using System;
using System.Globalization;

namespace SolsaVel.Core.Converters
{
    public class TagDeleteInvertedVisibilityConverter
    : MvxBaseVisibilityValueConverter<SelectableTag>
    {
        protected override MvxVisibility Convert(SelectableTag value, object parameter, CultureInfo culture)
        {
            if (value?.Tag?.IsCustom == true)
                return MvxVisibility.Collapsed;

            return MvxVisibility.Visible;
        }
    }
}
