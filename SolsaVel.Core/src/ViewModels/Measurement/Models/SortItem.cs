/*
 * Holds one sort option as an enum value with a title, a selected flag and a direction, with Title
 * serving as the key. Its SelectedCommand passes the enum value to a callback supplied by the
 * owner when the option is clicked.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;

namespace SolsaVel.Core.ViewModels.Measurement.Models;

public class SortItem : BaseSortFilterItem
{
    private Enum _enumValue;
    private string _title;
    private bool _selected;
    private SortDirection _sortDirection;

    public override string Key => Title;

    public Enum EnumValue
    {
        get => _enumValue;
        protected set => SetProperty(ref _enumValue, value);
    }

    public string Title
    {
        get => _title;
        protected set => SetProperty(ref _title, value);
    }

    public bool Selected
    {
        get => _selected;
        set => SetProperty(ref _selected, value);
    }

    public SortDirection SortDirection
    {
        get => _sortDirection;
        set => SetProperty(ref _sortDirection, value);
    }

    public SortItem(Enum enumValue, string title, bool selected, SortDirection sortDirection,
        Func<Enum, Task> onClickAction)
    {
        EnumValue = enumValue;
        Title = title;
        Selected = selected;
        SortDirection = sortDirection;
        // The lambda captures the constructor argument, so the callback always receives the enum
        // passed here, even if a subclass later sets EnumValue.
        SelectedCommand = new MvxAsyncCommand(async () => { await onClickAction(enumValue); });
    }
}
