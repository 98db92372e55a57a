/*
 * Drives a screen that lists saved measurements, folders (groupings) and autosaves, either at the
 * root when Parameter is null or inside the one grouping passed as Parameter. RebuildData reads
 * files, groupings, autosaves and the restore count from the file service on a background task. On
 * the main thread it stores them in cached lists, and Refresh filters, sorts and pushes those
 * lists into Items. Each item action changes storage through the file service or the folders
 * controller, then bumps _listVersion and patches the cached lists before calling Refresh. Child
 * screens report back through OnResultReturned, which needs StartListeningForReturnResults to be
 * called before navigating and stops listening when a matching result arrives. In multi-select
 * mode, choices are kept in the shared selected-items service and handed to
 * MeasurementModeViewModel together.
 */
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Controls;
using SolsaVel.Core.Database;
using SolsaVel.Core.Database.Models;
using SolsaVel.Core.Database.TableModels;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Models;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Services.Models.Export;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Dialogs;
using SolsaVel.Core.ViewModels.Dialogs.ColorPicker;
using SolsaVel.Core.ViewModels.Measurement.SettingOut;
using SolsaVel.Core.ViewModels.Settings;
using SolsaVel.Core.ViewModels.Project;
using BravaFen;
using Microsoft.Maui.ApplicationModel;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using SkiaScene;

namespace SolsaVel.Core.ViewModels.Measurement;

/// <summary>
/// Parameter is the Grouping whose contents are shown, or null for the root list, and the screen's
/// result is a list of loaded measurements popped back to MeasurementModeViewModel.
/// </summary>
public class MeasurementFoldersViewModel : MeasurementFolderManagementViewModel<Grouping, List<MeasurementLoadResult>>
{
    /// <summary>
    /// Entries shown by the settings-list screen that OnFilesActions opens; the chosen value comes
    /// back in OnResultReturned and is dispatched to the matching command, while None is hidden by
    /// the visibility filter.
    /// </summary>
    public enum FileActions
    {
        None,
        Rename,
        Color,
        MoveTo,
        Export,
        Layout,
        Floorplan,
        Delete
    }

    public enum CsvActions
    {
        None,
        Rename,
        Duplicate,
        Export,
        Delete
    }

    private readonly IDialogService _dialogService;
    private readonly IDateTimeService _dateTimeService;
    private readonly IPermissionsService _permissionService;
    private readonly IExportService _exportService;
    private readonly IToastService _toastService;
    private readonly IMeasurementFoldersController _measurementFoldersController;
    private readonly ISelectedItemsService _selectedItemsService;
    /// <summary>
    /// Read only in OnFilesActions, where CurrentModule()?.IsProModule decides whether the Layout
    /// action is enabled.
    /// </summary>
    private readonly ICalnoFen _deviceController;

    /// <summary>
    /// The item the actions list was opened for. OnFilesActions sets it before navigating, and
    /// OnResultReturned consumes and clears it. While it is null, list results are ignored.
    /// </summary>
    private BaseLoadItem _fileActionContext;
    // Counts the loads and the changes made to the lists in between, so a load that read storage before a change does not undo it.
    private int _listVersion;
    /// <summary>
    /// Set false just before navigating into a child folder and true again in ViewAppearing; while
    /// false, OnResultReturned handles only export-service messages and returns before the other
    /// branches.
    /// </summary>
    private bool IsActiveFolderView { get; set; } = true;

    private System.Drawing.Rectangle _exportBounds;

    private IMvxCommand<GroupingLoadItem> _groupingSelectedCommand;
    private IMvxCommand<BaseLoadItem> _renameItemCommand;
    private IMvxCommand<BaseLoadItem> _deleteItemCommand;
    private IMvxCommand<BaseLoadItem> _moveItemCommand;
    private IMvxAsyncCommand _addFolderCommand;
    private IMvxCommand<BaseLoadItem> _layoutModeCommand;
    private IMvxCommand<BaseLoadItem> _openAsFloorplanCommand;
    private IMvxCommand<BaseLoadItem> _exportItemCommand;
    private IMvxCommand<BaseLoadItem> _colorItemCommand;
    private IMvxCommand _restoreFilesCommand;
    private IMvxCommand _exportFilesCommand;
    private IMvxCommand<BaseLoadItem> _filesActionsCommand;
    /// <summary>
    /// The view subscribes to this interaction; it is raised with the list index of a folder after
    /// the add-folder dialog returns.
    /// </summary>
    private MvxInteraction<int> _scrollToIndex;

    /// <inheritdoc />
    protected override string ScreenName => base.ScreenName ?? "";
    protected override bool CustomScreenNameTracking => true;

    /// <inheritdoc />
    public override bool WaitToFullyClose => IsMultiSelect;

    /// <summary>
    /// True from starting an export until the export service reports back; while true,
    /// ViewAppearing skips RebuildData so the list is not reloaded in the middle of an export.
    /// </summary>
    private bool IsExporting { get; set; }

    /// <summary>
    /// Starts empty so Refresh can run before the first load completes; RebuildData replaces it
    /// with the stored autosaves.
    /// </summary>
    private List<AutoSaveMeasurement> _allAutoSaveMeasurements = new();
    /// <summary>
    /// Loaded from GetRestoreFilesCount, raised locally on each delete, and zeroed after a restore.
    /// </summary>
    private int _restoreCount;
    private bool _isMultiSelect = false;
    /// <summary>
    /// Backing fields for HasNoMeasurementsInGroup and HasNoMeasurementsInSearch, which only the
    /// in-folder branch of Refresh sets.
    /// </summary>
    private bool _hasMeasurementsInGroup;
    private bool _hasMeasurementsInSearch;

    /// <summary>
    /// Save and retrieve straight from the shared instance as the files and folders screens are the only ones using it,
    /// and this means it will be kept alive between app opens
    /// </summary>
    public List<BaseLoadItem> SelectedItems => _selectedItemsService.SelectedItems;
    /// <summary>
    /// Loaded results that travel alongside SelectedItems; a tapped measurement is added to both at
    /// once, while a selected folder's measurements are loaded into this list only in
    /// OnExportFiles.
    /// </summary>
    public List<MeasurementLoadResult> SelectedMeasurements => _selectedItemsService.SelectedMeasurements;

    public System.Drawing.Rectangle ExportBounds
    {
        get => _exportBounds;
        set => SetProperty(ref _exportBounds, value);
    }

    public int RestoreCount
    {
        get => _restoreCount;
        set => SetProperty(ref _restoreCount, value);
    }

    public bool IsMultiSelect
    {
        get => _isMultiSelect;
        set => SetProperty(ref _isMultiSelect, value);
    }

    public bool HasNoMeasurementsInGroup
    {
        get => _hasMeasurementsInGroup;
        set => SetProperty(ref _hasMeasurementsInGroup, value);
    }

    public bool HasNoMeasurementsInSearch
    {
        get => _hasMeasurementsInSearch;
        set => SetProperty(ref _hasMeasurementsInSearch, value);
    }

