/*
 * Builds settings list entries by passing each argument to the matching item constructor: command
 * rows with or without an icon, separators, sliders and auto toggles. The overloads that take a
 * SettingsPosition forward it to the item.
 */
using SolsaVel.Core.ViewModels.Settings.Items;
using MvvmCross.Commands;

namespace SolsaVel.Core.Factories
{
    /// <summary>
    /// Each call returns a new item instance; nothing is cached or shared.
    /// </summary>
    public class SettingsFactory : ISettingsFactory
    {
        /// <summary>
        /// The factory has no fields, so this constructor sets nothing up.
        /// </summary>
        public SettingsFactory()
        {

        }

        public SettingsItemCommand CreateCommand(string title, string subtitle, IMvxAsyncCommand command, bool isEnabled = true)
        {

            // isEnabled defaults to true, so rows are enabled unless the caller passes false.
            return new SettingsItemCommand(title, subtitle, command, isEnabled);
        }

        public SettingsItemIconCommand CreateIconCommand(SettingsIcon icon, string title, string subtitle, IMvxAsyncCommand command, bool isEnabled = true)
        {
            return new SettingsItemIconCommand(icon, title, subtitle, command, isEnabled);
        }

        /// <summary>
        /// Returned as the base type, since a separator carries no title or command.
        /// </summary>
        public BaseSettingsItem CreateSeparator()
        {
            return new SettingsItemSeparator();
        }

        /// <summary>
        /// Same as the first CreateCommand, plus a position passed to the item.
        /// </summary>
        public SettingsItemCommand CreateCommand(SettingsPosition position, string title, string subtitle, IMvxAsyncCommand command, bool isEnabled = true) =>
            new SettingsItemCommand(position, title, subtitle, command, isEnabled);

        /// <summary>
        /// selected defaults to 0, the first segment; it is forwarded without any check against the
        /// length of segments.
        /// </summary>
        public SettingsItemSlider CreateSlider(SettingsPosition position, string title, string hint, string[] segments, IMvxCommand onValueChanged, int selected = 0, bool isEnabled = true) =>
            new SettingsItemSlider(position, title, hint, segments, onValueChanged, selected, isEnabled);

        /// <summary>
        /// The constructor takes isOn before command, the reverse of this method's parameter order.
        /// </summary>
        public SettingsItemAutoToggle CreateAuto(SettingsPosition position, string key, IMvxCommand command, bool isOn, bool isEnabled = true) =>
            new SettingsItemAutoToggle(position, key, isOn, command, isEnabled);
    }
}
