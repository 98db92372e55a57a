/*
 * A settings row offering several text options, each with an icon, one of which is selected by
 * index. Options come either as a fixed array or from OptionsFunc, and the selected index comes
 * from SelectedOptionFunc, read at construction and again on ReloadData. Choosing an option runs
 * the supplied command with its index. The string-only constructors pair each text with
 * SettingsIcon.None and pass on to the tuple forms, and the position forms also carry a title and
 * subtitle.
 */
using MvvmCross.Commands;
using System;
using System.Linq;

namespace SolsaVel.Core.ViewModels.Settings.Items
{
    public class SettingsItemMultiOption : BaseSettingsItem
    {
        public Func<(string, SettingsIcon)[]> OptionsFunc
        {
            get => _optionsFunc;
            set => SetProperty(ref _optionsFunc, value);
        }

        private Func<(string, SettingsIcon)[]> _optionsFunc;

        public (string, SettingsIcon)[] Options
        {
            get => _options;
            set => SetProperty(ref _options, value);
        }

        private (string, SettingsIcon)[] _options;

        public int SelectedOption
        {
            get => _selectedOption;
            set => SetProperty(ref _selectedOption, value);
        }

        private int _selectedOption = 0;

        public Func<int> SelectedOptionFunc
        {
            get => _selectedOptionFunc;
            set => SetProperty(ref _selectedOptionFunc, value);
        }

        private Func<int> _selectedOptionFunc;

        public IMvxCommand<int> SelectedOptionCommand
        {
            get => _selectedOptionCommand;
            protected set => SetProperty(ref _selectedOptionCommand, value);
        }

        private IMvxCommand<int> _selectedOptionCommand;

        /// <summary>
        /// The key joins all option texts with no separator, so options "On" and "Off" give
        /// "OnOff". Options must be set before the key is read.
        /// </summary>
        public override string Key
        {
            get
            {
                var key = string.Empty;


                foreach (var item in Options.Select(x => x.Item1))
                {
                    key += item;
                }

                return key;
            }
        }

        /// <summary>
        /// Each string becomes a tuple with no icon, so ["A", "B"] becomes [("A", None), ("B",
        /// None)].
        /// </summary>
        public SettingsItemMultiOption(string[] options, Func<int> selectedOptionFunc, IMvxCommand<int> command, bool isEnabled = true) : this(options.Select(x => (x, SettingsIcon.None)).ToArray(), selectedOptionFunc, command, isEnabled)
        {

        }

        public SettingsItemMultiOption((string, SettingsIcon)[] options, Func<int> selectedOptionFunc, IMvxCommand<int> command, bool isEnabled = true) : base(isEnabled)
        {
            Options = options;
            SelectedOptionFunc = selectedOptionFunc;
            SelectedOptionCommand = command;
            // The selection function is called here without a null check, so it has to be
            // supplied.
            SelectedOption = SelectedOptionFunc.Invoke();
        }

        /// <summary>
        /// Position-first forms with a title and subtitle shown above the options.
        /// </summary>
        public SettingsItemMultiOption(SettingsPosition position, string title, string subtitle, string[] options, Func<int> selectedOptionFunc, IMvxCommand<int> command) : this(position, title, subtitle, options.Select(x => (x, SettingsIcon.None)), selectedOptionFunc, command)
        {
        }

        /// <summary>
        /// The options sequence is copied into an array once and OptionsFunc stays null, so
        /// ReloadData never rebuilds these options and only refreshes the selection.
        /// </summary>
        public SettingsItemMultiOption(SettingsPosition position, string title, string subtitle, IEnumerable<(string, SettingsIcon)> options, Func<int> selectedOptionFunc, IMvxCommand<int> command) : base(position)
        {
            Title = title;
            Subtitle = subtitle;
            Options = options.ToArray();
            SelectedOptionFunc = selectedOptionFunc;
            SelectedOptionCommand = command;
            SelectedOption = SelectedOptionFunc.Invoke();
        }

        public string Title { get; }
        public string Subtitle { get; }

        /// <summary>
        /// The wrapper delegate converts the strings on every call, so each rebuilding ReloadData
        /// pairs freshly read texts with SettingsIcon.None.
        /// </summary>
        public SettingsItemMultiOption(Func<string[]> optionsFunc, Func<int> selectedOptionFunc, IMvxCommand<int> command, bool isEnabled = true) : this(() => optionsFunc.Invoke().Select(x => (x, SettingsIcon.None)).ToArray(), selectedOptionFunc, command, isEnabled)
        {

        }

        public SettingsItemMultiOption(Func<(string, SettingsIcon)[]> optionsFunc, Func<int> selectedOptionFunc, IMvxCommand<int> command, bool isEnabled = true) : base(isEnabled)
        {
            OptionsFunc = optionsFunc;
            SelectedOptionFunc = selectedOptionFunc;
            SelectedOptionCommand = command;
            // The selection is read before the options are first built.
            SelectedOption = SelectedOptionFunc.Invoke();
            Options = OptionsFunc.Invoke();
        }

        /// <summary>
        /// The flag decides only whether options are rebuilt; the selected index is refreshed
        /// either way, and the flag is passed on to the base reload.
        /// </summary>
        public override void ReloadData(bool recreateOptions = true)
        {
            if (SelectedOptionFunc != null)
                SelectedOption = SelectedOptionFunc.Invoke();

            if (OptionsFunc != null && recreateOptions)
                Options = OptionsFunc.Invoke();

            base.ReloadData(recreateOptions);
        }
    }
}
