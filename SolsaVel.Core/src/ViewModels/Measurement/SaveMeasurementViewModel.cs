/*
 * Lets the user pick a folder (a Grouping) and name a measurement before saving it, and create new
 * folders along the way. Initialization marks the view busy and starts a background load of all
 * measurements and groupings. That load picks a starting grouping and then builds the
 * GroupingLoadItem rows, and the busy flag keeps SaveCommand disabled until it ends. Saving and
 * adding a folder both subscribe for return results and then navigate to NameProjectItemViewModel.
 * OnResultReturned branches on the parameter Type: Project creates or selects a folder, and any
 * other type saves the measurement into CurrentGrouping and closes with the saved entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SolsaVel.Core.Database.Models;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Dialogs;
using SolsaVel.Core.ViewModels.Project;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.ViewModels.Measurement {
    public class SaveMeasurementViewModel : MeasurementFolderManagementViewModel<MeasurementSaveParameter, MeasurementEntry> {
        readonly IDialogService _dialogService;
        readonly IDateTimeService _dateTimeService;

        Grouping _currentGrouping;

        public virtual Grouping CurrentGrouping {
            get => _currentGrouping;
            set => SetProperty(ref _currentGrouping, value);
        }

        IMvxAsyncCommand _addFolderCommand;

        public IMvxAsyncCommand AddFolderCommand => _addFolderCommand ?? (_addFolderCommand = new MvxAsyncCommand(OnAddFolder));

        IMvxAsyncCommand _saveCommand;

        /// <summary>
        /// CanExecute reads IsBusy only when queried, so each place that changes IsBusy calls
        /// RaiseCanExecuteChanged afterwards so that bound controls check it again.
        /// </summary>
        public IMvxAsyncCommand SaveCommand => _saveCommand ?? (_saveCommand = new MvxAsyncCommand(OnSave, () => !IsBusy));

        public SaveMeasurementViewModel(
            IDateTimeService dateTimeService,
            IDialogService dialogService,
            IFileService fileService,
            IMvxMessenger messengerService,
            IMvxNavigationService navigationService) : base(navigationService, messengerService, fileService) {
            _dialogService = dialogService;
            _dateTimeService = dateTimeService;

            _showFilters = false;
        }

        public override async Task Initialize() {
            await base.Initialize();
            await _fileService.Initialize();
            
            Title = Localisation.Save_Measurement_Title;
            SearchPlaceholder = Localisation.Save_Measurement_Search_Placeholder;

            // Set before RebuildData because that load runs in the background and clears the flag
            // in its finally block, so Save stays disabled until the data is ready.
            IsBusy = true;
            CurrentFilters = FilterBy.None;

            RebuildData();
        }
        
        private async Task OnSave() {
            // Ignores a second tap while a load, a name dialog or a save is still in progress.
            if (IsBusy) {
                return;
            }

            IsBusy = true;
            SaveCommand?.RaiseCanExecuteChanged();

            // Subscribes before navigating so the name dialog's result reaches OnResultReturned,
            // which stops listening again.
            StartListeningForReturnResults();
            
            List<MeasurementEntry> allMeasurementsInGrouping = await _fileService.GetAllFilesInGrouping(CurrentGrouping);

            // The suggested name falls back from the parameter's CurrentName to its BaseLayer name
            // to an empty string, and the names of measurements already in the current grouping go
            // in as InvalidValues.
            NameProjectItemParameter param = new NameProjectItemParameter() {
                Type = NewProjectItemType.File,
                Title = string.Format(Localisation.New_Project_Item_Name, Localisation.File),
                CurrentName = Parameter?.CurrentName ?? Parameter?.BaseLayer?.Name ?? string.Empty,
                InvalidValues = new List<string>(allMeasurementsInGrouping.Select(x => x.MeasurementDto?.Name))
            };
            await NavigationService.Navigate<NameProjectItemViewModel, NameProjectItemParameter>(param);
        }

        protected override Task OnItemSelected(BaseLoadItem item) {
            // Only grouping rows change the selection; any other item type is ignored.
            if (item is GroupingLoadItem groupingLoadItem) {
                CurrentGrouping = groupingLoadItem.Grouping;
                RaisePropertyChanged(nameof(Items));
            }
            return Task.CompletedTask;
        }

        protected override void Refresh() {
            Items.Clear();

            List<Grouping> allGroupings = new List<Grouping>();
            allGroupings.AddRange(_allGroupings);

            string search = CurrentSearch?.ToLower();
            if (!string.IsNullOrEmpty(search)) {
                // Case-insensitive substring match on the name, but the current grouping is kept
                // even when it does not match, so the selection stays in the list.
                allGroupings = allGroupings.Where(g => g.Name.ToLower().Contains(search) || g.ID == CurrentGrouping.ID).ToList();
            }

            List<GroupingLoadItem> selectableGroupings = new List<GroupingLoadItem>();
            selectableGroupings.AddRange(allGroupings.Select(g => {
                // Max over a grouping with no measurements, or with only null dates, yields null,
                // so each of these three dates falls back to the grouping's CreatedAt; for
                // example, an empty folder shows its creation time in all three.
                DateTime? lastUpdated = _allMeasurements.Where(m => m.Grouping?.ID == g.ID).Max(m => m.MeasurementDto?.GetDate()) ?? g.CreatedAt;
                DateTime? lastModified = _allMeasurements.Where(m => m.Grouping?.ID == g.ID).Max(m => m.MeasurementDto?.GetCreatedAt()) ?? g.CreatedAt;
                DateTime? lastSynced = _allMeasurements.Where(m => m.Grouping?.ID == g.ID).Max(m => m.MeasurementDto?.GetLastModified()) ?? g.CreatedAt;
                int measurements = _allMeasurements.Count(m => m.Grouping?.ID == g.ID);
                // Each of the blueprint, floorplan and background flags is true when at least one
                // measurement in the grouping has HasLayers, IsFloorplan or HasBackground set,
                // respectively.
                bool containsBlueprints = _allMeasurements.Any(m => m.Grouping?.ID == g.ID && m.MeasurementDto?.HasLayers == true);
                bool containsFloorplans = _allMeasurements.Any(m => m.Grouping?.ID == g.ID && m.MeasurementDto?.IsFloorplan == true);
                return new GroupingLoadItem(g, lastUpdated, measurements, lastModified, lastSynced, false, containsBlueprints, _allMeasurements.Any(m => m.Grouping?.ID == g.ID && m.MeasurementDto?.HasBackground == true), containsFloorplans);
            }));

            // Creation, LastOpened and LastModified sort by date, and every other SortBy value
            // sorts by name; IsAscending sets the direction in both cases.
            selectableGroupings.Sort((x, y) => CurrentSort switch {
                SortBy.Creation or SortBy.LastOpened or SortBy.LastModified => x.CompareByDate(y, IsAscending),
                _ => x.CompareByName(y, IsAscending),
            });

            Items.AddRange(selectableGroupings);
            RaisePropertyChanged(() => CurrentGrouping);
            RefreshEmptyText();
        }

        protected override void RebuildData() {
            // Fire-and-forget: Initialize returns before this finishes, and any exception is
            // logged here rather than reaching the caller.
            Task.Run(async () => {
                try {
                    await _fileService.Initialize();
                    
                    // Both requests start before either is awaited, so the two loads run at the
                    // same time, and reading Result afterwards does not block because WhenAll has
                    // completed.
                    Task<List<MeasurementEntry>> allMeasurementsRequest = _fileService.GetAllFiles();
                    Task<List<Grouping>> allGroupingsRequest = _fileService.GetAllGroupings();
                    
                    await Task.WhenAll(allMeasurementsRequest, allGroupingsRequest);

                    _allMeasurements = allMeasurementsRequest.Result;
                    _allGroupings = allGroupingsRequest.Result;
                    
                    // Must run before Refresh, whose search filter compares against
                    // CurrentGrouping.ID.
                    await SetCurrentGrouping();

                    Refresh();
                } catch (Exception e) {
                    Logger.Singleton.Error(nameof(SaveMeasurementViewModel), $"Error Rebuilding Data -> {e.Message}");
                    Logger.Singleton.LogSilentException(e);
                } finally {
                    // Runs on success or failure, so Save is re-enabled even when loading threw.
                    IsBusy = false;
                    SaveCommand?.RaiseCanExecuteChanged();
                }
            });
        }

        /// <summary>
        /// Selection order is the project passed in the parameter, then the grouping whose name
        /// equals AppDeviceSettings.MostRecentProject, then one named "Default", which is created
        /// and saved if none exists.
        /// </summary>
        async Task SetCurrentGrouping() {
            CurrentGrouping = Parameter?.CurrentProject ?? _allGroupings?.FirstOrDefault(x => x.Name == AppDeviceSettings.MostRecentProject);

            if (CurrentGrouping == null) {
                Grouping defaultGrouping = _allGroupings?.FirstOrDefault(x => x.Name == "Default");

                if (defaultGrouping == null) {
                    defaultGrouping = new Grouping {
                        Name = "Default",
                        CreatedAt = _dateTimeService.UtcNow
                    };
                    // The count returned by SaveGrouping is not checked here; the new grouping is
                    // selected either way.
                    await _fileService.SaveGrouping(defaultGrouping);
                }

                CurrentGrouping = defaultGrouping;
            }
        }

        protected override async Task OnResultReturned(ViewModelResultMessage message) {
            // Base handling runs first, and this override only reacts to results from
            // NameProjectItemViewModel.
            await base.OnResultReturned(message);
            if (message.IsFrom<NameProjectItemViewModel>()) {
                // Stops listening at once so that one dialog result is handled only once.
                StopListeningForReturnResults();

                // An unexpected parameter, or a name that is blank after trimming, cancels the
                // action and clears the busy state.
                if (message.Parameters is not NameProjectItemParameter parameters) {
                    IsBusy = false;
                    SaveCommand?.RaiseCanExecuteChanged();
                    return;
                };

                string? name = (message.Result as string)?.Trim();
                if (string.IsNullOrEmpty(name)) {
                    IsBusy = false;
                    SaveCommand?.RaiseCanExecuteChanged();
                    return;
                }

                // Project comes from OnAddFolder naming a new folder; any other Type is the
                // measurement name requested by OnSave.
                if (parameters.Type == NewProjectItemType.Project) {
                    // The duplicate check is an exact, case-sensitive match against the rows
                    // currently in Items, and on a match the existing folder is selected instead
                    // of a new one being created.
                    BaseLoadItem? existing = Items.FirstOrDefault(x => x.Name == name);
                    if (existing != null) {
                        await _dialogService.ShowOkAsync(Localisation.Select_Grouping_Dialog_Duplicate_Title, string.Format(Localisation.Select_Grouping_Dialog_Duplicate_Body, name));
                        CurrentGrouping = (Items.FirstOrDefault(x => x.Name == name) as GroupingLoadItem)?.Grouping;
                        await RaisePropertyChanged(nameof(Items));
                        await RaisePropertyChanged(() => CurrentGrouping);
                    } else {
                        Grouping grouping = new Grouping {
                            Name = name,
                            CreatedAt = _dateTimeService.UtcNow
                        };
                        // Only a positive count counts as success; otherwise nothing is selected
                        // or added and only the busy flag is cleared.
                        int added = await _fileService.SaveGrouping(grouping);

                        if (added > 0) {
                            CurrentGrouping = grouping;
                            GroupingLoadItem selectableGrouping = new GroupingLoadItem(grouping, DateTime.UtcNow, 0, null, null, false, false, false, false);
                            // Inserted at the top without re-sorting, with zero measurements and
                            // null modified and synced dates.
                            Items.Insert(0, selectableGrouping);

                            await RaisePropertyChanged(() => Items);
                            await RaisePropertyChanged(() => CurrentGrouping);

                            AnalyticsService.Track(AnalyticsConstants.UserEvents.CreatedFolderEvent, (AnalyticsConstants.Properties.NameProperty, grouping.Name), (AnalyticsConstants.Properties.ContextProperty, AnalyticsConstants.Values.SaveScreenValue));
                        }
                    }
                    IsBusy = false;
                    SaveCommand?.RaiseCanExecuteChanged();
                } else {
                    // Running the save alongside a 500 ms delay makes this branch take at least
                    // half a second, and IsBusy is not reset here because the view model closes
                    // with the saved entry.
                    Task minWait = Task.Delay(500);
                    Task<MeasurementEntry> saveTask = _fileService.Save(name.Trim(), Parameter, CurrentGrouping);
                    await Task.WhenAll(minWait, saveTask);
                    await CloseWithResult(saveTask.Result);
                }
            }
        }

        private async Task OnAddFolder() {
            if (IsBusy) {
                return;
            }

            IsBusy = true;
            SaveCommand?.RaiseCanExecuteChanged();
            StartListeningForReturnResults();

            // Unlike OnSave, no current name or invalid values are passed, and duplicate names are
            // handled in OnResultReturned.
            NameProjectItemParameter param = new NameProjectItemParameter() {
                Type = NewProjectItemType.Project,
                Title = string.Format(Localisation.New_Project_Item_Name, Localisation.Folder)
            };
            await NavigationService.Navigate<NameProjectItemViewModel, NameProjectItemParameter>(param);
        }
    }
}
