/*
 * Four MvvmCross value converters for the settings screens: one shows a view when its
 * SettingsPosition flags overlap those given by the binding parameter, and three read
 * DeveloperSettings.Targets to show an add control, a target's coordinates or radius, and a
 * numbered title.
 */
using System.Globalization;
using MvvmCross.Converters;
using MvvmCross.Plugin.Visibility;
using MvvmCross.UI;
using SolsaVel.Core.ViewModels.Settings.Items;
using SolsaVel.Core.Settings;
using MvvmCross.Commands;
using SolsaVel.Core.ViewModels.BravodexDevice.Models;
using SolsaVel.Core.Services.Models.Target;

namespace SolsaVel.Core.Converters
{
    public class SettingsPositionVisibilityConverter : MvxBaseVisibilityValueConverter<SettingsPosition>
    {
        protected override MvxVisibility Convert(SettingsPosition value, object parameter, CultureInfo culture)
        {
            switch (parameter)
            {
                // The parameter may be the enum itself or its name as a string; any shared flag
                // bit shows the view, e.g. flags 0b011 against value 0b010 give Visible.
                case SettingsPosition requested:
                    return (requested & value) != 0 ? MvxVisibility.Visible : MvxVisibility.Collapsed;
                case string s when Enum.TryParse(s, out SettingsPosition position):
                    return (position & value) != 0 ? MvxVisibility.Visible : MvxVisibility.Collapsed;

                // A null parameter, another type or a name TryParse rejects collapses the view.
                default:
                    return MvxVisibility.Collapsed;
            }
        }
    }

    public class SettingsTargetAddVisibilityConverter : MvxBaseVisibilityValueConverter<int>
    {
        protected override MvxVisibility Convert(int value, object parameter, CultureInfo culture)
        {
            // Visible only when the bound number equals the target count, e.g. three targets and
            // value 3.
            if (DeveloperSettings.Targets.Count == value)
                return MvxVisibility.Visible;
            return MvxVisibility.Collapsed;

        }
    }

    public class SettingsTargetValueConverter : MvxValueConverter<int> {
        protected override object Convert(int value, Type targetType, object parameter, CultureInfo culture)
        {
            // value is 1-based: value 1 reads Targets[0].
            Target target = DeveloperSettings.Targets[value - 1];
            switch (parameter)
            {
                // Only a boxed int selects a field (1 X, 2 Y, 3 Radius); a string such as "1"
                // returns null.
                case int p:
                    switch (p)
                    {
                        case 1: return target.X.ToString();
                        case 2: return target.Y.ToString();
                        case 3: return target.Radius.ToString();
                    }
                    break;
            }
            return null;
        }

    }

    public class SettingsTargetTitleConverter : MvxValueConverter<int>
    {
        protected override object Convert(int value, Type targetType, object parameter, CultureInfo culture)
        {
            return "Target " + value.ToString();
        }
    }
}
