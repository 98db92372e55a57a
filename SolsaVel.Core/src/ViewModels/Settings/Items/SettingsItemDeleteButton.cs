/*
 * A settings row showing a delete button with caller-supplied text and command, placed at
 * SettingsPosition.None and always enabled.
 */
using MvvmCross.Commands;

namespace SolsaVel.Core.ViewModels.Settings.Items
{
    public class SettingsItemDeleteButton : BaseSettingsItem
    {
        private string _buttonText;
        private IMvxCommand _buttonCommand;

        /// <summary>
        /// A constant key, so every delete-button instance reports the same key.
        /// </summary>
        public override string Key => "Delete Button";
        public string ButtonText
        {
            get => _buttonText;
            set => SetProperty(ref _buttonText, value);
        }
        public IMvxCommand ButtonCommand
        {
            get => _buttonCommand;
            set => SetProperty(ref _buttonCommand, value);
        }

        public SettingsItemDeleteButton(string buttonText, IMvxCommand buttonCommand) : base(SettingsPosition.None, true)
        {
            ButtonText = buttonText;
            ButtonCommand = buttonCommand;
        }
    }
}
