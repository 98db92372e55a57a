/*
 * Drives a two-level sort and filter menu and reports every change back as a SortAndFilterResult.
 * Initialize copies the incoming parameters into one working result, builds the sort and filter
 * option items once, and shows the top level. The top level has one entry summarising the current
 * sort and, only when the feature toggle and ShowFilters both allow it, a second entry summarising
 * the filters. Choosing a top-level entry swaps MenuItems to that option list. Picking a sort
 * option, toggling a filter or flipping the direction updates the shared result and the items'
 * selection, then calls Apply, which hands the same result object to DoReturn each time.
 */
using System;
using MvvmCross.Navigation;
using SolsaVel.Core.Converters;
using System.Collections.Generic;
using SolsaVel.Core.Strings;
using static SolsaVel.Core.Strings.Localisation;
using System.Linq;
using SolsaVel.Core.ViewModels.Measurement.Models;
using System.Threading.Tasks;
using SolsaVel.Core.ViewModels.Settings.Items;
using SolsaVel.Core.Settings;

namespace SolsaVel.Core.ViewModels.Measurement
{
    /// <summary>
    /// Title is fixed at construction; the selections and flags stay settable by whoever holds the
    /// instance.
    /// </summary>
    public class SortAndFilterParameters
    {
        public string Title { get; }
        public SortBy SelectedSort { get; set; }
        public FilterBy SelectedFilters { get; set; }
        public SortDirection SortDirection { get; set; }
        public bool ShowFilters { get; set; }

        public SortAndFilterParameters(string title, SortBy selectedSort, FilterBy selectedFilters, SortDirection sortDirection, bool _showFilters)
        {
            Title = title;
            SelectedSort = selectedSort;
            SelectedFilters = selectedFilters;
            SortDirection = sortDirection;
            ShowFilters = _showFilters;
        }
    }

    public class SortAndFilterViewModel : BaseViewModelReturn<SortAndFilterParameters, SortAndFilterResult>
    {
        #region consts
        private string _title;
        public string Title
        {
            get => _title;
            private set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// True while a sub-list of sort or filter options is shown; ResetList clears it.
        /// </summary>
        private bool _showBackButton = false;
        public bool ShowBackButton
        {
            get => _showBackButton;
            set => SetProperty(ref _showBackButton, value);
        }

        /// <summary>
        /// Set only while the sort options list is shown.
        /// </summary>
        private bool _showSortDirection = false;
        public bool ShowSortDirection
        {
            get => _showSortDirection;
            set => SetProperty(ref _showSortDirection, value);
        }
        
        /// <summary>
        /// Replaced by the incoming parameter's direction in Initialize.
        /// </summary>
        private SortDirection _currentSortDirection = SortDirection.Asc;
        public SortDirection CurrentSortDirection
        {
            get => _currentSortDirection;
            set => SetProperty(ref _currentSortDirection, value);
        }

        private bool _showFilters = false;
        public bool ShowFilters
        {
            get => _showFilters;
            set => SetProperty(ref _showFilters, value);
        }

        private List<BaseSortFilterItem> _menuItems = new List<BaseSortFilterItem>();
        /// <summary>
        /// Always assigned a new list rather than edited in place, so SetProperty raises a change
        /// each time the level switches.
        /// </summary>
        public List<BaseSortFilterItem> MenuItems
        {
            get => _menuItems;
            set => SetProperty(ref _menuItems, value);
        }

        /// <summary>
        /// Created in Initialize and mutated in place by the toggle and apply methods, so those
        /// methods throw if called before Initialize.
        /// </summary>
        private SortAndFilterResult _sortAndFilterResult { get; set; }

        #endregion

        public SortAndFilterViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }

        #region lifecycle
        public override Task Initialize()
        {
            // Must run before every other method here, because they all rely on the working result
            // and the item lists built here.
            CurrentSortDirection = Parameter.SortDirection;
            ShowFilters = Parameter.ShowFilters;

            _sortAndFilterResult = new SortAndFilterResult
            {
                SortBySelection = Parameter.SelectedSort,
                FilterBySelection = Parameter.SelectedFilters,
                SortDirection = Parameter.SortDirection
            };

            SetupList();

            return base.Initialize();
        }
        #endregion

        #region helpers
        public void ToggleSortDirection()
        {
            // Flips the direction, for example Asc becomes Desc. It then writes the new direction
            // to the result and to every sort item so they display it, redraws the sort list and
            // reports the change.
            if(CurrentSortDirection == SortDirection.Asc)
                CurrentSortDirection = SortDirection.Desc;
            else
                CurrentSortDirection = SortDirection.Asc;

            _sortAndFilterResult.SortDirection = CurrentSortDirection;

            foreach (var sortItem in _sortItems)
            {
                sortItem.SortDirection = CurrentSortDirection;
            }

            SetListContent(SortFilterMenuItemType.Sort);
            Apply();
        }

