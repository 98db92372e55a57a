// Written from IPermissionsService and the Android head's subclass: the checks, with the platform hooks it overrides.
namespace SolsaVel.Core.Services
{
    public class PermissionsService : IPermissionsService
    {
        protected readonly IDeviceInfoService _deviceInfoService;
        protected readonly IMainThreadService _mainThreadService;

        public PermissionsService(IDeviceInfoService deviceInfoService, IMainThreadService mainThreadService)
        {
            _deviceInfoService = deviceInfoService;
            _mainThreadService = mainThreadService;
        }

        // On Android 11 and below Bluetooth scanning rests on the location permission.
        public async Task<PermissionState> CheckBluetoothPermission() =>
            HasGrantedBluetoothPermission() && (!_deviceInfoService.IsAndroid() || await CheckLocationPermission())
                ? PermissionState.Granted : PermissionState.Denied;

        public async Task<bool> CheckAndRequestBluetoothPermission()
        {
            if (HasGrantedBluetoothPermission())
                return true;
            var granted = false;
            await _mainThreadService.InvokeOnMainThreadAsync(async () => granted = await RequestBluetoothPermission());
            return granted;
        }

        public Task<bool> CheckAndRequestLocationPermission() => CheckLocationPermission();

        protected virtual Task<bool> RequestBluetoothPermission() => Task.FromResult(HasGrantedBluetoothPermission());

        protected virtual bool HasGrantedBluetoothPermission() => true;

        public virtual Task<bool> CheckLocationPermission() => Task.FromResult(true);
    }
}
