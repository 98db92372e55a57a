/*
 * Shared base for screens that list saved measurements with search, sort and filter. Changing the
 * search text, sort field, sort direction or filters through the properties saves the value and
 * calls the subclass's Refresh. ViewAppearing restores the saved values into the fields without
 * triggering Refresh. SortAndFilterCommand opens the sort-and-filter dialog, and its result comes
 * back through OnResultReturned into the same setters. A messenger subscription made when the view
 * is created calls RebuildData on each refresh message and is dropped when the view finishes.
 */
using SolsaVel.Core.Controls;
using SolsaVel.Core.Database.Models;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Dialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Channels;
using System.Threading.Tasks;


namespace SolsaVel.Core.ViewModels.Measurement
{
    /// <summary>
    /// Subclasses supply Refresh, RebuildData and OnItemSelected and fill Items. This class holds
    /// the list state and saves it.
    /// </summary>
    public abstract class MeasurementFolderManagementViewModel<TParam, TResult> : BaseViewModelReturn<TParam, TResult>
    {
        protected readonly IFileService _fileService;
        protected readonly IMvxMessenger _messengerService;

        protected MeasurementFolderManagementViewModel(IMvxNavigationService navigationService, IMvxMessenger messengerService, IFileService fileService) : base(navigationService)
        {
            _fileService = fileService;
            _messengerService = messengerService;
        }
        
        /// <summary>
        /// The token is kept so the subscription is made only once and can be disposed when the
        /// view finishes.
        /// </summary>
        private MvxSubscriptionToken _refreshMessageToken;