    /// <summary>
    /// Each command is created on first access and then reused, so RaiseCanExecuteChanged on
    /// ExportFilesCommand reaches the same instance the view bound to.
    /// </summary>
    public IMvxCommand<GroupingLoadItem> GroupingSelectedCommand => _groupingSelectedCommand ??= new MvxCommand<GroupingLoadItem>(OnGroupingSelected);
    public IMvxCommand<BaseLoadItem> RenameItemCommand => _renameItemCommand ??= new MvxAsyncCommand<BaseLoadItem>(OnRenameItem);
    public IMvxCommand<BaseLoadItem> DeleteItemCommand => _deleteItemCommand ??= new MvxAsyncCommand<BaseLoadItem>(OnDeleteItem);
    public IMvxCommand<BaseLoadItem> MoveItemCommand => _moveItemCommand ??= new MvxAsyncCommand<BaseLoadItem>(OnMoveItem);
    public IMvxAsyncCommand AddFolderCommand => _addFolderCommand ??= new MvxAsyncCommand(OnAddFolder);
    public IMvxCommand<BaseLoadItem> LayoutModeCommand => _layoutModeCommand ??= new MvxAsyncCommand<BaseLoadItem>(OnLayoutMode);
    public IMvxCommand<BaseLoadItem> OpenAsFloorPlanCommand => _openAsFloorplanCommand ??= new MvxAsyncCommand<BaseLoadItem>(OnOpenAsFloorPlan);
    public IMvxCommand<BaseLoadItem> ExportItemCommand => _exportItemCommand ??= new MvxAsyncCommand<BaseLoadItem>(OnExportItem);
    public IMvxCommand<BaseLoadItem> ColorItemCommand => _colorItemCommand ??= new MvxAsyncCommand<BaseLoadItem>(OnColorItem);
    public IMvxCommand RestoreFilesCommand => _restoreFilesCommand ??= new MvxAsyncCommand(OnRestoreFiles);
    /// <summary>
    /// Executable only while something is selected. SelectedItems is a plain List with no change
    /// events, so each place that edits the selection calls RaiseCanExecuteChanged itself.
    /// </summary>
    public IMvxCommand ExportFilesCommand => _exportFilesCommand ??= new MvxAsyncCommand(OnExportFiles, () => SelectedItems.Count > 0);
    public IMvxCommand<BaseLoadItem> FilesActionsCommand => _filesActionsCommand ??= new MvxAsyncCommand<BaseLoadItem>(OnFilesActions);

    public MvxInteraction<int> ScrollToIndex => _scrollToIndex ??= new MvxInteraction<int>();

    /// <summary>
    /// Constructor
    /// </summary>
    public MeasurementFoldersViewModel(
        IPermissionsService permissionsService,
        IDialogService dialogService,
        IFileService fileService,
        IDateTimeService dateTimeService,
        IMvxNavigationService navigationService,
        IMvxMessenger messengerService,
        IExportService exportService,
        IToastService toastService,
        IMeasurementFoldersController measurementFoldersController,
        ISelectedItemsService selectedItemsService,
        ICalnoFen deviceController
    ) : base(navigationService, messengerService, fileService)
    {
        _dialogService = dialogService;
        _dateTimeService = dateTimeService;
        _permissionService = permissionsService;
        _exportService = exportService;
        _toastService = toastService;
        _measurementFoldersController = measurementFoldersController;
        _selectedItemsService = selectedItemsService;
        _deviceController = deviceController;
    }

    /// <inheritdoc/>
    public override async Task Initialize()
    {
        // A parent folder screen sets IsMultiSelect on the child before navigating, so the flag is
        // already known here. Otherwise the title is the folder name, falling back to the generic
        // load title at the root or for an unnamed grouping.
        if (IsMultiSelect) Title = Localisation.Select_Measurements_Title;
        else Title = !string.IsNullOrEmpty(Parameter?.Name) ? Parameter.Name : Localisation.Load_Measurement_Title;
        // The placeholder text differs between the root list and the inside of a folder.
        SearchPlaceholder = Parameter is null
            ? Localisation.Load_Measurement_Search_Placeholder
            : Localisation.Load_Measurement_Search_Placeholder_Files;
        await base.Initialize();

        // The selection service outlives this screen, so only the root screen clears it on entry;
        // child folder screens keep the selections made at the root.
        if (Parameter is null)
        {
            SelectedItems.Clear();
            SelectedMeasurements.Clear();
        }
    }

    /// <inheritdoc />
    public override void ViewAppearing()
    {
        base.ViewAppearing();

        // Returning from a child folder screen makes this instance the active one again.
        IsActiveFolderView = true;
        // Reloads from storage on every appearance, except while an export is pending.
        if (!IsExporting) RebuildData();
        // Selections may have changed in a child folder screen that shares the selection service,
        // so the export button's state is re-evaluated.
        ExportFilesCommand.RaiseCanExecuteChanged();
    }

