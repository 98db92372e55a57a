/*
 * A settings row that stands for one enum value in a list. Tapping it passes that value to the
 * click handler unless the row is disabled. IsGrey is a separate bindable flag, kept apart from
 * Enabled.
 */
using MvvmCross.Commands;
using System;

namespace SolsaVel.Core.ViewModels.Settings.Items
{
    public class SettingsItemListString : BaseSettingsItem
    {
        public override string Key => Title;

        public string Title
        {
            get => _title;
            protected set => SetProperty(ref _title, value, nameof(Title));
        }

        public bool IsGrey
        {
            get => _isGrey;
            set => SetProperty(ref _isGrey, value, nameof(IsGrey));
        }

        private string _title;
        private bool _isGrey;

        public SettingsItemListString(Enum enumValue, string title, bool enabled, bool isGrey, Func<Enum, System.Threading.Tasks.Task> onClickAction) : base(true)
        {
            Title = title;
            Enabled = enabled;
            IsGrey = isGrey;

            SelectedCommand = new MvxAsyncCommand(async () =>
            {
                // Enabled is checked each time the command runs, not when it is built, so a row
                // disabled later ignores taps.
                if (!Enabled)
                    return;
                await onClickAction.Invoke(enumValue);
            });
        }
    }
}
