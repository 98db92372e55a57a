// Day or night theme from the app's theme setting, applied as the current activity's night mode; following the system
// gives day here, where the system has no night mode.
using AndroidX.AppCompat.App;
using Plugin.CurrentActivity;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;

namespace SolsaVel.Droid.Services
{
    public class ThemeService : IThemeService, IDarkModeService
    {
        static int NightMode => AppDeviceSettings.Theme switch
        {
            AppDeviceSettings.ThemeDark => AppCompatDelegate.ModeNightYes,
            AppDeviceSettings.ThemeLight => AppCompatDelegate.ModeNightNo,
            _ => AppCompatDelegate.ModeNightFollowSystem
        };

        public bool IsDarkMode => NightMode == AppCompatDelegate.ModeNightYes;

        public void ApplyTheme() => (CrossCurrentActivity.Current.Activity as AppCompatActivity)?.Delegate.SetLocalNightMode(NightMode);
    }
}
