/*
 * Declares how settings-screen items are built: commands with or without an icon or a
 * SettingsPosition, separators, sliders and auto toggles, with sliders and toggles taking a plain
 * IMvxCommand instead of an async one.
 */
using SolsaVel.Core.ViewModels.Settings.Items;
using MvvmCross.Commands;

namespace SolsaVel.Core.Factories
{
    public interface ISettingsFactory
    {
        /// <summary>
        /// Commands are MvvmCross IMvxAsyncCommand. isEnabled defaults to true.
        /// </summary>
        SettingsItemIconCommand CreateIconCommand(SettingsIcon icon, string title, string substitle, IMvxAsyncCommand command, bool isEnabled = true);
        SettingsItemCommand CreateCommand(string title, string substitle, IMvxAsyncCommand command, bool isEnabled = true);

        /// <summary>
        /// Returns the base type, so callers get no subclass-specific members.
        /// </summary>
        BaseSettingsItem CreateSeparator();

        SettingsItemCommand CreateCommand(SettingsPosition position, string title, string substitle, IMvxAsyncCommand command, bool isEnabled = true);
        /// <summary>
        /// selected defaults to 0 and picks from segments.
        /// </summary>
        SettingsItemSlider CreateSlider(SettingsPosition position, string title, string hint, string[] segments, IMvxCommand onValueChanged, int selected = 0, bool isEnabled = true);
        /// <summary>
        /// isOn has no default, so callers must pass the initial state.
        /// </summary>
        SettingsItemAutoToggle CreateAuto(SettingsPosition position, string key, IMvxCommand command, bool isOn, bool isEnabled = true);
    }
}
