/*
 * Lists saved setting-out layouts and lets the user open, create, rename, duplicate, export or
 * delete them. Each time the view appears, models are reloaded from ISettingOutService, sorted
 * newest first, behind a leading empty item that starts the import flow. Selecting a stored item
 * builds a SettingOutCreateFileParameter so the model can be edited. The per-item action menu is a
 * SettingsListViewModel. The chosen item is held in _fileActionContext until the list's result
 * message arrives, and then it is passed to the matching command. Export writes X/Y pairs to a
 * temporary CSV file and hands it to the share service.
 */
using CsvHelper;
using CsvHelper.Configuration;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using SolsaVel.Core.Controls;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Dialogs;
using SolsaVel.Core.ViewModels.Settings;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace SolsaVel.Core.ViewModels.Measurement.SettingOut
{
    public class SettingOutImportFileViewModel : BaseViewModel
    {
        private readonly IBrowserService _browserService;
        private readonly IDialogService _dialogService;
        private readonly IShareService _shareService;
        private readonly ISettingOutService _settingOutService;
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// The item whose action menu is open. It is set before navigating to the list and is read
        /// and cleared in OnResultReturned.
        /// </summary>
        private SettingOutLoadItem _fileActionContext;

        public SettingOutImportFileViewModel(IBrowserService _browserService, IMvxNavigationService _navigationService,
            IDialogService _dialogService, IShareService _shareService, ISettingOutService _settingOutService, IAnalyticsService _analyticsService) : base(_navigationService)
        {
            this._browserService = _browserService;
            this._dialogService = _dialogService;
            this._shareService = _shareService;
            this._settingOutService = _settingOutService;
            this._analyticsService = _analyticsService;

            // The collection is created once and later refilled through ReplaceWith, so the bound
            // view keeps the same instance.
            _items = new BravodexObservableCollection<SettingOutLoadItem>();
        }

        public string Title => Localisation.Setting_Out_Import_File_Title;

        private ICommand _helpCommand;
        public ICommand HelpCommand => _helpCommand ??= new MvxAsyncCommand(OnHelp);

        private BravodexObservableCollection<SettingOutLoadItem> _items;
        public BravodexObservableCollection<SettingOutLoadItem> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        private IMvxCommand _viewExampleFileCommand;
        public IMvxCommand ViewExampleFileCommand => _viewExampleFileCommand ??= new MvxAsyncCommand(OnViewExampleFile);

        private IMvxCommand<SettingOutLoadItem> _itemSelectedCommand;
        public IMvxCommand<SettingOutLoadItem> ItemSelectedCommand => _itemSelectedCommand ??= new MvxAsyncCommand<SettingOutLoadItem>(OnItemSelected);

        private IMvxCommand<SettingOutLoadItem> _filesActionsCommand;
        public IMvxCommand<SettingOutLoadItem> FilesActionsCommand => _filesActionsCommand ??= new MvxAsyncCommand<SettingOutLoadItem>(OnFilesActions);

        private IMvxCommand<SettingOutLoadItem> _renameItemCommand;
        public IMvxCommand<SettingOutLoadItem> RenameItemCommand => _renameItemCommand ??= new MvxAsyncCommand<SettingOutLoadItem>(OnRenameItem);
        
        private IMvxCommand<SettingOutLoadItem> _deleteItemCommand;
        public IMvxCommand<SettingOutLoadItem> DeleteItemCommand => _deleteItemCommand ??= new MvxAsyncCommand<SettingOutLoadItem>(OnDeleteItem);
        
        private IMvxCommand<SettingOutLoadItem> _duplicateItemCommand;
        public IMvxCommand<SettingOutLoadItem> DuplicateItemCommand => _duplicateItemCommand ??= new MvxAsyncCommand<SettingOutLoadItem>(OnDuplicateItem);
        
        private IMvxCommand<SettingOutLoadItem> _exportItemCommand;
        public IMvxCommand<SettingOutLoadItem> ExportItemCommand => _exportItemCommand ??= new MvxAsyncCommand<SettingOutLoadItem>(OnExportItem);

        private Task OnHelp()
        {
            return _browserService.OpenBrowser(BrowserService.LayoutModeAboutUrl);
        }

        private async Task OnImportCSV()
        {
            await NavigationService.Navigate<SettingOutImportTypeViewModel>();
        }

        private async Task OnExistingFile(SettingOutModel fileModel)
        {
            try
            {   
                Logger.Singleton.Info(nameof(SettingOutImportFileViewModel), "Selected Existing File");

                // Each stored point becomes a Target with its coordinates, radius preset and unit.
                // Origin Edit marks the editor as opening an existing model.
                var param = new SettingOutCreateFileParameter()
                {
                    Targets = fileModel.PointData.Select(x => new Target
                    {
                        X = x.X,
                        Y = x.Y,
                        RadiusSize = x.RadiusSizePreset,
                        Unit = x.Unit
                    }).ToList(),
                    SettingOutModel = fileModel,
                    Origin =  SettingOutModel.CreationPath.Edit
                };

                await NavigationService.Navigate<SettingOutCreateFileViewModel, SettingOutCreateFileParameter>(param);
                
                // Tracking runs only after Navigate completes; an exception from navigation jumps
                // to the catch, so no event is sent.
                _analyticsService.Track(AnalyticsConstants.UserEvents.LoadLayoutCSV, ( AnalyticsConstants.Properties.NameProperty, fileModel.Name), (AnalyticsConstants.Properties.CreationType, fileModel.Origin.ToString()));
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so a failure leaves the user on this list with
                // no message.
                Logger.Singleton.Error(nameof(SettingOutImportFileViewModel), $"Error picking file, {e.Message}");
                Logger.Singleton.LogSilentException(e);
            }
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // The refresh is started on the thread pool and not awaited, so ViewAppearing returns
            // before the list is loaded.
            Task.Run(async () => await RefreshSettingOutFiles());
        }

        private async Task RefreshSettingOutFiles()
        {
            // Both the service call and the collection replacement run on the main thread, because
            // Items is bound to the UI.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var settingOutFiles = await _settingOutService.GetSettingOutModelsAsync();
                var items = settingOutFiles.Select(x => new SettingOutLoadItem(x))
                    .OrderByDescending(x => x.CreatedAt).ToList();

                // The placeholder has no SettingOutModel, and OnItemSelected treats a null model
                // as a request to import. For example, three saved files give four items, with the
                // placeholder at index 0.
                items.Insert(0, new SettingOutLoadItem());

                this.Items.ReplaceWith(items);
            });
        }
        
        private async Task OnFilesActions(SettingOutLoadItem item)
        {
            // Listening starts before navigation so that the list's result message is not missed.
            StartListeningForReturnResults();

            var param = new ListParameters(Localisation.File_Actions_Title, typeof(MeasurementFoldersViewModel.CsvActions));
            // Hides the None value from the menu, so only real actions are offered.
            param.WithIsVisible(listItem => !listItem.Equals(MeasurementFoldersViewModel.CsvActions.None));
            _fileActionContext = item;
            
            await NavigationService.Navigate<SettingsListViewModel, ListParameters>(param);
        }
        
        protected override Task OnResultReturned(ViewModelResultMessage message)
        {
            // Results from other view models are ignored while listening continues.
            if (!message.IsFrom<SettingsListViewModel>()) return Task.CompletedTask;
            
            var param = message.GetParameters<ListParameters>();
            // Only a CsvActions list with a pending item is handled; otherwise the method returns
            // early and keeps listening.
            if (param?.ListItemEnumType != typeof(MeasurementFoldersViewModel.CsvActions)
                || _fileActionContext == null)
                return Task.CompletedTask;
            
            StopListeningForReturnResults();
            var action = message.GetResult<MeasurementFoldersViewModel.CsvActions>();
            
            // Each Execute call is not awaited. The item has already been passed as an argument,
            // so clearing _fileActionContext afterwards does not affect the running command. A
            // value with no matching case only clears the context.
            switch (action)
            {
                case  MeasurementFoldersViewModel.CsvActions.Rename:
                    RenameItemCommand?.Execute(_fileActionContext);
                    break;
                case MeasurementFoldersViewModel.CsvActions.Duplicate:
                    DuplicateItemCommand?.Execute(_fileActionContext);
                    break;
                case MeasurementFoldersViewModel.CsvActions.Export:
                    ExportItemCommand?.Execute(_fileActionContext);
                    break;
                case MeasurementFoldersViewModel.CsvActions.Delete:
                    DeleteItemCommand?.Execute(_fileActionContext);
                    break;
            }

            _fileActionContext = null;

            return Task.CompletedTask;
        }

        private Task OnViewExampleFile()
        {
            _analyticsService.Track(AnalyticsConstants.UserEvents.ViewedExampleFile);
            return _browserService.OpenBrowser(BrowserService.ExampleLayoutCSVFileUrl);
        }

        private async Task OnItemSelected(SettingOutLoadItem selectedItem)
        {
            // A null model identifies the placeholder row that was inserted at the top of the
            // list.
            if (selectedItem.SettingOutModel == null)
                await OnImportCSV();
            else
                await OnExistingFile(selectedItem.SettingOutModel);
        }

        private async Task OnRenameItem(SettingOutLoadItem item)
        {
            var newName = await _dialogService.ShowInput(
                title:Localisation.Setting_Out_Rename,
                message:Localisation.Setting_Out_Rename_Message,
                inputHint:Localisation.Setting_Out_Rename_Hint,
                positiveButton:Localisation.Common_Rename,
                negativeButton:Localisation.Common_Cancel,
                currentValue:item.Name
            );

            // A null or empty result, from cancelling or leaving the field blank, skips the
            // rename; the list is refreshed in both cases.
            if (!string.IsNullOrEmpty(newName))
            {
                item.SettingOutModel.Name = newName;
                await _settingOutService.UpdateSettingOutModelAsync(item.SettingOutModel);
                
                _analyticsService.Track(AnalyticsConstants.UserEvents.RenamedLayoutCSV);
            }
            _analyticsService.Track(AnalyticsConstants.UserEvents.RenamedLayoutCSV);
            
            await RefreshSettingOutFiles();
        }
        
        
        private async Task OnDeleteItem(SettingOutLoadItem item)
        {
            // Deletion, refresh and tracking run only inside confirmationAction; cancelling the
            // dialog changes nothing.
            await _dialogService.ShowConfirmationCancelAsync(
                Localisation.Setting_Out_Delete,
                Localisation.Setting_Out_Delete_Message,
                Localisation.Common_Delete,
                Localisation.Common_Cancel,
                confirmationAction: async () =>
                {
                    await _settingOutService.DeleteSettingOutModelAsync(item.SettingOutModel);

                    await RefreshSettingOutFiles();
                    
                    _analyticsService.Track(AnalyticsConstants.UserEvents.DeletedLayoutCSV);
                },
                orientation: Orientation.Vertical);
        }
        
        private async Task OnDuplicateItem(SettingOutLoadItem item)
        {
            var newName = await _dialogService.ShowInput(
                title: Localisation.Setting_Out_Duplicate,
                message: Localisation.Setting_Out_Duplicate_Message,
                inputHint: Localisation.Setting_Out_Duplicate_Hint,
                positiveButton: Localisation.Common_Duplicate,
                negativeButton: Localisation.Common_Cancel,
                currentValue:item.Name + Localisation.Setting_Out_Duplicate_File_Suffix
                );

            // As with rename, empty input cancels the duplicate and nothing is saved or refreshed.
            if (!string.IsNullOrEmpty(newName))
            {
                var newItem = item.SettingOutModel;
                newItem.Name = newName;
                newItem.ID = null; // Important: Ensure a new primary key is created
                newItem.Created = DateTime.UtcNow;
                newItem.LastUsed = DateTime.UtcNow;
                newItem.Updated = DateTime.UtcNow;
                
                await _settingOutService.SaveSettingOutModelAsync(newItem);

                await RefreshSettingOutFiles();
                
                _analyticsService.Track(AnalyticsConstants.UserEvents.DuplicateLayoutCSV);
            }
        }

        private async Task OnExportItem(SettingOutLoadItem item)
        {
            // Items without a name get a generated name from the current date and the point count,
            // ending for example in "_12Points" for twelve points.
            var name = string.IsNullOrEmpty(item.Name)
                ? $"Exported_{DateTime.Now:dd_MMM_yyyy}_{item.SettingOutModel.PointData.Count}Points"
                : item.Name;
            var fileName = name + ".csv";
            
            // The file goes to the temporary directory, and StreamWriter overwrites any earlier
            // export with the same name.
            var filepath = Path.Combine(Path.GetTempPath(), fileName);

            // The separator setting picks the culture and delimiter together. Decimal uses the
            // invariant culture with comma fields; otherwise the French culture writes decimal
            // commas, and a semicolon delimiter keeps them from splitting fields.
            var decimalBased = item.SettingOutModel.Separator == MeasuringUnitsSettings.SettingOutSeparator.Decimal;
            
            var cultureInfo = decimalBased
                ? CultureInfo.InvariantCulture
                : CultureInfo.CreateSpecificCulture("fr-FR");  
            var config = new CsvConfiguration(cultureInfo)
            {
                HasHeaderRecord = false,
                Delimiter = decimalBased ? "," : ";",
                DetectColumnCountChanges = true
            };

            // Both writers are disposed when this block ends, so the file is flushed and closed
            // before it is shared.
            await using (var writer = new StreamWriter(filepath))
            await using (var csv = new CsvWriter(writer, config))
            {
                // Only X and Y are written, one record per point, with no header row.
                await csv.WriteRecordsAsync(item.SettingOutModel.PointData.Select(x => new { x.X, x.Y }));
            }

            // Android expects a MIME type, while other platforms are given an Apple uniform type
            // identifier.
            var contentType =
                OperatingSystem.IsAndroid() ? "text/comma-separated-values" : "public.comma-separated-values-text";
            await _shareService.ShareFile(fileName, filepath, contentType, default);
            
            _analyticsService.Track(AnalyticsConstants.UserEvents.ExportLayoutCSV);
        }
    }
}
