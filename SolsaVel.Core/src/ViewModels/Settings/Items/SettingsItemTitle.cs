/*
 * A settings row showing a fixed heading. The title is set once in the constructor and also serves
 * as the row key.
 */
using MvvmCross.Commands;
using System.Windows.Input;

namespace SolsaVel.Core.ViewModels.Settings.Items
{
    public class SettingsItemTitle : BaseSettingsItem
    {
        public override string Key => Title;

        public string Title
        {
            get => _title;
            private set => SetProperty(ref _title, value, nameof(Title));
        }

        private string _title;

        public SettingsItemTitle(string title) : base(true)
        {
            Title = title;
        }
    }
}
