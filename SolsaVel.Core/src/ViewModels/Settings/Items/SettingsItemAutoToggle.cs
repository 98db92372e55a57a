/*
 * A toggle row whose key and initial On state come from the caller, and whose SelectedCommand is
 * the command passed in.
 */
using MvvmCross.Commands;

namespace SolsaVel.Core.ViewModels.Settings.Items
{
    public class SettingsItemAutoToggle : BaseSettingsItem
    {
        private string _key;

        /// <summary>
        /// The key is fixed at construction and has no setter.
        /// </summary>
        public override string Key => _key;

        private bool _on;
        public bool On
        {
            get => _on;
            set => SetProperty(ref _on, value);
        }

        public SettingsItemAutoToggle(SettingsPosition position, string key, bool isOn, IMvxCommand command, bool isEnabled = true) : base(position, isEnabled)
        {
            _key = key;
            On = isOn;
            SelectedCommand = command;
        }
    }
}
