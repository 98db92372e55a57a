/*
 * Defines a button row whose text and style come from delegates. The constructor calls each
 * delegate once for the initial values and keeps it, and ReloadData calls them again before the
 * base reload. Because of that order, DataReloaded handlers already see the new text and style.
 * The button's command is stored in ButtonCommand, not in the base SelectedCommand, and the row
 * always starts enabled.
 */
using SolsaVel.Core.Services;
using MvvmCross.Commands;
using System;

namespace SolsaVel.Core.ViewModels.Settings.Items
{
    public class SettingsItemButton : BaseSettingsItem
    {
        /// <summary>
        /// Both delegates are invoked at once here, so neither may be null when the row is created.
        /// </summary>
        public SettingsItemButton(Func<string> textFunc, Func<ButtonStyle> styleFunc, IMvxCommand buttonCommand) : base(true)
        {
            TextFunc = textFunc;
            ButtonText = textFunc();
            StyleFunc = styleFunc;
            Style = styleFunc();
            ButtonCommand = buttonCommand;
        }

        /// <summary>
        /// The key is a constant, so every button row has the same key no matter what its text is.
        /// </summary>
        public override string Key => $"Item Button";

        private string? _buttonText;
        public string? ButtonText
        {
            get => _buttonText;
            set => SetProperty(ref _buttonText, value);
        }

        private IMvxCommand? _buttonCommand;
        public IMvxCommand? ButtonCommand
        {
            get => _buttonCommand;
            set => SetProperty(ref _buttonCommand, value);
        }

        private ButtonStyle _buttonStyle;
        public ButtonStyle Style
        {
            get => _buttonStyle;
            set => SetProperty(ref _buttonStyle, value);
        }

        private Func<string>? _textFunc;
        public Func<string>? TextFunc
        {
            get => _textFunc;
            set => _textFunc = value;
        }

        private Func<ButtonStyle>? _styleFunc;
        public Func<ButtonStyle>? StyleFunc
        {
            get => _styleFunc;
            set => _styleFunc = value;
        }

        /// <summary>
        /// Text and style are refreshed before the base call so that the DataReloaded event raised
        /// there reports the updated values.
        /// </summary>
        public override void ReloadData(bool recreateUI = true)
        {
            if (TextFunc != null)
                ButtonText = TextFunc();

            if (StyleFunc != null)
                Style = StyleFunc();

            base.ReloadData(recreateUI);
        }
    }
}