    /// <inheritdoc />
    protected override async Task OnResultReturned(ViewModelResultMessage message)
    {
        await base.OnResultReturned(message);

        // Export completion is checked before the IsActiveFolderView gate so it always clears the
        // exporting and busy flags.
        if (message.IsFromService<IExportService>())
        {
            StopListeningForReturnResults();
            IsExporting = false;
            IsBusy = false;
        }

        // While a child folder screen is on top, the remaining result types are left to that
        // instance.
        if (!IsActiveFolderView) return;
        
        if (message.IsFrom<SelectGroupingViewModel>())
        {
            StopListeningForReturnResults();

            Grouping newFolder = message.GetResult<Grouping>(true);
            MeasurementLoadItem fromItem = message.GetParameters<SelectGroupingParameter>()?.LoadItem;
            // A missing folder or a missing load item means the picker was cancelled, so nothing
            // is moved.
            if (newFolder is null || fromItem is null)
            {
                Logger.Singleton.Trace(nameof(MeasurementFoldersViewModel), "Move Cancelled");
                return;
            }

            // Only a measurement already inside a grouping with the same ID counts as unchanged; a
            // measurement at the root has no grouping and always proceeds to the move.
            if (fromItem.Measurement.Grouping is not null && fromItem.Measurement.Grouping.ID == newFolder.ID)
            {
                Logger.Singleton.Trace(nameof(MeasurementFoldersViewModel), "Move To Current - Do Nothing");
                return;
            }

            Logger.Singleton.Trace(nameof(MeasurementFoldersViewModel), $"Move To {newFolder.ID} - {newFolder.Name}");
            // On success the cached entry is patched instead of reloading. A target whose ID is
            // null stands for the root, so the entry's Grouping becomes null and the root branch
            // of Refresh then lists it.
            bool success = await _fileService.MoveMeasurement(fromItem, newFolder);
            if (success)
            {
                _listVersion++;
                MeasurementEntry raw = _allMeasurements.FirstOrDefault(x => x.MeasurementDto.ID == fromItem.Measurement.MeasurementDto.ID);
                if (raw is not null)
                {
                    raw.MeasurementDto.LastModified = _dateTimeService.UtcNow;
                    raw.MeasurementDto.Grouping = newFolder.ID;
                    raw.Grouping = newFolder.ID is null ? null : newFolder;
                }

                // A target folder that is not yet cached is added, so that Refresh can list it and
                // count the moved measurement.
                if (newFolder.ID is not null && !_allGroupings.Any(x => x.ID == newFolder.ID))
                    _allGroupings.Add(newFolder);
            }

            // Refresh runs whether or not the move succeeded.
            Refresh();
        }
        
        if (message.IsFrom<SettingsListViewModel>())
        {
            ListParameters parameters = message.GetParameters<ListParameters>();
            // Only results from the actions list opened by OnFilesActions are handled here; other
            // list screens leave listening on.
            if (parameters?.ListItemEnumType == typeof(FileActions) && _fileActionContext != null)
            {
                StopListeningForReturnResults();
                // The boxed enum is matched by constant patterns; None or any unlisted value runs
                // no command, but the context is still cleared.
                object result = message.GetResult<FileActions>(true);
                switch (result)
                {
                    case FileActions.Rename:
                        RenameItemCommand?.Execute(_fileActionContext);
                        break;
                    case FileActions.MoveTo:
                        MoveItemCommand?.Execute(_fileActionContext);
                        break;
                    case FileActions.Export:
                        ExportItemCommand?.Execute(_fileActionContext);
                        break;
                    case FileActions.Delete:
                        DeleteItemCommand?.Execute(_fileActionContext);
                        break;
                    case FileActions.Color:
                        ColorItemCommand?.Execute(_fileActionContext);
                        break;
                    case FileActions.Layout:
                        LayoutModeCommand?.Execute(_fileActionContext);
                        break;
                    case FileActions.Floorplan:
                        OpenAsFloorPlanCommand?.Execute(_fileActionContext);
                        break;
                }

                // Clearing the context stops a later list result from being applied to this item
                // again.
                _fileActionContext = null;
            }
        }

        if (message.IsFrom<NameProjectItemViewModel>())
        {
            StopListeningForReturnResults();
            object param = message.Parameters;
            // A result without the expected parameter type ends the wait, but nothing is created.
            if (param is not NameProjectItemParameter)
            {
                // If this becomes invalid then someone sent a NameProjectItemParameter but didn't respond to it, which
                // could affect the subsequent listener
                IsBusy = false;
                return;
            }

            // A blank or whitespace-only name means the dialog was dismissed, so the busy state
            // set by OnAddFolder is released.
            string name = (message.Result as string)?.Trim();
            if (string.IsNullOrEmpty(name))
            {
                IsBusy = false;
                return;
            }

            // Folder creation runs only when the dialog was opened with the Project type; file
            // renames return here too, but their work runs in ActionOnContinue.
            if (param is NameProjectItemParameter { Type: NewProjectItemType.Project })
            {
                // Duplicates are found by an exact, case-sensitive match against the names
                // currently shown in Items.
                BaseLoadItem existing = Items.FirstOrDefault(x => x.Name == name);
                if (existing is not null)
                {
                    await _dialogService.ShowOkAsync(Localisation.Add_Grouping_Dialog_Duplicate_Title, string.Format(Localisation.Add_Grouping_Dialog_Duplicate_Body, name));
                }
                else
                {
                    Grouping newGroup = new()
                    {
                        Name = name,
                        CreatedAt = _dateTimeService.UtcNow
                    };

                    // SaveGrouping returns a count, and a value above zero is treated as saved.
                    int added = await _fileService.SaveGrouping(newGroup);
                    AnalyticsService.Track(AnalyticsConstants.UserEvents.CreatedFolderEvent, (AnalyticsConstants.Properties.NameProperty, newGroup.Name), (AnalyticsConstants.Properties.ContextProperty, AnalyticsConstants.Values.FoldersScreenValue));
                    if (added > 0)
                    {
                        // Refresh re-sorts the list, so the insert position does not decide where
                        // the folder is shown.
                        // The reload the view starts on reappearing may already hold the new folder.
                        _listVersion++;
                        if (!_allGroupings.Any(x => x.ID == newGroup.ID)) _allGroupings.Insert(0, newGroup);
                        Refresh();
                    }
                }

                // Scrolls to the entry with that name, which covers both the newly created folder
                // and the existing duplicate.
                int index = Items.IndexOf(x => x.Name == name);
                ScrollToIndex?.Raise(index);
                // Releases the busy state that OnAddFolder set before opening the dialog.
                IsBusy = false;
            }
        }
    }

    /// <summary>
    /// Flags are combined with AND, so a measurement must have every selected feature. Example:
    /// with HasLayers and HasFloorplan set, a layered measurement that is not a floorplan passes
    /// the first check and returns false at the floorplan check.
    /// </summary>
    private bool ValidateFilters(Database.Models.Measurement measurementDto, FilterBy currentFilters)
    {
        if (currentFilters == FilterBy.None) return true;
            
        if (currentFilters.HasFlag(FilterBy.HasLayers) && !measurementDto.HasLayers) return false;
        if (currentFilters.HasFlag(FilterBy.HasBackgroundImage) && !measurementDto.HasBackground) return false;
        if (currentFilters.HasFlag(FilterBy.HasPointPath) && !measurementDto.HasPointPath) return false;
        if (currentFilters.HasFlag(FilterBy.HasWallPath) && !measurementDto.HasWallPath) return false;
        if (currentFilters.HasFlag(FilterBy.HasFloorplan) && !measurementDto.IsFloorplan) return false;

        return true;
    }