        #region Properties
        private BravodexObservableCollection<BaseLoadItem> _items = new BravodexObservableCollection<BaseLoadItem>();
        public BravodexObservableCollection<BaseLoadItem> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }
        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }
        private string _emptyTitle;
        public string EmptyTitle
        {
            get => _emptyTitle;
            set => SetProperty(ref _emptyTitle, value);
        }
        private string _emptyBody;
        public string EmptyBody
        {
            get => _emptyBody;
            set => SetProperty(ref _emptyBody, value);
        }
        
        /// <summary>
        /// SearchPersist is static, so the last search outlives this instance. It is shared by
        /// every screen with the same TParam and TResult, because each closed generic type has its
        /// own copy.
        /// </summary>
        protected static string SearchPersist;
        private string _currentSearch = "";
        public string CurrentSearch 
        { 
            get => _currentSearch;
            // Every assignment, even of an equal value, stores the search in SearchPersist and
            // runs Refresh. The sort, direction and filter setters behave the same way but save to
            // AppDeviceSettings.
            set
            {
                SetProperty(ref _currentSearch, value);
                SearchPersist = value;
                Refresh();
            }
        }
        
        private SortBy _currentSort = SortBy.Name;
        public SortBy CurrentSort 
        { 
            get => _currentSort;
            set
            {
                SetProperty(ref _currentSort, value);
                AppDeviceSettings.LoadMeasurementsSortBy = value;
                Refresh();
            }
        }

        private bool _isAscending;

        public bool IsAscending
        {
            get => _isAscending;
            set
            {
                SetProperty(ref _isAscending, value);
                AppDeviceSettings.LoadMeasurementsIsAscending = value;
                Refresh();
            }
        }
        
        private FilterBy _currentFilters = FilterBy.None;
        public FilterBy CurrentFilters 
        { 
            get => _currentFilters;
            set
            {
                SetProperty(ref _currentFilters, value);
                AppDeviceSettings.LoadMeasurementsFilterBy = value;
                Refresh();
            }
        }
        protected static Grouping FolderPersist;
        private string _searchPlaceholder;
        public string SearchPlaceholder 
        { 
            get => _searchPlaceholder;
            set => SetProperty(ref _searchPlaceholder, value);
        }
        /// <summary>
        /// This flag is passed into the sort dialog parameters, and subclasses can set it to false.
        /// </summary>
        protected bool _showFilters = true;

        private bool _isBusy = false;
        public bool IsBusy 
        { 
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }
        private IMvxCommand<BaseLoadItem> _itemSelectedCommand;
        public IMvxCommand<BaseLoadItem> ItemSelectedCommand => _itemSelectedCommand ?? (_itemSelectedCommand = new MvxAsyncCommand<BaseLoadItem>(item => OnItemSelected(item)));
        
        private IMvxCommand _sortAndFilterCommand;
        public IMvxCommand SortAndFilterCommand => _sortAndFilterCommand ?? (_sortAndFilterCommand = new MvxAsyncCommand(OnSortAndFilter));
        private IMvxCommand<SortAndFilterResult> _setSortAndFilterCommand;
        public IMvxCommand<SortAndFilterResult> SetSortAndFilterCommand => _setSortAndFilterCommand ?? (_setSortAndFilterCommand = new MvxCommand<SortAndFilterResult>(OnSetSortAndFilter));
        
        #endregion
        
        #region Data

        protected List<MeasurementEntry> _allMeasurements = new List<MeasurementEntry>();
        protected List<Grouping> _allGroupings = new List<Grouping>();
        #endregion

        public override async Task Initialize()
        {
            AnalyticsService.Track(AnalyticsConstants.UserEvents.ViewedFilesEvent);
            AnalyticsService.TrackScreen(ScreenName);

            await base.Initialize();
            await Task.Yield();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // The fields are set directly, so the setters' saving and Refresh calls are skipped
            // here. SearchPersist is null until a search is first set; in that case the current
            // value is kept.
            _currentSearch = SearchPersist ?? CurrentSearch;
            _isAscending = AppDeviceSettings.LoadMeasurementsIsAscending;
            _currentSort = AppDeviceSettings.LoadMeasurementsSortBy;
            _currentFilters = AppDeviceSettings.LoadMeasurementsFilterBy;
            // These notifications let bound views show the restored values.
            RaisePropertyChanged(() => CurrentSearch);
            RaisePropertyChanged(() => IsAscending);
            RaisePropertyChanged(() => CurrentSort);
        }

        #region Abstracts
        protected abstract void Refresh();
        protected abstract void RebuildData();
        #endregion

        #region Commands

        private async Task OnSortAndFilter()
        {
            // Listening starts before navigation so the dialog's result message reaches
            // OnResultReturned.
            StartListeningForReturnResults();
            var sortDirection = (IsAscending) ? SortDirection.Asc : SortDirection.Desc;
            // When filter options are toggled off, the dialog is titled as sort options only.
            var title = FeatureToggle.MeasurementFilterOptionsEnabled ? Localisation.Sort_Filter_Title : Localisation.Sort_Filter_Sort_Options;
            var param = new SortAndFilterParameters(title, CurrentSort, CurrentFilters, sortDirection, _showFilters);
            await NavigationService.Navigate<SortAndFilterViewModel, SortAndFilterParameters>(param);
        }
        
        private void OnSetSortAndFilter(SortAndFilterResult result)
        {
            if(result == null)
                return;
            // Each of these setters saves its value and calls Refresh, so applying one result
            // refreshes three times: for sort, then filters, then direction.
            CurrentSort = result.SortBySelection;
            CurrentFilters = result.FilterBySelection;
            IsAscending = result.SortDirection == SortDirection.Asc;
        }
        
        protected override Task OnResultReturned(ViewModelResultMessage message)
        {
            // Only results from the sort-and-filter dialog are handled; messages from other
            // screens are ignored.
            if(message.IsFrom<SortAndFilterViewModel>())
            {
                var result = message.GetResult<SortAndFilterResult>(false);
                SetSortAndFilterCommand?.Execute(result);
            }
            return Task.CompletedTask;
        }
        #endregion
        
        protected abstract Task OnItemSelected(BaseLoadItem item);

        protected void RefreshEmptyText()
        {
            var title = string.Empty;
            var body = string.Empty;
            // Empty-state text appears only when Items is empty. With search text there is a
            // no-results title and no body; otherwise the general empty title and body are shown.
            // A non-empty list clears both to empty strings.
            if (Items.Count == 0)
            {
                if (!string.IsNullOrEmpty(_currentSearch))
                {
                    title = Localisation.Load_Measurement_Empty_Title_Results;
                }
                else
                {
                    title = Localisation.Load_Measurement_Empty_Title;
                    body = Localisation.Load_Measurement_Empty_Body;
                }
            }

            EmptyTitle = title;
            EmptyBody = body;
        }

        public override void ViewCreated()
        {
            base.ViewCreated();
            // The ??= stops repeated ViewCreated calls from adding subscriptions, and messages are
            // delivered on the main thread.
            _refreshMessageToken ??= _messengerService.SubscribeOnMainThread<RefreshSavedMeasurementsMessage>(OnRefreshMessage);
        }

        private void OnRefreshMessage(RefreshSavedMeasurementsMessage message)
        {
            RebuildData();
        }
        
        public override void ViewDestroy(bool viewFinishing = true)
        {
            // When the view is destroyed without finishing, the token is kept. The existing
            // subscription then stays, and ViewCreated does not subscribe again.
            if (viewFinishing)
            {
                _refreshMessageToken?.Dispose();
                _refreshMessageToken = null;
            }
            base.ViewDestroy(viewFinishing);
        }
    }
}
