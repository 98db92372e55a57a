/*
 * Defines a row with a title, a subtitle and a selection command that the constructors assign
 * directly to SelectedCommand. Optional TitleFunc and SubtitleFunc delegates replace the stored
 * texts on ReloadData. The base reload runs first, so the enabled state is recomputed and
 * DataReloaded fires before the new title and subtitle are assigned. Their own property-change
 * notifications follow afterwards.
 */
using MvvmCross.Commands;
using System;

namespace SolsaVel.Core.ViewModels.Settings.Items
{
    public class SettingsItemCommand : BaseSettingsItem
    {
        public SettingsItemCommand(string title, string substitle, IMvxCommand command, bool isEnabled = true) : base(isEnabled)
        {
            Title = title;
            Subtitle = substitle;
            SelectedCommand = command;
        }

        public SettingsItemCommand(SettingsPosition position, string title, string substitle, IMvxCommand command, bool isEnabled = true) : base(position, isEnabled)
        {
            Title = title;
            Subtitle = substitle;
            SelectedCommand = command;
        }

        /// <summary>
        /// When SubtitleFunc is set, the key calls it on each read, so it follows the current
        /// subtitle even before ReloadData has copied it into Subtitle.
        /// </summary>
        public override string Key => SubtitleFunc != null ? SubtitleFunc() : Subtitle;

        private string? _title;
        public string? Title
        {
            get => _title; 
            protected set => SetProperty(ref _title, value);
        }

        private string? _substitle;
        public string? Subtitle
        {
            get => _substitle;
            protected set => SetProperty(ref _substitle, value);
        }

        private Func<string>? _titleFunc;
        public Func<string>? TitleFunc
        {
            get => _titleFunc;
            set => SetProperty(ref _titleFunc, value);
        }

        private Func<string>? _substitleFunc;
        public Func<string>? SubtitleFunc
        {
            get => _substitleFunc;
            set => SetProperty(ref _substitleFunc, value);
        }

        /// <summary>
        /// Unlike the button row, the texts are refreshed after the base call, so DataReloaded
        /// handlers still see the previous title and subtitle.
        /// </summary>
        public override void ReloadData(bool recreateUI = true)
        {
            base.ReloadData(recreateUI);

            if (TitleFunc != null)
                Title = TitleFunc();

            if (SubtitleFunc != null)
                Subtitle = SubtitleFunc();
        }
    }
}