    /// <inheritdoc />
    protected override void Refresh()
    {
        List<BaseLoadItem> newItemList = new();
        
        if (Parameter is null)
        {
            List<MeasurementEntry> measurements = new();
            List<Grouping> groupings = new();

            // The root shows only measurements without a grouping, plus every grouping as a folder
            // tile.
            measurements.AddRange(_allMeasurements.Where(x => x.Grouping is null));
            groupings.AddRange(_allGroupings);

            // Filter down based on search term
            string search = CurrentSearch?.ToLower();
            if (!string.IsNullOrEmpty(search))
            {
                // Search is a lower-cased substring match on the name. Root measurements have no
                // grouping here, so only their own name can match.
                measurements = measurements.Where(x => x.MeasurementDto.Name.ToLower().Contains(search) || (x.Grouping is not null && x.Grouping.Name.ToLower().Contains(search) && ValidateFilters(x.MeasurementDto, CurrentFilters))).ToList();
                // A folder stays if its own name matches, or if it holds a measurement whose name
                // matches and which passes the filters.
                groupings = groupings.Where(x => x.Name.ToLower().Contains(search) || _allMeasurements.Any(y => y.Grouping is not null && y.Grouping.ID == x.ID && y.MeasurementDto.Name.ToLower().Contains(search) && ValidateFilters(y.MeasurementDto, CurrentFilters))).ToList();
            }

            // Add selected items
            newItemList.AddRange(measurements.Where(x => ValidateFilters(x.MeasurementDto, CurrentFilters)).Select(x => new MeasurementLoadItem(x, CurrentSort)));
            // With any filter active, folders with no passing measurement are hidden; with
            // FilterBy.None every folder is listed, even an empty one.
            newItemList.AddRange(groupings.Where(g => CurrentFilters == FilterBy.None || _allMeasurements.Any(m => m.Grouping is not null && m.Grouping.ID == g.ID && ValidateFilters(m.MeasurementDto, CurrentFilters))).Select(g =>
            {
                // Max over the nullable dates of an empty sequence gives null, so a folder with no
                // passing measurements falls back to its CreatedAt. Example: a folder with two
                // matching measurements dated on days 3 and 5 shows day 5.
                DateTime? lastModified = _allMeasurements
                                             .Where(m => m.Grouping is not null && m.Grouping.ID == g.ID && ValidateFilters(m.MeasurementDto, CurrentFilters))
                                             .Max(m => m.MeasurementDto?.GetDate(CurrentSort)) ?? g.CreatedAt;
                DateTime? created = _allMeasurements.Where(m => m.Grouping is not null && m.Grouping.ID == g.ID && ValidateFilters(m.MeasurementDto, CurrentFilters)).Max(m => m.MeasurementDto?.GetCreatedAt()) ?? g.CreatedAt;
                DateTime? modified = _allMeasurements.Where(m => m.Grouping is not null && m.Grouping.ID == g.ID && ValidateFilters(m.MeasurementDto, CurrentFilters)).Max(m => m.MeasurementDto?.GetLastModified()) ?? g.CreatedAt;
                // The shown count and the feature flags consider only measurements that pass the
                // current filters.
                int count = _allMeasurements.Count(m => m.Grouping is not null && m.Grouping.ID == g.ID && ValidateFilters(m.MeasurementDto, CurrentFilters));
                bool hasLayers = _allMeasurements.Any(m => m.Grouping is not null && m.Grouping.ID == g.ID && ValidateFilters(m.MeasurementDto, CurrentFilters) && m.MeasurementDto is { HasLayers: true });
                bool hasFloorplan = _allMeasurements.Any(m => m.Grouping is not null && m.Grouping.ID == g.ID && ValidateFilters(m.MeasurementDto, CurrentFilters) && m.MeasurementDto is { IsFloorplan: true });
                bool hasBackground = _allMeasurements.Any(m => m.Grouping is not null && m.Grouping.ID == g.ID && ValidateFilters(m.MeasurementDto, CurrentFilters) && m.MeasurementDto is { HasBackground: true });
                return new GroupingLoadItem(g, lastModified, count, created, modified, true, hasLayers, hasBackground, hasFloorplan);
            }));

            // Date-based sorts compare by date and every other sort compares by name, with the
            // direction taken from IsAscending.
            newItemList.Sort((x, y) =>
            {
                return CurrentSort switch
                {
                    SortBy.LastModified or SortBy.Creation or SortBy.LastOpened => x.CompareByDate(y, IsAscending),
                    _ => x.CompareByName(y, IsAscending)
                };
            });

            // The autosave pseudo-folder (ID 0) is inserted after sorting so it stays at the top,
            // and it is left out in multi-select mode. Its date comes from the first autosave in
            // the loaded list.
            if (!IsMultiSelect && _allAutoSaveMeasurements is not null && _allAutoSaveMeasurements.Any())
            {
                newItemList.Insert(0, new GroupingLoadItem(new Grouping { Name = Localisation.Load_Measurement_Grouping_AutoSave_Name, IsAutosaveGrouping = true, ID = 0 },
                                                           _allAutoSaveMeasurements.FirstOrDefault()?.Date,
                                                           _allAutoSaveMeasurements.Count));
            }

            // Inserted last at index 0, the add-folder tile ends up above the autosave folder,
            // giving the order add tile, autosaves, then sorted items.
            if (!IsMultiSelect)
            {
                newItemList.Insert(0, new AddFolderLoadItem());
            }

            Items.ReplaceWith(newItemList);
        }
        else
        {
            // Local copies let the autosave view use its own sort without changing the user's sort
            // choice.
            SortBy sort = CurrentSort;
            bool ascending = IsAscending;
            if (Parameter.IsAutosaveGrouping)
            {
                List<AutoSaveMeasurement> measurements = new();
                measurements.AddRange(_allAutoSaveMeasurements);

                // Filter down based on search term
                string search = CurrentSearch?.ToLower();
                // A search term matching the autosave folder's own name keeps every autosave.
                if (!string.IsNullOrEmpty(search)) measurements = measurements.Where(x => x.Name.ToLower().Contains(search) || Parameter.Name.ToLower().Contains(search)).ToList();

                // Add selected items
                sort = SortBy.Creation;
                ascending = true;

                newItemList.AddRange(measurements.Select(x => new AutosaveLoadItem(x)));
            }
            else
            {
                List<MeasurementEntry> measurements = new();

                // Add all surveys in the current group
                measurements.AddRange(_allMeasurements.Where(x => x.Grouping is not null && x.Grouping.ID == Parameter.ID));

                // An empty folder is reported before searching, which keeps an empty folder apart
                // from a search that found nothing.
                if (measurements.Count == 0)
                {
                    HasNoMeasurementsInGroup = true;
                    Items.Clear();
                    return;
                }

                HasNoMeasurementsInGroup = false;

                // Filter down based on search term
                string search = CurrentSearch?.ToLower();
                if (!string.IsNullOrEmpty(search))
                {
                    // Uses the same rule as the root search, where the folder-name alternative
                    // also requires the filters to pass.
                    measurements = measurements.Where(x => x.MeasurementDto.Name.ToLower().Contains(search) || (x.Grouping is not null && x.Grouping.Name.ToLower().Contains(search) && ValidateFilters(x.MeasurementDto, CurrentFilters))).ToList();
                }

                // Add selected items
                newItemList.AddRange(measurements.Where(x => ValidateFilters(x.MeasurementDto, CurrentFilters)).Select(x => new MeasurementLoadItem(x, CurrentSort)));
            }

            // Reached when the folder has content but search or filters removed all of it.
            if (newItemList.Count == 0)
            {
                HasNoMeasurementsInSearch = true;
                Items.Clear();
                return;
            }

            HasNoMeasurementsInSearch = false;

            newItemList.Sort((x, y) =>
            {
                return sort switch
                {
                    SortBy.LastModified or SortBy.LastOpened or SortBy.Creation => x.CompareByDate(y, ascending),
                    _ => x.CompareByName(y, ascending)
                };
            });

            Items.ReplaceWith(newItemList);
        }

        // The early returns above clear Items without reaching this notification.
        RaisePropertyChanged(() => Items);
    }

    /// <summary>
    /// Toggles a folder in the shared selection, then notifies manually because the list raises no
    /// events of its own.
    /// </summary>
    private void OnGroupingSelected(GroupingLoadItem item)
    {
        if (SelectedItems.Contains(item))
            SelectedItems.Remove(item);
        else SelectedItems.Add(item);
            
        RaisePropertyChanged(() => SelectedItems);
        ExportFilesCommand.RaiseCanExecuteChanged();
    }
        
