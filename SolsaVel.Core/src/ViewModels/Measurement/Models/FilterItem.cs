/*
 * Represents one selectable filter option with its enum value, title and selected flag, each
 * raising change notifications, plus a command that hands the enum value to the supplied click
 * callback.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;

namespace SolsaVel.Core.ViewModels.Measurement.Models
{
    public class FilterItem : BaseSortFilterItem
    {
        public override string Key => Title;

        private FilterBy _enumValue;
        public FilterBy EnumValue
        {
            get => _enumValue;
            protected set => SetProperty(ref _enumValue, value);
        }

        private string _title;
        public string Title
        {
            get => _title;
            protected set => SetProperty(ref _title, value);
        }

        private bool _selected;
        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        public FilterItem(FilterBy enumValue, string title, bool selected, Func<Enum, Task> onClickAction)
        {
            EnumValue = enumValue;
            Title = title;
            Selected = selected;
            // The lambda captures the constructor argument, not the EnumValue property, so a later
            // change to EnumValue does not alter what the command passes.
            SelectedCommand = new MvxAsyncCommand(async () => await onClickAction(enumValue));
        }
    }
}
