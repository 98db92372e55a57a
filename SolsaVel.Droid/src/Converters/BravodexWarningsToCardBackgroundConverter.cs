/*
 * Picks a card background drawable from a list of BravodexWarnings according to the most severe
 * level in it. Error wins first, then Warning, then Tip. If none applies, it falls back to the
 * same default drawable used for a null or empty list.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using SolsaVel.Core;
using SolsaVel.Core.Utilities;
using BravaFen;
using MvvmCross.Converters;
using System.Globalization;
using System.Linq;

namespace SolsaVel.Droid.Converters
{
    public class BravodexWarningsToCardBackgroundConverter : MvxValueConverter<List<BravodexWarning>, Drawable>
    {
        protected override Drawable Convert(List<BravodexWarning> value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value.Count() == 0)
            {
                return ContextCompat.GetDrawable(Application.Context, 2131165338);
            }

            // The order of checks matters: a list holding one Tip and one Warning gets the Warning
            // drawable, because Error and Warning are tested before Tip.
            var hasRedWarning = value.FirstOrDefault(x => x.Level == BravodexWarning.WarningLevel.Error);
			if (hasRedWarning != null)
			{
				return ContextCompat.GetDrawable(Application.Context, 2131165339);
			}

			var hasOrangeWarning = value.FirstOrDefault(x => x.Level == BravodexWarning.WarningLevel.Warning);
			if (hasOrangeWarning != null)
			{
				return ContextCompat.GetDrawable(Application.Context, 2131165341);
			}

			var hasGreenWarning = value.FirstOrDefault(x => x.Level == BravodexWarning.WarningLevel.Tip);
			// A Tip alone is not enough here. BravodexWarningUtilities.HasVisibleTip must also
			// accept the list, or the default drawable is returned.
			if (hasGreenWarning != null && BravodexWarningUtilities.HasVisibleTip(value))
			{
				return ContextCompat.GetDrawable(Application.Context, 2131165340);
			}

			return ContextCompat.GetDrawable(Application.Context, 2131165338);
        }
    }
}
