/*
 * Shows an element only when the selectable tag wraps a custom tag. A null tag, a null inner tag
 * or a non-custom tag gives Collapsed, so the result always mirrors
 * TagDeleteInvertedVisibilityConverter.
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
    public class TagDeleteVisibilityConverter
    : MvxBaseVisibilityValueConverter<SelectableTag>
    {
        protected override MvxVisibility Convert(SelectableTag value, object parameter, CultureInfo culture)
        {
            if (value?.Tag?.IsCustom == true)
                return MvxVisibility.Visible;

            return MvxVisibility.Collapsed;
        }
    }
}
