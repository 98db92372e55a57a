/*
 * Provides fluent helpers that attach a delegate to a row and return the same instance, so they
 * can be chained onto a constructor call. It also defines a command row with an icon whose
 * ReloadData refreshes the icon after the base command row has refreshed its title and subtitle.
 */
using MvvmCross.Commands;
using System;

namespace SolsaVel.Core.ViewModels.Settings.Items
{
    public static class SettingsItemExtensions
    {
        /// <summary>
        /// Assigns the delegate that the switch row uses for its subtitle and returns the same row,
        /// so a call can be chained onto its construction.
        /// </summary>
        public static SettingsItemSwitch WithSubtitleFunction(this SettingsItemSwitch item, Func<string> func)
        {
            item.SubtitleFunc = func;
            return item;
        }

        /// <summary>
        /// The result is typed as BaseSettingsItem, so anything chained after this call sees only
        /// base members unless the caller casts back.
        /// </summary>
        public static BaseSettingsItem WithEnabledFunction(this BaseSettingsItem item, Func<bool> func)
        {
            item.EnabledFunc = func;
            return item;
        }
    }

    public class SettingsItemIconCommand : SettingsItemCommand
    {
        public override void ReloadData(bool recreateUI = true)
        {
            base.ReloadData(recreateUI);

            if (IconFunc != null)
                Icon = IconFunc();
        }

        /// <summary>
        /// Only the position-less base constructor is used, so icon rows always keep the default
        /// Position.
        /// </summary>
        public SettingsItemIconCommand(SettingsIcon icon, string title, string substitle, IMvxCommand command, bool isEnabled = true) : base(title, substitle, command, isEnabled)
        {
            Icon = icon;
        }

        private SettingsIcon _icon;
        public SettingsIcon Icon
        {
            get => _icon;
            protected set => SetProperty(ref _icon, value);
        }

        private Func<SettingsIcon>? _iconFunc;

        public Func<SettingsIcon>? IconFunc
        {
            get => _iconFunc;
            set => SetProperty(ref _iconFunc, value);
        }
    }
}
