/*
 * Checks and requests the Android runtime permissions for Bluetooth, filling in the hooks of the
 * platform-neutral base service. On API 31 and above, each missing Bluetooth permission is
 * requested from the current activity, one at a time. The waiting call holds a
 * TaskCompletionSource that is completed when a PermissionGrantedMessage arrives through the
 * MvvmCross messenger, which is subscribed once in the constructor. After both requests the result
 * is read back from the system. Below API 31 Bluetooth counts as granted, and location permission
 * is checked instead.
 */
namespace SolsaVel.Droid.Services
{
    using System;
    using System.Threading.Tasks;
    using Android;
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using AndroidX.Core.App;
    using AndroidX.Core.Content;
    using SolsaVel.Core.Messages;
    using SolsaVel.Core.Services;
    using MvvmCross.Plugin.Messenger;
    using Xamarin.Essentials;

    public class PermissionsService : Core.Services.PermissionsService
    {
        /// <summary>
        /// The pending request shared by AssertPermissionAsync and OnPermissionGranted. It is null
        /// when no request is waiting, and a new request replaces it.
        /// </summary>
        TaskCompletionSource<bool> _permissionTaskCompletionSource;
        MvxSubscriptionToken _onPermissionGrantedToken;
        private IMvxMessenger _messengerService;

        public PermissionsService(IDeviceInfoService deviceInfoService, IMainThreadService mainThreadService, IMvxMessenger messengerService) : base(deviceInfoService, mainThreadService)
        {
            this._messengerService = messengerService;
            // The token is kept in a field because an MvvmCross messenger subscription lasts only
            // while its token is referenced.
            SubscribeToPermissionGrantedMessage();
        }

        protected override async Task<bool> RequestBluetoothPermission()
        {
            // BLUETOOTH_SCAN and BLUETOOTH_CONNECT became runtime permissions in API 31, so older
            // versions return true without asking.
            if ((int)Build.VERSION.SdkInt >= 31)
            {
                var isGrantedScan = await AssertPermissionAsync(Manifest.Permission.BluetoothScan);
                var isGrantedConnect = await AssertPermissionAsync(Manifest.Permission.BluetoothConnect);
                // The answer comes from the system's current state for both permissions, not from
                // the values reported by the messages.
                return RecheckBluetoothPermissions();
            }
            return true;
        }

        async Task<bool> AssertPermissionAsync(string permission)
        {
            // An already-granted permission returns at once, without showing a dialog.
            var isGranted = ContextCompat.CheckSelfPermission(Android.App.Application.Context, permission) == Permission.Granted;
            if (isGranted)
            {
                await Task.FromResult(0);
                return true;
            }
            else
            {
                // Each request gets a fresh source, and the await below resumes only when
                // OnPermissionGranted sets its result.
                _permissionTaskCompletionSource = new TaskCompletionSource<bool>();
                
                // Request code 1 is passed for every permission; nothing in this class tells
                // requests apart by it.
                ActivityCompat.RequestPermissions(Platform.CurrentActivity, new string[]
                {
                    permission
                }, 1);
				
                var result = await _permissionTaskCompletionSource.Task;
                // Cleared so that a message arriving while no request is pending is ignored by the
                // null-conditional in OnPermissionGranted.
                _permissionTaskCompletionSource = null;

                return result;
            }
        }

        bool RecheckBluetoothPermissions()
        {
            var isGrantedScan = ContextCompat.CheckSelfPermission(Android.App.Application.Context, Manifest.Permission.BluetoothScan) == Permission.Granted;
            var isGrantedConnect = ContextCompat.CheckSelfPermission(Android.App.Application.Context, Manifest.Permission.BluetoothConnect) == Permission.Granted;
            return isGrantedScan && isGrantedConnect;
        }
        
        void OnPermissionGranted(PermissionGrantedMessage permissionGrantedMessage)
        {
            // Completes the waiting request with the reported grant, or does nothing when no
            // request is pending.
            _permissionTaskCompletionSource?.SetResult(permissionGrantedMessage.Granted);
        }

        void SubscribeToPermissionGrantedMessage()
        {
            // This guard keeps a single subscription even if the method is called again.
            if (_onPermissionGrantedToken == null)
            {
                _onPermissionGrantedToken = _messengerService.Subscribe<PermissionGrantedMessage>(OnPermissionGranted);
            }
        }

        protected override bool HasGrantedBluetoothPermission()
        {
            // Returns true on any version below API 31; on newer versions only the scan permission
            // is tested.
            return (int) Build.VERSION.SdkInt < 31 ||
                   (ContextCompat.CheckSelfPermission(Android.App.Application.Context, Manifest.Permission.BluetoothScan) ==
                    Permission.Granted);
        }

        public override async Task<bool> CheckLocationPermission()
        {
            // Below API 31 the when-in-use location status is only read, not requested, so no
            // prompt appears; from API 31 on, true is returned without any check.
            if ((int) Build.VERSION.SdkInt < 31)
            {
                var locationStatus = await new Permissions.LocationWhenInUse().CheckStatusAsync();
                return locationStatus == PermissionStatus.Granted;
            }
            else
            {
                return true;
            }
        }
    }
}