        public void ResetList()
        {
            Title = Parameter?.Title;
            ShowBackButton = false;
            ShowSortDirection = false;

            // The summary is the converted sort option followed by the converted direction in
            // parentheses.
            var sortValue = $"{_converter.Convert(_sortAndFilterResult.SortBySelection, null)} ({_converter.Convert(_sortAndFilterResult.SortDirection, null)})";

            var items = new List<BaseSortFilterItem>
            {
                new SortFilterMenuItem(SortFilterMenuItemType.Sort, Sort_Filter_Sort_By, sortValue, SettingsIcon.Sort, e =>
                {
                    SetListContent(e);
                    return Task.CompletedTask;
                })
            };

            if (FeatureToggle.MeasurementFilterOptionsEnabled && ShowFilters)
            {
                int flagCount = CountSetFlags(_sortAndFilterResult.FilterBySelection);
                // With 0 flags this shows the no-filters text, and with 1 it shows that flag's
                // converted name. With more it fills the count into Sort_Filter_Num_Filters; for
                // example, three set flags give the format with 3.
                string filterValue = flagCount switch
                {
                    0 => Sort_Filter_No_Filters,
                    1 => _converter.Convert(_sortAndFilterResult.FilterBySelection, null),
                    _ => string.Format(Sort_Filter_Num_Filters, flagCount),
                };

                items.Add(new SortFilterMenuItem(SortFilterMenuItemType.Filter, Sort_Filter_Filter_By, filterValue, SettingsIcon.Filter, e =>
                {
                    SetListContent(e);
                    return Task.CompletedTask;
                }));
            }

            MenuItems = items;
        }

        /// <summary>
        /// Counts the defined enum members whose bits are all present in flags. HasFlag of the zero
        /// member is always true, so that member is skipped. A defined member combining several
        /// bits is also counted once all its bits are set, on top of its single-bit parts.
        /// </summary>
        static int CountSetFlags(Enum flags)
        {
            int count = 0;
            foreach (Enum value in Enum.GetValues(flags.GetType()))
            {
                if (flags.HasFlag(value) && !value.Equals(Enum.ToObject(flags.GetType(), 0))) // Exclude `None`
                {
                    count++;
                }
            }
            return count;
        }
        #endregion

        #region privates

        /// <summary>
        /// Built once in SetupList and reused on each visit to a sub-list, so each item's Selected
        /// state carries across navigation.
        /// </summary>
        IList<SortItem> _sortItems = new List<SortItem>();
        IList<FilterItem> _filterItems = new List<FilterItem>();
        readonly EnumStringConverter _converter = new EnumStringConverter();

        private void SetupList()
        {
            var sortOptions = Enum.GetValues<SortBy>();
            var filterOptions = Enum.GetValues<FilterBy>();

            var sortItems = sortOptions
                .Select(x => new SortItem(
                    enumValue: x,
                    title: _converter.Convert(x, null),
                    selected: Parameter.SelectedSort.Equals(x),
                    sortDirection: Parameter.SortDirection,
                    onClickAction: e =>
                    {
                        ApplySort(e);
                        return Task.CompletedTask;
                    }));

            _sortItems = new List<SortItem>(sortItems);

            var filterItems = filterOptions
                .Where(x => !string.IsNullOrEmpty(_converter.Convert(x, null)))
                .Select(x => new FilterItem(
                    enumValue: x,
                    title: _converter.Convert(x, null),
                    selected: Parameter.SelectedFilters.HasFlag(x),
                    onClickAction: e =>
                    {
                        ApplyFilter((FilterBy)e);
                        return Task.CompletedTask;
                    }));

            _filterItems = new List<FilterItem>(filterItems);

            ResetList();
        }

        /// <summary>
        /// Takes Enum so the menu items' callbacks can pass their SortFilterMenuItemType. Any other
        /// value only shows the back button and leaves Title and MenuItems unchanged.
        /// </summary>
        private void SetListContent(Enum selectedList)
        {
            ShowBackButton = true;

            switch (selectedList)
            {
                case SortFilterMenuItemType.Sort:
                    Title = Sort_Filter_Sort_Options;
                    ShowSortDirection = true;

                    MenuItems = new List<BaseSortFilterItem>(_sortItems);
                    break;
                case SortFilterMenuItemType.Filter:
                    Title = Sort_Filter_Filter_Options;

                    MenuItems = new List<BaseSortFilterItem>(_filterItems);
                    break;
            }
        }

        private void ApplySort(Enum value)
        {
            // The cast assumes the value comes from a SortItem created in SetupList, whose value
            // is a SortBy.
            _sortAndFilterResult.SortBySelection = (SortBy)value;
            foreach (var sortItem in _sortItems)
                sortItem.Selected = sortItem.EnumValue == value;

            SetListContent(SortFilterMenuItemType.Sort);
            Apply();
        }

        private void ApplyFilter(FilterBy value)
        {
            // Toggles one flag. For example, with selection A and value A the selection becomes
            // empty; with value B it becomes A|B.
            if (_sortAndFilterResult.FilterBySelection.HasFlag(value))
                _sortAndFilterResult.FilterBySelection &= ~value;
            else
                _sortAndFilterResult.FilterBySelection |= value;

            foreach (var filterItem in _filterItems)
                filterItem.Selected = _sortAndFilterResult.FilterBySelection.HasFlag(filterItem.EnumValue);

            Apply();
            SetListContent(SortFilterMenuItemType.Filter);
        }

        private void Apply()
        {
            // Reports immediately on each change. Result is set to the shared working object
            // rather than a copy, and DoReturn is called with true.
            Result = _sortAndFilterResult;
            DoReturn(true);
        }

        #endregion
    }

    /// <summary>
    /// Mutable, so the view model can update a single instance in place as selections change.
    /// </summary>
    public class SortAndFilterResult
    {
        public SortBy SortBySelection { get; set; }
        public FilterBy FilterBySelection { get; set; }
        public SortDirection SortDirection { get; set; }
    }
}
