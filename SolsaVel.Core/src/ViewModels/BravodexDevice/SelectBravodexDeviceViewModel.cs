/*
 * Presents the modules held by the device controller as a selectable list, keeps one of them
 * marked selected, and lets the user open a module's details, register a new one or deregister
 * one. Modules is rebuilt from the controller in Initialize and again on every ViewAppearing, then
 * the flagged module (or the first one) is selected. Deletion runs through a confirmation dialog,
 * then DoModuleDelete, then a connectivity check. If the device is offline, the module is
 * remembered and DataDisconnectedViewModel is opened, and OnResultReturned resumes the delete when
 * that screen returns true. The cancellation source is shared between a running deregistration and
 * ViewDestroy, and Close hands CurrentModule back as the result.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Controls;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Common;
using SolsaVel.Core.ViewModels.Settings;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace SolsaVel.Core.ViewModels.BravodexDevice
{
    public class SelectBravodexDeviceViewModel : BaseViewModelReturn<BravodexModule>
    {
        private readonly ICalnoFen _deviceController;
        private readonly IDialogService _dialogService;
        private readonly IToastService _toastService;
        private readonly IBluetoothConnectionService _bluetoothConnectionService;
        private readonly IConnectivityService _connectivityService;

        /// <summary>
        /// Created for each deregistration and disposed and nulled in its finally block, so it is
        /// non-null only while one is running; ViewDestroy cancels it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        private BravodexModule _currentModule;
        private string _title;
        private string _emptyText;
        private string _addButtonTitle;
        private bool _isBusy;

        private BravodexObservableCollection<BravodexModule> _modules = new BravodexObservableCollection<BravodexModule>();

        private IMvxCommand<BravodexModule> _selectedModuleCommand;
        private IMvxCommand<BravodexModule> _infoModuleCommand;
        private IMvxCommand<BravodexModule> _deletedModuleCommand;
        private IMvxAsyncCommand _addDeviceCommand;
        /// <summary>
        /// Set by DoModuleDelete whether or not the device is online, so OnResultReturned knows
        /// which module to delete once the data-disconnected screen reports back.
        /// </summary>
        private BravodexModule _moduleWaitingForDataDisconnectedResponse;

        public SelectBravodexDeviceViewModel(
            IConnectivityService connectivityService, 
            IBluetoothConnectionService bluetoothConnectionService, 
            IToastService toastService, 
            IDialogService dialogService,
            ICalnoFen deviceController,
            IMvxNavigationService navigationService) 
            : base(navigationService)
        {
            _connectivityService = connectivityService;
            _deviceController = deviceController;
            _dialogService = dialogService;
            _toastService = toastService;
            _bluetoothConnectionService = bluetoothConnectionService;
        }

        public BravodexObservableCollection<BravodexModule> Modules
        {
            get => _modules;
            set => SetProperty(ref _modules, value);
        }

        public BravodexModule CurrentModule
        {
            get => _currentModule;
            set => SetProperty(ref _currentModule, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string EmptyText
        {
            get => _emptyText;
            set => SetProperty(ref _emptyText, value);
        }

        public string AddButtonTitle
        {
            get => _addButtonTitle;
            set => SetProperty(ref _addButtonTitle, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        /// <summary>
        /// MvxCommand wraps the async void OnModuleSelected, so the command does not observe the
        /// Bluetooth disconnect it may await.
        /// </summary>
        public IMvxCommand<BravodexModule> SelectedModuleCommand =>
            _selectedModuleCommand ?? (_selectedModuleCommand = new MvxCommand<BravodexModule>(OnModuleSelected));

        public IMvxCommand<BravodexModule> InfoModuleCommand =>
            _infoModuleCommand ?? (_infoModuleCommand = new MvxAsyncCommand<BravodexModule>(OnModuleInformation));
        
        public IMvxCommand<BravodexModule> DeletedModuleCommand =>
            _deletedModuleCommand ?? (_deletedModuleCommand = new MvxAsyncCommand<BravodexModule>(OnModuleDeleted));
        
        public IMvxAsyncCommand AddDeviceCommand =>
            _addDeviceCommand ?? (_addDeviceCommand = new MvxAsyncCommand(OnAddDevice));

        public override Task Initialize()
        {
            Title = Localisation.Select_Bravodex_Device_Title;
            EmptyText = Localisation.Select_Bravodex_Device_Empty;
            AddButtonTitle = Localisation.Select_Bravodex_Device_Add_Button;
            
            LoadModulesFromAccount();

            return base.Initialize();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Cancels only when viewFinishing is true; otherwise an in-flight deregistration keeps
            // running.
            if (viewFinishing)
            {
                if (_cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested)
                    _cancellationTokenSource.Cancel();
            }

            base.ViewDestroy(viewFinishing);
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            
            LoadModulesFromAccount();
            // Raised explicitly because the collection instance stays the same after Clear and
            // AddRange, so bindings on the property itself refresh.
            RaisePropertyChanged(() => Modules);
        }
        
        protected override async Task OnResultReturned(ViewModelResultMessage message)
        {
            // A null message or a result from any other screen is ignored.
            if (message?.IsFrom<DataDisconnectedViewModel>() ?? false)
            {
                // Stops listening first, so a later result cannot trigger the delete a second
                // time.
                StopListeningForReturnResults();
                
                // Only a true result resumes deleting the remembered module; false or a missing
                // result abandons it.
                if (message?.GetResult<bool>() ?? false)
                    await ProcessModuleDeleteRequest(_moduleWaitingForDataDisconnectedResponse);
            }
        }

        private void LoadModulesFromAccount()
        {
            // Rebuilt from scratch, so modules removed from the controller elsewhere disappear
            // here too.
            Modules.Clear();

            // A null controller or a null or empty CurrentModules leaves the list empty and
            // selects nothing.
            if (_deviceController?.CurrentModules?.Any() == true)
                Modules.AddRange(_deviceController.CurrentModules);

            // With modules A and B where only B is flagged, B is chosen; with neither flagged, A
            // is chosen.
            var selectedModule = Modules.FirstOrDefault(x => x.IsSelected);
            if (selectedModule == null)
                selectedModule = Modules.FirstOrDefault();

            if (selectedModule != null)
                OnModuleSelected(selectedModule);
        }

        private async void OnModuleSelected(BravodexModule module)
        {
            // Reselecting the current module, or passing null, changes nothing and skips the save
            // and the disconnect.
            if (CurrentModule == module || module == null)
                return;
            
            // The old flag is cleared before the new one is set, so this path never leaves two
            // modules flagged.
            if (CurrentModule != null) CurrentModule.IsSelected = false;
            
            CurrentModule = module;
            CurrentModule.IsSelected = true;
            // Persists the changed selection flags through the controller.
            _deviceController.Save();

            // Disconnects only when a connected device has a name that differs, ignoring case,
            // from the new module's name. For example, with "Alpha" connected, selecting "alpha"
            // keeps the link but selecting "Beta" drops it. With no device connected, the
            // comparison yields null and nothing happens.
            if (_bluetoothConnectionService.CurrentDevice?.Name?.Equals(CurrentModule?.Name, StringComparison.CurrentCultureIgnoreCase) == false)
                await _bluetoothConnectionService.Disconnect();
        }
        
        private Task OnAddDevice() => NavigationService.Navigate<RegisterBravodexDeviceViewModel>();

        private Task OnModuleInformation(BravodexModule module) => NavigationService.Navigate<BravodexDeviceDetailsViewModel, BravodexModule>(module);
        
        private Task OnModuleDeleted(BravodexModule module)
        {
            // While a deregistration is running, further delete requests are ignored.
            if (IsBusy) return Task.CompletedTask;
            
            // Confirming runs DoModuleDelete; cancelling resets IsBusy.
            return _dialogService.ShowConfirmationCancelAsync(Localisation.Select_Bravodex_Device_Remove_Dialog_Title,
                Localisation.Select_Bravodex_Device_Remove_Dialog_Body, Localisation.Common_Yes, Localisation.Common_Cancel, DialogIcon.None,
                async () => await DoModuleDelete(module),
                () => { IsBusy = false; return Task.CompletedTask; },
                Dialogs.Orientation.Vertical, false,
                ButtonStyle.Positive);
        }

        private async Task DoModuleDelete(BravodexModule module)
        {
            var hasConnection = await CheckDataConnection();
            // Stored before the offline return, so the resumed delete in OnResultReturned has the
            // module.
            _moduleWaitingForDataDisconnectedResponse = module;
            
            if (!hasConnection)
                return;
            
            await ProcessModuleDeleteRequest(module);
        }
        
        private async Task ProcessModuleDeleteRequest(BravodexModule module)
        {
            IsBusy = true;
            _cancellationTokenSource = new CancellationTokenSource();

            try
            {
                _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                // WhenAll waits for both tasks, so the busy state lasts at least one second. A 200
                // ms deregistration takes about 1 s overall, while a 3 s one takes 3 s. Cancelling
                // makes the delay throw, which lands in the OperationCanceledException catch.
                var minWaitTask = Task.Delay(1000, _cancellationTokenSource.Token);
                var request = _deviceController.DeregisterModule(module, _cancellationTokenSource.Token);

                await Task.WhenAll(minWaitTask, request);
                // Checked again after both tasks finish, so a cancel that arrives during the wait
                // skips all result handling.
                _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                // The task has already completed, so this only reads its value.
                var result = await request;

                if (result)
                {
                    // Drops the Bluetooth link only if the removed module is the device that is
                    // connected now.
                    if (_bluetoothConnectionService.CurrentDevice?.Name?.Equals(module.Name,
                            StringComparison.CurrentCultureIgnoreCase) == true)
                        await _bluetoothConnectionService.Disconnect();

                    Logger.Singleton.Warn(nameof(SelectBravodexDeviceViewModel), $"Deregistered module {module?.SerialNumber}");

                    Modules.Remove(module);
                    
                    // The removed instance still carries its flag. Selecting the new first module
                    // moves the selection. When the list is empty, OnModuleSelected(null) returns
                    // at once, so CurrentModule is cleared explicitly.
                    if (module.IsSelected)
                    {
                        OnModuleSelected(Modules.FirstOrDefault());
                        if (!Modules.Any())
                            CurrentModule = null;
                    }

                    AnalyticsService.Track(AnalyticsConstants.UserEvents.DeregisteredModuleEvent,
                        (AnalyticsConstants.Properties.ModuleNameProperty, module.DisplayName),
                        (AnalyticsConstants.Properties.ModuleIdProperty, module.ID));
                    _toastService.Show(Localisation.Select_Bravodex_Device_Remove_Toast_Success, ToastDuration.Short);
                    
                    // Raised so that bindings showing the empty state update once the last module
                    // is gone.
                    if (Modules.Count() == 0)
                        await RaisePropertyChanged(() => Modules);
                }
                else
                {
                    Logger.Singleton.Error(nameof(SelectBravodexDeviceViewModel), $"Failed to deregister module with serial number {module?.SerialNumber}");

                    await _dialogService.ShowOkAsync(Localisation.Common_Error,
                        Localisation.Select_Bravodex_Device_Remove_Error_Dialog_Body, DialogIcon.None, Dialogs.Orientation.Vertical);
                }
            }
            catch (OperationCanceledException) {}
            catch (Exception ex)
            {
                // Other failures are only logged and the user sees no dialog.
                Logger.Singleton.LogException(ex);
            }
            finally
            {
                // Runs on every path, so the busy flag and the cancellation source never outlive
                // the request.
                IsBusy = false;
                
                if (_cancellationTokenSource != null)
                {
                    _cancellationTokenSource.Dispose();
                    _cancellationTokenSource = null;
                }
            }
        }
        
        protected override Task Close()
        {
            // The caller receives the current module, which is null if none remains.
            Result = CurrentModule;
            return base.Close();
        }
        
        private async Task<bool> CheckDataConnection()
        {
            // Returning false makes DoModuleDelete stop, and the delete resumes only through
            // OnResultReturned.
            var hasConnection = _connectivityService.IsConnected();
            
            if (hasConnection) 
                return true;
           
            // Listening starts before navigating, so the screen's result is not missed.
            StartListeningForReturnResults();
            await NavigationService.Navigate<DataDisconnectedViewModel>();
            return false;
        }
    }
}
