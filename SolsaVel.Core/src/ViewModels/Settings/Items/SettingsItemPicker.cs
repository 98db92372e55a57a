/*
 * A settings row with a title, a subtitle and a current-value text that runs a caller-supplied
 * command when selected. Current is read from CurrentFunc at construction. Title and subtitle stay
 * fixed unless TitleFunc or SubtitleFunc are assigned later, and in that case ReloadData refreshes
 * them along with Current.
 */
using MvvmCross.Commands;
using System;

namespace SolsaVel.Core.ViewModels.Settings.Items
{
    public class SettingsItemPicker : BaseSettingsItem
    {
        public override string Key => Title;

        public string Title
        {
            get => _title;
            protected set => SetProperty(ref _title, value, nameof(Title));
        }

        private string _title;

        public string Subtitle
        {
            get => _substitle;
            protected set => SetProperty(ref _substitle, value, nameof(Subtitle));
        }

        private string _substitle;

        public string Current
        {
            get => _current;
            protected set => SetProperty(ref _current, value, nameof(Current));
        }

        private string _current;

        public Func<string> TitleFunc
        {
            get => _titleFunc;
            set => SetProperty(ref _titleFunc, value);
        }

        private Func<string> _titleFunc;

        public Func<string> SubtitleFunc
        {
            get => _substitleFunc;
            set => SetProperty(ref _substitleFunc, value);
        }

        private Func<string> _substitleFunc;

        public Func<string> CurrentFunc
        {
            get => _currentFunc;
            set => SetProperty(ref _currentFunc, value);
        }

        private Func<string> _currentFunc;

        public SettingsItemPicker(string title, string subtitle, Func<string> currentFunc, IMvxCommand selectCommand, bool enabled = true) : base(enabled)
        {
            Title = title;
            Subtitle = subtitle;
            SelectedCommand = selectCommand;
            CurrentFunc = currentFunc;
            // CurrentFunc is invoked unconditionally here, so it has to be supplied.
            Current = CurrentFunc.Invoke();
        }

        /// <summary>
        /// Each text is refreshed only when its function is set, and all refreshes happen before
        /// the base reload runs.
        /// </summary>
        public override void ReloadData(bool recreateUI = true)
        {
            if (TitleFunc != null)
                Title = TitleFunc.Invoke();
            if (SubtitleFunc != null)
                Subtitle = SubtitleFunc.Invoke();
            if (CurrentFunc != null)
                Current = CurrentFunc.Invoke();
            base.ReloadData(recreateUI);
        }
    }
}
