/*
 * Onboarding page that gates Continue on Bluetooth, which counts as ready only when the permission
 * is Granted and the adapter is on. A two-second repeating timer polls that state and raises
 * BluetoothPermissionsChanged only when the result flips; on the first appearance, one forced
 * check raises the event regardless. The timer is started in the constructor and on each
 * appearance, stopped on disappearance, and disposed when the view is finishing. The two commands
 * either request the permission or show an explanatory dialog.
 */
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Dialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Threading.Tasks;

namespace SolsaVel.Core.ViewModels.OnBoarding;

public class OnBoardingPermissionsViewModel : BaseOnBoardingViewModel
{
    private readonly IPermissionsService _permissionsService;
    private readonly IDialogService _dialogService;
    /// <summary>
    /// Makes sure the forced, event-raising check runs only on the first ViewAppeared of this
    /// instance.
    /// </summary>
    private bool forcedPermissionTrigger = false;
    
    /// <summary>
    /// Last computed readiness; it starts false, so a first check that finds Bluetooth ready counts
    /// as a change.
    /// </summary>
    private bool _currentBluetoothPermissionsStatus;

    private readonly System.Timers.Timer _checkPermissionsTimer;
    
    private IMvxCommand _requestBluetoothCommand;
    public IMvxCommand RequestBluetoothCommand =>
        _requestBluetoothCommand ??= new MvxAsyncCommand(OnRequestBluetooth);
    
    private IMvxCommand _promptBluetoothCommand;
    public IMvxCommand PromptBluetoothCommand =>
        _promptBluetoothCommand ??= new MvxAsyncCommand(OnPromptBluetooth);
    
    public event EventHandler<bool> BluetoothPermissionsChanged;

    protected override string AnalyticsPageClosedId => nameof(OnBoardingPermissionsViewModel);

    public OnBoardingPermissionsViewModel(ICalnoFen deviceController, IAppStartupService appStartupService, IPermissionsService permissionService, IDialogService dialogService, IMvxNavigationService navigationService)
        : base(deviceController, appStartupService, navigationService)
    {
        _permissionsService = permissionService;
        _dialogService = dialogService;

        // AutoReset makes Elapsed fire every 2000 ms until stopped; with no synchronising object
        // it fires on a pool thread, so the handler moves its work to the main thread.
        _checkPermissionsTimer = new System.Timers.Timer(2000) { AutoReset = true };

        // Continue stays blocked until a check finds Bluetooth ready.
        CanContinue = false;
        _checkPermissionsTimer.Elapsed += async (_, _)
            => await CheckPermissionsTimer_Elapsed();
        _checkPermissionsTimer.Start();
    }
    
    public override void ViewAppeared()
    {
        base.ViewAppeared();
        _checkPermissionsTimer.Start();
        if (this.forcedPermissionTrigger)
            return;
        this.forcedPermissionTrigger = true;
        Task.Run(() => CheckPermissionsTimer_Elapsed(true));
    }

    public override void ViewDisappeared()
    {
        base.ViewDisappeared();
        _checkPermissionsTimer.Stop();
    }

    public override void ViewDestroy(bool viewFinishing = true)
    {
        base.ViewDestroy(viewFinishing);
        // When the view is not finishing the timer is left alone, so a later ViewAppeared can
        // start it again.
        if (viewFinishing)
        {
            _checkPermissionsTimer.Stop();
            _checkPermissionsTimer.Dispose();
        }
    }

    private async Task CheckPermissionsTimer_Elapsed(bool forceTriggerEvent = false)
    {
        // The status read and the event both run on the main thread, so subscribers may touch UI;
        // CanContinue is set only after that work completes.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            var oldStatus = _currentBluetoothPermissionsStatus;

            var bluetoothStatus = await _permissionsService.CheckBluetoothPermission();
            // Both conditions are required: a granted permission with the adapter off still gives
            // false.
            _currentBluetoothPermissionsStatus = bluetoothStatus == PermissionState.Granted && Plugin.BLE.CrossBluetoothLE.Current.IsOn;

            // Example: old false and new true raises the event with true; old true and new true
            // raises nothing unless the check is forced.
            if (forceTriggerEvent || oldStatus != _currentBluetoothPermissionsStatus)
                this.BluetoothPermissionsChanged?.Invoke(this, _currentBluetoothPermissionsStatus);
        });
        CanContinue = _currentBluetoothPermissionsStatus;
    }

    private async Task OnRequestBluetooth()
    {
        await _permissionsService.CheckAndRequestBluetoothPermission();
    }

    private async Task OnPromptBluetooth()
    {
        // Shows an OK-only dialog and completes when the user dismisses it.
        await _dialogService.ShowOkAsync(Localisation.On_Boarding_No_Bluetooth_Permission_Dialog_Title,
            Localisation.On_Boarding_No_Bluetooth_Permission_Dialog_Body, DialogIcon.Bluetooth, Orientation.Horizontal, false);
    }
}
