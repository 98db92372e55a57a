/*
 * A settings row with a title and a value text that runs a caller-supplied command. The value is
 * read from ValueFunc at construction and again before each base reload, and a null function
 * leaves the value null.
 */
using MvvmCross.Commands;
using System;

namespace SolsaVel.Core.ViewModels.Settings.Items
{
    public class SettingsItemValueCommand : BaseSettingsItem
    {
        public override string Key => Title;

        public string Title
        {
            get => _title;
            protected set => SetProperty(ref _title, value, nameof(Title));
        }

        private string _title;

        public string Value
        {
            get => _value;
            protected set => SetProperty(ref _value, value, nameof(Value));
        }

        private string _value;

        public Func<string> ValueFunc
        {
            get => valueFunc;
            protected set => SetProperty(ref valueFunc, value);
        }

        private Func<string> valueFunc;

        public SettingsItemValueCommand(string title, Func<string> valueFunc, IMvxCommand command, bool enabled = true) : base(true)
        {
            Title = title;
            ValueFunc = valueFunc;
            SelectedCommand = command;
            // The base is built enabled, and the argument is applied afterwards through Enabled.
            Enabled = enabled;
            Value = valueFunc?.Invoke();
        }

        public override void ReloadData(bool recreateUI = true)
        {
            Value = ValueFunc?.Invoke();
            base.ReloadData(recreateUI);
        }
    }
}
