/*
 * A settings row with a title, a subtitle and an on/off state, whose command is supplied by the
 * caller. The state comes from IsOnFunc at construction and on each ReloadData, and the title and
 * subtitle are refreshed then too when their functions have been set. The position form fixes
 * MaxLines at 1 and adds an indent level.
 */
using MvvmCross.Commands;
using System;
using System.Windows.Input;

namespace SolsaVel.Core.ViewModels.Settings.Items
{
    public class SettingsItemSwitch : BaseSettingsItem
    {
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

        public bool On
        {
            get => _on;
            protected set => SetProperty(ref _on, value, nameof(On));
        }

        private bool _on;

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

        public Func<bool> IsOnFunc
        {
            get => _isOnFunc;
            set => SetProperty(ref _isOnFunc, value);
        }

        private Func<bool> _isOnFunc;

        public int MaxLines
        {
            get => _maxLines;
            set => SetProperty(ref _maxLines, value);
        }

        private int _maxLines;

        public override string Key
        {
            get
            {
                // The key prefers the live subtitle, then the stored subtitle, and falls back to
                // the title when the chosen one is null. With no SubtitleFunc and a null subtitle,
                // for example, the title is the key.
                return (SubtitleFunc != null ? SubtitleFunc.Invoke() : Subtitle) ?? Title;
            }
        }

        public SettingsItemSwitch(string title, string subtitle, Func<bool> isOnFunc, IMvxCommand command, bool isEnabled = true, int maxLines = 1, bool useNewUI = false) : base(isEnabled)
        {
            Title = title;
            Subtitle = subtitle;
            SelectedCommand = command;
            IsOnFunc = isOnFunc;
            // isOnFunc is invoked here without a null check, so it has to be supplied.
            On = isOnFunc.Invoke();
            MaxLines = maxLines;
        }

        /// <summary>
        /// Position-first form; indent is the nesting level of a switch under a master switch.
        /// </summary>
        public SettingsItemSwitch(SettingsPosition position, string title, string subtitle, Func<bool> isOnFunc, IMvxCommand command, bool isEnabled = true, int indent = 0) : base(position, isEnabled)
        {
            Title = title;
            Subtitle = subtitle;
            SelectedCommand = command;
            IsOnFunc = isOnFunc;
            On = isOnFunc.Invoke();
            MaxLines = 1;
            Indent = indent;
        }

        public int Indent { get; }

        /// <summary>
        /// Texts and state are refreshed before the base reload runs.
        /// </summary>
        public override void ReloadData(bool recreateUI = true)
        {
            if (TitleFunc != null)
                Title = TitleFunc.Invoke();
            if (SubtitleFunc != null)
                Subtitle = SubtitleFunc.Invoke();
            if (IsOnFunc != null)
                On = IsOnFunc.Invoke();
            base.ReloadData(recreateUI);
        }
    }
}
