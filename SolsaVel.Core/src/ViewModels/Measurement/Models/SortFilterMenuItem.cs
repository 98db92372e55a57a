/*
 * A sort or filter menu entry with a title, subtitle and settings icon, keyed by its title;
 * selecting it runs the supplied click callback with the entry's type.
 */
using SolsaVel.Core.ViewModels.Settings.Items;
using MvvmCross.Commands;
using System;
using System.Threading.Tasks;

namespace SolsaVel.Core.ViewModels.Measurement.Models
{
    public class SortFilterMenuItem : BaseSortFilterItem
    {
        public override string Key => Title;

        private string _title;
        public string Title
        {
            get => _title;
            protected set => SetProperty(ref _title, value);
        }

        private string _subtitle;
        public string Subtitle
        {
            get => _subtitle;
            protected set => SetProperty(ref _subtitle, value);
        }

        private SettingsIcon _icon;
        public SettingsIcon Icon
        {
            get => _icon;
            protected set => SetProperty(ref _icon, value);
        }

        public SortFilterMenuItem(SortFilterMenuItemType enumValue, string title, string subTitle, SettingsIcon icon, Func<Enum, Task> onClickAction)
        {
            Title = title;
            Subtitle = subTitle;
            Icon = icon;
            // The enum value is not stored on the item and lives only in the command's closure, so
            // the callback is the only place it can be read.
            SelectedCommand = new MvxAsyncCommand(async () => await onClickAction(enumValue));
        }
    }
}