    /// <inheritdoc />
    protected override async Task OnItemSelected(BaseLoadItem item)
    {
        // Taps are ignored while a load or dialog is already running.
        if (IsBusy) return;
        // Outside multi-select, each load takes at least 500 ms so the busy state stays visible; a
        // load finishing in 100 ms still waits until 500 ms.
        Task minWait = IsMultiSelect ? Task.CompletedTask : Task.Delay(500);

        if (item is AddFolderLoadItem)
        {
            await AddFolderCommand.ExecuteAsync(null);
        }
        else if (item is MeasurementLoadItem measurementLoadItem)
        {
            IsBusy = true;

            Task<LoadResult> loadTask = _fileService.Load(measurementLoadItem.Measurement, IsMultiSelect);
            await Task.WhenAll(loadTask, minWait);
            LoadResult result = loadTask.Result;
                
            MeasurementLoadResult measurementResult = result?.Result;
            if (measurementResult is null)
            {
                // A failed load shows the service's message, or an empty body when there is none.
                await _dialogService.ShowOkAsync(Localisation.Load_Measurement_Dialog_File_Load_Error_Title, result?.Message ?? "");
            }
            else
            {
                if (IsMultiSelect)
                {
                    // In multi-select a tap toggles the measurement, matched by database ID. A
                    // result without database entries matches only other entries that also lack
                    // them. Example: with ID 7 selected, tapping 7 again removes it from both
                    // lists, while tapping 9 adds it.
                    int? measurementId = measurementResult.DatabaseEntries?.MeasurementDto?.ID;
                    bool success = SelectedMeasurements.Any(m => m.DatabaseEntries is null
                                                                 ? measurementId is null
                                                                 : m.DatabaseEntries.MeasurementDto?.ID == measurementId);
                    if (success)
                    {
                        SelectedMeasurements.RemoveAll(m => m.DatabaseEntries is null
                                                            ? measurementId is null
                                                            : m.DatabaseEntries.MeasurementDto?.ID == measurementId);
                        // The matching list item is removed by the same measurement ID, so the two
                        // selection lists stay in step.
                        SelectedItems.RemoveAll(x => x is MeasurementLoadItem selectedItem && selectedItem.Measurement?.MeasurementDto?.ID == measurementResult.DatabaseEntries?.MeasurementDto?.ID);
                    }
                    else
                    {
                        SelectedMeasurements.Add(measurementResult);
                        SelectedItems.Add(item);
                    }

                    await RaisePropertyChanged(() => SelectedItems);
                    ExportFilesCommand.RaiseCanExecuteChanged();
                }
                else
                {
                    AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedFileEvent, (AnalyticsConstants.Properties.NameProperty, result?.Result?.Results?.FirstOrDefault()?.Name));
                    // In single-select mode the screen pops straight back to
                    // MeasurementModeViewModel with just this measurement.
                    await PopToWithResult(typeof(MeasurementModeViewModel), new List<MeasurementLoadResult> { measurementResult });
                }
            }
        }
        else if (item is GroupingLoadItem groupingLoadItem)
        {
            AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedFolderEvent, (AnalyticsConstants.Properties.NameProperty, item.Name));
            // Once any folder is selected, tapping another folder toggles its selection instead of
            // opening it.
            IEnumerable<BaseLoadItem> selectedGroups = SelectedItems.Where(x => x is GroupingLoadItem);
            if (!selectedGroups.Any())
            {
                // Listening starts and this instance is marked inactive before the child opens, so
                // the gate in OnResultReturned lets the child handle the non-export results.
                StartListeningForReturnResults();

                IsActiveFolderView = false;
                // The child is a new instance built by the container and given this screen's
                // multi-select flag, with the tapped grouping as its Parameter.
                MeasurementFoldersViewModel vm = Mvx.IoCProvider.IoCConstruct<MeasurementFoldersViewModel>();
                vm.IsMultiSelect = IsMultiSelect;
                await NavigationService.Navigate(vm, groupingLoadItem.Grouping);
            }
            else
            {
                OnGroupingSelected(groupingLoadItem);
            }
        }
        else if (item is AutosaveLoadItem autosaveLoadItem)
        {
            // Autosaves cannot be chosen in multi-select mode.
            if (IsMultiSelect) return;
            IsBusy = true;

            Task<LoadResult> loadTask = _fileService.RestoreAutosaveMeasurement(autosaveLoadItem.Measurement);
            await Task.WhenAll(loadTask, minWait);
            LoadResult result = loadTask.Result;
                
            // A restore counts as failed when the result or its inner result list is missing.
            if (result?.Result?.Results is null)
            {
                await _dialogService.ShowOkAsync(Localisation.Load_Measurement_Dialog_File_Load_Error_Title, result?.Message ?? "");
            }
            else
            {
                await PopToWithResult(typeof(MeasurementModeViewModel), new List<MeasurementLoadResult> { result.Result });
            }
        }
            
        // Reached after every branch, including after navigation away, so the busy state never
        // stays set from this method.
        IsBusy = false;
    }

    private async Task OnRenameItem(BaseLoadItem item)
    {
        if (item is MeasurementLoadItem measurementLoadItem)
        {
            // Names are checked against the files in the current grouping, or at the root when
            // Parameter is null. The measurement's own name is excluded so the current name can be
            // kept.
            List<MeasurementEntry> allMeasurementsInGrouping = await _fileService.GetAllFilesInGrouping(Parameter);
            
            // Listening lets the returned message reach the NameProjectItemViewModel branch, which
            // stops listening again; the rename itself runs in ActionOnContinue.
            StartListeningForReturnResults();
            NameProjectItemParameter param = new()
            {
                Type = NewProjectItemType.File,
                Title = Localisation.Load_Measurement_Dialog_Rename_Measurement_Title,
                CurrentName = item.Name,
                InvalidValues = new List<string>(allMeasurementsInGrouping.Where(x => x.MeasurementDto.ID != measurementLoadItem.Measurement.MeasurementDto.ID).Select(x => x.MeasurementDto?.Name)),
                ActionOnContinue = async name =>
                {
                    if (!string.IsNullOrEmpty(name))
                    {
                        // On success the cached entry gets the new name and a fresh LastModified,
                        // so the list updates without a reload.
                        bool success = await _fileService.RenameMeasurement(measurementLoadItem, name);
                        if (success)
                        {
                            _listVersion++;
                            MeasurementEntry raw = _allMeasurements.FirstOrDefault(x => x.MeasurementDto.ID == measurementLoadItem.Measurement.MeasurementDto.ID);
                            if (raw is not null)
                            {
                                raw.MeasurementDto.Name = name;
                                raw.MeasurementDto.LastModified = _dateTimeService.UtcNow;
                                Refresh();
                            }
                        }
                    }
                }
            };
            await NavigationService.Navigate<NameProjectItemViewModel, NameProjectItemParameter>(param);
        }
        else if (item is GroupingLoadItem groupingLoadItem)
        {
            // Folder names must differ from every other stored grouping, but the folder's own
            // current name is allowed.
            List<Grouping> allGroupings = await _fileService.GetAllGroupings();

            NameProjectItemParameter param = new()
            {
                Type = NewProjectItemType.Project,
                Title = Localisation.Load_Measurement_Dialog_Rename_Grouping_Title,
                CurrentName = item.Name,
                InvalidValues = new List<string>(allGroupings.Where(x => x.ID != groupingLoadItem.Grouping.ID).Select(x => x.Name)),
                ActionOnContinue = async name =>
                {
                    if (!string.IsNullOrEmpty(name))
                    {
                        name = name.Trim();
                        bool success = await _fileService.RenameGrouping(groupingLoadItem, name);
                        if (success)
                        {
                            // When the stored most-recent project equals the item's name, the
                            // setting follows the rename.
                            if (groupingLoadItem.Name == AppDeviceSettings.MostRecentProject)
                                AppDeviceSettings.MostRecentProject = name;
                            _listVersion++;
                            Grouping raw = _allGroupings.FirstOrDefault(x => x.ID == groupingLoadItem.Grouping.ID);
                            if (raw is not null)
                            {
                                raw.Name = name;
                                Refresh();
                            }
                        }
                    }
                }
            };
            await NavigationService.Navigate<NameProjectItemViewModel, NameProjectItemParameter>(param);
        }
    }

    private async Task OnDeleteItem(BaseLoadItem item)
    {
        if (item is MeasurementLoadItem measurementLoadItem)
        {
            // The delete runs only from the confirmation callback, so cancelling changes nothing.
            await _dialogService.ShowConfirmationCancelAsync(
                Localisation.Load_Measurement_Dialog_Delete_Title,
                string.Format(Localisation.Load_Measurement_Dialog_Delete_Body, measurementLoadItem.Name),
                Localisation.Common_Delete,
                Localisation.Common_Cancel,
                confirmationAction: async () =>
                {
                    Logger.Singleton.Trace(nameof(MeasurementFoldersViewModel), "Deleting Measurement " + item.Name);

                    // DeleteMeasurement returns a count, and a value above zero is treated as
                    // deleted.
                    int success = await _fileService.DeleteMeasurement(measurementLoadItem.Measurement.MeasurementDto);
                    if (success > 0)
                    {
                        AnalyticsService.Track(AnalyticsConstants.UserEvents.DeletedFileEvent, (AnalyticsConstants.Properties.NameProperty, measurementLoadItem.Name));

                        _listVersion++;
                        _allMeasurements.Remove(measurementLoadItem.Measurement);
                        // Each deleted measurement adds one to the count of restorable items.
                        RestoreCount++;

                        Refresh();
                    }
                });
        }
        else if (item is GroupingLoadItem groupingLoadItem)
        {
            await _dialogService.ShowConfirmationCancelAsync(
                Localisation.Select_Grouping_Dialog_Delete_Title,
                string.Format(Localisation.Select_Grouping_Dialog_Delete_Body, groupingLoadItem.Name),
                Localisation.Common_Delete,
                Localisation.Common_Cancel,
                confirmationAction: async () =>
                {
                    Logger.Singleton.Trace(nameof(MeasurementFoldersViewModel), "Deleting Grouping " + item.Name);

                    int success = await _fileService.DeleteGrouping(groupingLoadItem.Grouping);
                    if (success > 0)
                    {
                        _listVersion++;
                        _allGroupings.Remove(groupingLoadItem.Grouping);
                        // Deleting a folder also drops its measurements from the cache. The
                        // restore count grows by one for the folder plus one per measurement, so a
                        // folder holding 3 measurements adds 4.
                        int totalRemoved = _allMeasurements.RemoveAll(x => x.Grouping is not null && x.Grouping.ID == groupingLoadItem.Grouping.ID);

                        RestoreCount++;
                        RestoreCount += totalRemoved;

                        Refresh();
                    }
                });
        }
    }

    private async Task OnMoveItem(BaseLoadItem item)
    {
        if (item is MeasurementLoadItem measurementLoadItem)
        {
            Logger.Singleton.Trace(nameof(MeasurementFoldersViewModel), "Move " + item.Name);
            // A measurement at the root passes a new, empty Grouping as its current folder. The
            // chosen folder is handled in the SelectGroupingViewModel branch of OnResultReturned.
            SelectGroupingParameter param = new()
            {
                Grouping = measurementLoadItem.Measurement.Grouping ?? new Grouping(),
                LoadItem = measurementLoadItem
            };

            StartListeningForReturnResults();
            await NavigationService.Navigate<SelectGroupingViewModel, SelectGroupingParameter>(param);
        }
    }

    private async Task OnOpenAsFloorPlan(BaseLoadItem item)
    {
        // Only measurements can be opened this way, and only while the floor-plan feature toggle
        // is on.
        if (item is not MeasurementLoadItem measurement || !FeatureToggle.FloorPlanPrototypeSupported) return;

        IsBusy = true;
        Task minWait = Task.Delay(500);

        Task<LoadResult> loadTask = _fileService.Load(measurement.Measurement, IsMultiSelect);
        await Task.WhenAll(loadTask, minWait);
        LoadResult result = loadTask.Result;

        MeasurementLoadResult measurementResult = result?.Result;
        if (measurementResult is null)
        {
            await _dialogService.ShowOkAsync(Localisation.Load_Measurement_Dialog_File_Load_Error_Title,
                                             result?.Message ?? "");
            IsBusy = false;
            return;
        }

        // The mode is set on the load result and on each inner result before popping back with it.
        measurementResult.Mode = MeasurementMode.Floorplan;
        foreach (MeasurementResult res in measurementResult.Results) res.Mode = MeasurementMode.Floorplan;
        await PopToWithResult(typeof(MeasurementModeViewModel), new List<MeasurementLoadResult> { measurementResult });
    }

    private async Task OnLayoutMode(BaseLoadItem item)
    {
        if (item is not MeasurementLoadItem measurementLoadItem) return;

        IsBusy = true;
        try
        {
            Logger.Singleton.Info(nameof(MeasurementModeViewModel), "Selected Layout Mode");
            // Loads the measurement and gathers points for a setting-out file; the view has no
            // minimum wait here.
            Task<LoadResult> loadTask = _fileService.Load(measurementLoadItem.Measurement, true);
            LoadResult result = await loadTask;

            MeasurementLoadResult measurementResult = result?.Result;

            if (measurementResult is null)
            {
                await _dialogService.ShowOkAsync(Localisation.Load_Measurement_Dialog_File_Load_Error_Title,
                                                 result?.Message);
            }
            else
            {
                List<MeasurementResult> results = measurementResult.Results;

                // Points come from every path of each result and of each of its layers; a result
                // with null layers contributes an empty array.
                List<BravodexPoint> points = new();
                foreach (MeasurementResult res in results)
                {
                    foreach (BravodexPath path in res.Result.Paths)
                    {
                        points.AddRange(path.m_PointsPause);
                    }

                    foreach (BravodexPath path in res.Layers?.SelectMany(layer => layer.Result.Paths) ??
                                                 Array.Empty<BravodexPath>())
                    {
                        points.AddRange(path.m_PointsPause);
                    }
                }

                // Each point's first two XYZ values become the X and Y of a target, using the
                // current setting-out unit and a medium radius.
                IEnumerable<SettingOutTargetPointTableModel> targets = points.Select(point =>
                    new SettingOutTargetPointTableModel
                    {
                        X = (float)point.XYZ[0],
                        Y = (float)point.XYZ[1],
                        Unit = SolsaVel.Core.Settings.MeasuringUnitsSettings.SettingOutAppUnitSelection,
                        RadiusSizePreset = RadiusSize.Medium
                    });

                // The lazy target sequence is turned into Target objects and materialised by
                // ToList before navigating.
                SettingOutCreateFileParameter param = new()
                {
                    Targets = targets.Select(x => new SolsaVel.Core.Services.Models.Target.Target()
                        {
                            X = x.X,
                            Y = x.Y,
                            RadiusSize = x.RadiusSizePreset,
                            Unit = x.Unit
                        })
                        .ToList(),
                    Origin = SettingOutModel.CreationPath.Edit
                };
                await NavigationService.Navigate<SettingOutCreateFileViewModel, SettingOutCreateFileParameter>(param);
            }
        }
        catch (Exception e)
        {
            Logger.Singleton.Error(nameof(MeasurementModeViewModel), "Error loading layout mode, " + e.Message);
            Logger.Singleton.LogSilentException(e);
        }

        IsBusy = false;
    }

    private async Task OnExportItem(BaseLoadItem item)
    {
        IsBusy = true;
        List<ExportParameters> parameters = new();

        try
        {
            switch (item)
            {
                case MeasurementLoadItem measurement:
                {
                    // Only measurements whose record allows export are loaded, and only the first
                    // inner result of the load is exported.
                    if (measurement?.Measurement?.MeasurementDto?.CanExport() == true)
                    {
                        LoadResult loadedMeasurement = await _fileService.Load(measurement.Measurement, true);
                        if (loadedMeasurement?.Result is null)
                        {
                            await _dialogService.ShowOkAsync(Localisation.Load_Measurement_Dialog_File_Load_Error_Title,
                                                             loadedMeasurement?.Message);
                        }
                        else
                        {
                            parameters.Add(new ExportParameters
                            {
                                Sender = typeof(MeasurementFoldersViewModel),
                                Name = measurement.Name,
                                Measurement = loadedMeasurement.Result.Results.FirstOrDefault(),
                                FolderName = measurement.Measurement.Grouping?.Name,
                                Background = loadedMeasurement.Result.Background,
                                ViewInformation = loadedMeasurement.Result.ViewInformation,
                                TargetsStatus = loadedMeasurement.Result.TargetStatus
                            });
                        }
                    }

                    break;
                }
                case GroupingLoadItem group:
                {
                    int missingMeasurements = 0;
                    List<MeasurementLoadResult> measurements = new();
                    // GetMeasurementsFromGroup returns how many loads failed. The dialog separates
                    // the case where all of them failed from the case where only some did, and the
                    // export still goes on with whatever loaded.
                    missingMeasurements += await GetMeasurementsFromGroup(group, measurements);

                    if (missingMeasurements > 0)
                    {
                        if (measurements.Count == 0)
                        {
                            await _dialogService.ShowOkAsync(Localisation.Export_Folder_Error_Title, Localisation.Export_Folder_Error_Body_All);
                        }
                        else
                        {
                            await _dialogService.ShowOkAsync(Localisation.Export_Folder_Error_Title, string.Format(Localisation.Export_Folder_Error_Body_Number, missingMeasurements));
                        }
                    }

                    foreach (MeasurementLoadResult r in measurements)
                    {
                        parameters.Add(new ExportParameters
                        {
                            Sender = typeof(MeasurementFoldersViewModel),
                            Name = r.DatabaseEntries.MeasurementDto.Name,
                            Measurement = r.Results.First(),
                            FolderName = group.Name,
                            Background = r.Background,
                            ViewInformation = r.ViewInformation,
                            TargetsStatus = r.TargetStatus
                        });
                    }

                    break;
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Singleton.Error(nameof(MeasurementFoldersViewModel) + ".OnExportItem", "Error exporting item -> " + ex.Message);
            Logger.Singleton.LogSilentException(ex);
        }
        
        // With something to export, the busy state stays set until the export service reports back
        // through OnResultReturned; with nothing to export, it is cleared at once.
        if (parameters.Count > 0)
        {
            StartListeningForReturnResults();
            IsExporting = true;
            await _exportService.StartExportProcess(parameters);
        }
        else
        {
            IsBusy = false;
        }
    }

    private async Task OnColorItem(BaseLoadItem item)
    {
        if (!FeatureToggle.FolderColorPickerEnabled) return;

        if (item is GroupingLoadItem group)
        {
            // The picker receives the controller's default colour for the group, using ID 0 when
            // the ID is null, and the saved colour only if it parses.
            bool hasColour = Microsoft.Maui.Graphics.Color.TryParse(group.Grouping.Color, out Microsoft.Maui.Graphics.Color savedColor);
            SelectableColor newColor = await _dialogService.ShowColorPicker(new SelectableColor(_measurementFoldersController.GetDefaultColorForGroup(group.Grouping.ID.GetValueOrDefault()).ToHex()), new SelectableColor(hasColour ? savedColor.ToHex() : null), group.Name);
            if (newColor != null)
            {
                // The colour is written onto the grouping object before the save, and it is
                // tracked whether or not the save succeeded.
                group.Grouping.Color = newColor.MainColour;
                bool success = await _measurementFoldersController.SaveGrouping(group.Grouping);
                if (success)
                {
                    _listVersion++;
                    Grouping raw = _allGroupings.FirstOrDefault(x => x.ID == group.Grouping.ID);
                    if (raw is not null)
                    {
                        Refresh();
                    }
                }
                
                AnalyticsService.Track(AnalyticsConstants.UserEvents.FolderColourChangeEvent, (AnalyticsConstants.Properties.Colour, group.Grouping.Color));
            }
        }
    }

    private Task OnRestoreFiles()
    {
        // A restore cannot start while the screen is busy; the confirmation dialog then runs
        // OnConfirmRestore.
        if (IsBusy) return Task.CompletedTask;

        return _dialogService.ShowConfirmationCancelAsync(
            Localisation.Load_Measurement_Dialog_Restore_Title,
            Localisation.Load_Measurement_Dialog_Restore_Body,
            Localisation.Common_Yes,
            Localisation.Common_Cancel,
            confirmationAction: OnConfirmRestore);
    }

    private async Task OnExportFiles()
    {
        if (IsBusy) return;
        IsBusy = true;
            
        int missingMeasurements = 0;
        // previousCount marks where the folders' measurements begin in the list. Example: with 2
        // measurements already selected and a folder adding 3, the count is 5, and declining the
        // dialog runs RemoveRange(2, 3).
        int previousCount = SelectedMeasurements.Count;
        foreach (GroupingLoadItem grouping in SelectedItems.OfType<GroupingLoadItem>())
        {
            missingMeasurements += await GetMeasurementsFromGroup(grouping, SelectedMeasurements);
        }

        if (missingMeasurements > 0)
        {
            bool success = false;
            if (SelectedMeasurements.Count == 0)
            {
                success = await _dialogService.ShowOkAsync(Localisation.Export_Folder_Error_Title, Localisation.Export_Folder_Error_Body_All);
            }
            else
            {
                success = await _dialogService.ShowOkAsync(Localisation.Export_Folder_Error_Title, string.Format(Localisation.Export_Folder_Error_Body_Number, missingMeasurements));
            }

            // A false result from the dialog rolls back the added measurements and leaves the
            // selection as it was.
            if (!success)
            {
                SelectedMeasurements.RemoveRange(previousCount, SelectedMeasurements.Count - previousCount);
                IsBusy = false;
                return;
            }
        }
        
        // A copy is returned, so clearing the shared lists afterwards does not empty the result.
        await PopToWithResult(typeof(MeasurementModeViewModel), SelectedMeasurements.ToList());
        SelectedItems.Clear();
        SelectedMeasurements.Clear();
    }
        
    private async Task<int> GetMeasurementsFromGroup(GroupingLoadItem group, List<MeasurementLoadResult> measurementListToAddTo)
    {
        // One delay task is created for the whole folder, so only the first load waits out the 500
        // ms and later loads finish as soon as they are ready.
        Task minWait = IsMultiSelect ? Task.CompletedTask : Task.Delay(500);

        // Measurements are matched to the folder by grouping ID; an empty folder returns 0 with
        // nothing added.
        IEnumerable<MeasurementEntry> addToSelectedMeasurements = _allMeasurements.Where(x => x.Grouping?.ID == group.Grouping?.ID);
        if (addToSelectedMeasurements is null || !addToSelectedMeasurements.Any()) return 0;

        foreach (MeasurementEntry measurement in addToSelectedMeasurements)
        {
            Task<LoadResult> loadTask = _fileService.Load(measurement, IsMultiSelect);
            await Task.WhenAll(loadTask, minWait);
            LoadResult result = loadTask.Result;

            // A failed load adds null, which is counted and removed below.
            measurementListToAddTo.Add(result?.Result);
        }

        // Remove any items that didn't have a valid measurement
        int numberOfNulls = measurementListToAddTo.RemoveAll(x => x == null);
        return numberOfNulls;
    }

    private async Task OnConfirmRestore()
    {
        IsBusy = true;

        (int filesRestored, int groupingsRestored) = await _fileService.RestoreFiles();
        // A restore counts as successful if at least one file or grouping came back.
        bool anyRestored = filesRestored != 0 || groupingsRestored != 0;

        // Give some time for the view to update to "restoring"
        await Task.Delay(500);

        // Reloading picks up the restored items; the restore count is reset now and then replaced
        // by the stored value once the reload applies.
        RebuildData();
        RestoreCount = 0;
        if (anyRestored) _toastService.Show(string.Format(Localisation.Load_Measurement_Toast_Restore_Some, filesRestored, groupingsRestored), ToastDuration.Short);
        else _toastService.Show(Localisation.Load_Measurement_Toast_Restore_None, ToastDuration.Short);
    }

    /// <inheritdoc/>
    protected override void RebuildData()
    {
        // Snapshot of the version for this load. Example: a load starts at 5, a rename bumps it to
        // 6 before the queries finish, so 5 no longer equals 6 and the stale lists are dropped
        // while the rename's patch stays.
        int version = ++_listVersion;
        // Runs in the background without being awaited, so callers return before the data arrives.
        _ = Task.Run(async () =>
        {
            // The service is initialised before the four queries, which then run concurrently.
            await _fileService.Initialize();

            Task<List<MeasurementEntry>> allMeasurementsRequest = _fileService.GetAllFiles();
            Task<List<Grouping>> allGroupingsRequest = _fileService.GetAllGroupings();
            Task<List<AutoSaveMeasurement>> allAutoSavesRequest = _fileService.GetAllAutosaveMeasurements();
            Task<int> restoreCountRequest = _fileService.GetRestoreFilesCount();

            await Task.WhenAll(allMeasurementsRequest, allGroupingsRequest, allAutoSavesRequest, restoreCountRequest);

            // The cached lists, RestoreCount and Items are changed on the main thread, where the
            // bound view reads them.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (version == _listVersion)
                {
                    _allMeasurements = allMeasurementsRequest.Result;
                    _allGroupings = allGroupingsRequest.Result;
                    _allAutoSaveMeasurements = allAutoSavesRequest.Result;
                    RestoreCount = restoreCountRequest.Result;

                    Refresh();
                }

                // Yields once, then clears IsBusy whether or not this load's data was applied.
                await Task.Yield();
                IsBusy = false;
            });
        });
    }

    private async Task OnFilesActions(BaseLoadItem item)
    {
        // Listening starts before the list opens; the chosen action comes back in the
        // SettingsListViewModel branch of OnResultReturned.
        StartListeningForReturnResults();

        ListParameters param = new(Localisation.File_Actions_Title, typeof(FileActions), null);
        // None is never shown, and Floorplan and Color are hidden while their feature toggles are
        // off.
        param
            .WithIsVisible(listItem =>
                listItem is not FileActions.None
                && (FeatureToggle.FloorPlanPrototypeSupported || !Equals(listItem, FileActions.Floorplan))
                && (FeatureToggle.FolderColorPickerEnabled || !Equals(listItem, FileActions.Color))
            )
            .WithIsEnabled(listItem =>
                listItem switch
                {
                    FileActions.Rename or FileActions.Delete => !IsMultiSelect,
                    FileActions.MoveTo => item is MeasurementLoadItem,
                    FileActions.Export => item is GroupingLoadItem
                                          || (item is MeasurementLoadItem exportItem && exportItem.Measurement?.MeasurementDto?.CanExport() == true),
                    FileActions.Color => item is GroupingLoadItem,
                    FileActions.Floorplan => item is MeasurementLoadItem,
                    FileActions.Layout => item is MeasurementLoadItem layoutItem
                                          && layoutItem.Measurement?.MeasurementDto?.CanStartLayoutMode() == true
                                          && (_deviceController.CurrentModule()?.IsProModule is true || DeveloperSettings.PretendM2ProSelected),
                    _ => false
                }
            );
        // The context is stored before navigating so the returned action can be applied to this
        // item.
        _fileActionContext = item;
        await NavigationService.Navigate<SettingsListViewModel, ListParameters>(param);
    }

    private async Task OnAddFolder()
    {
        // The busy flag set here is cleared by the NameProjectItemViewModel branch of
        // OnResultReturned once a name or cancel comes back.
        if (IsBusy || IsMultiSelect) return;
        IsBusy = true;

        StartListeningForReturnResults();
        NameProjectItemParameter param = new()
        {
            Type = NewProjectItemType.Project,
            Title = string.Format(Localisation.New_Project_Item_Name, Localisation.Folder)
        };
        await NavigationService.Navigate<NameProjectItemViewModel, NameProjectItemParameter>(param);
    }
}
