/*
 * Shows a video area only when FeedbackItemToVideoConverter finds at least one clip for the item,
 * and passes the same parameter through so both converters see the same input.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using MvvmCross.Plugin.Visibility;
using SolsaVel.Core.Services.Models.Coach.FeedbackItems;

namespace SolsaVel.Core.Converters
{
    public class FeedbackItemToVideoVisibilityConverter: MvxBaseVisibilityValueConverter<IFeedbackItem>
    {
        private FeedbackItemToVideoConverter _videoConverter = new FeedbackItemToVideoConverter();
        protected override MvvmCross.UI.MvxVisibility Convert(IFeedbackItem value, object parameter, CultureInfo culture)
        {
            var convertedValue = _videoConverter.Convert(value, typeof(IFeedbackItem), parameter, culture) as string[];
            // A null result or an empty array collapses the view rather than leaving blank space.
            return convertedValue != null && convertedValue.Length > 0 ? MvvmCross.UI.MvxVisibility.Visible : MvvmCross.UI.MvxVisibility.Collapsed;
        }
    }
}
