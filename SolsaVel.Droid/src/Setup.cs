// The head's MvvmCross setup: logging through the core's logger, the app's presenter with the core's hints, the platform
// services Core resolves (before App.Initialize, which uses some of them), then the head's permissions service over the core's.
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.IoC;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Presenters;
using Plugin.BLE;
using SolsaVel.Core;
using SolsaVel.Core.Audio;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.DeepLink;
using SolsaVel.Core.DeepLink.Handlers.ExternalFile;
using SolsaVel.Core.Factories;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Mvvm;
using SolsaVel.Core.Reporting;
using SolsaVel.Core.Repositories;
using SolsaVel.Core.Repositories.Interfaces;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Essentials;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Droid.Presenter;
using SolsaVel.Droid.Services;
using FileSystem = SolsaVel.Droid.Services.FileSystem;
using ILocationService = SolsaVel.Core.Location.ILocationService;
using MediaPickerService = SolsaVel.Droid.Services.MediaPickerService;
using PermissionsService = SolsaVel.Droid.Services.PermissionsService;

namespace SolsaVel.Droid
{
    public class Setup : MvxAndroidSetup<App>
    {
        protected override ILoggerFactory CreateLogFactory() => new MvxLoggerFactory();
        protected override ILoggerProvider CreateLogProvider() => new MvxLoggerProvider();

        protected override IMvxViewPresenter CreateViewPresenter()
        {
            var presenter = new BravodexViewPresenter();
            presenter.AddPresentationHintHandler<HiddenPopToRootPresentationHint>(hint => presenter.PopTo(hint.ViewModelToPopTo));
            presenter.AddPresentationHintHandler<CloseTopModalPresentationHint>(hint => presenter.Current is { } top ? presenter.Close(top) : Task.FromResult(false));
            return presenter;
        }

        protected override void InitializeFirstChance(IMvxIoCProvider ioc)
        {
            ioc.LazyConstructAndRegisterSingleton<ILocalisedStringService, LocalisedStringService>();
            ioc.LazyConstructAndRegisterSingleton<IFileSystem, FileSystem>();
            ioc.LazyConstructAndRegisterSingleton<IPreferencesService, PreferencesService>();
            ioc.LazyConstructAndRegisterSingleton<IDialogService, DialogService>();
            ioc.LazyConstructAndRegisterSingleton<IToastService, ToastService>();
            ioc.LazyConstructAndRegisterSingleton<IThemeService, ThemeService>();
            ioc.LazyConstructAndRegisterSingleton<IDarkModeService, ThemeService>();
            ioc.LazyConstructAndRegisterSingleton<IScreenDimService, ScreenDimService>();
            ioc.LazyConstructAndRegisterSingleton<IDeviceInfoService, DeviceInfoService>();
            ioc.LazyConstructAndRegisterSingleton<IAppVersionService, AppVersionService>();
            ioc.LazyConstructAndRegisterSingleton<ILocaleService, LocaleService>();
            ioc.LazyConstructAndRegisterSingleton<IImageCacheService, ImageCacheService>();
            ioc.LazyConstructAndRegisterSingleton<IExportBitmapHandler, ExportBitmapHandler>();
            ioc.LazyConstructAndRegisterSingleton<IGpuImageService, GpuImageService>();
            ioc.LazyConstructAndRegisterSingleton<IMediaPickerService, MediaPickerService>();
            ioc.LazyConstructAndRegisterSingleton<IFileTypeProvider, FileTypeProvider>();
            ioc.LazyConstructAndRegisterSingleton<IExternalFileProvider, ExternalFileProvider>();
            ioc.LazyConstructAndRegisterSingleton<IExternalZipProvider, ExternalFileProvider>();
            ioc.LazyConstructAndRegisterSingleton<IDeepLinkReturnHandler, DeepLinkReturnHandler>();
            ioc.LazyConstructAndRegisterSingleton<IAppApiService, AppApiService>();
            ioc.LazyConstructAndRegisterSingleton<IBluetoothNativeDeviceService, BluetoothNativeDeviceService>();
            ioc.LazyConstructAndRegisterSingleton<ILocationService, LocationService>();
            ioc.LazyConstructAndRegisterSingleton<IAppStoreService, AppStoreService>();
            ioc.LazyConstructAndRegisterSingleton<ISocialService, SocialService>();
            ioc.LazyConstructAndRegisterSingleton<ITutorialService, TutorialService>();
            ioc.LazyConstructAndRegisterSingleton<IReportingComponent, ReportingComponent>();
            ioc.LazyConstructAndRegisterSingleton<IAudioControlService, AudioControlService>();
            ioc.RegisterType<SolsaVel.Core.SkiaLib.ISkiaDisplaySync, SkiaDisplaySync>();
            ioc.RegisterSingleton(CrossBluetoothLE.Current);
            ioc.RegisterSingleton(CrossBluetoothLE.Current.Adapter);

            // The core's own implementations that nothing in the core registers.
            ioc.LazyConstructAndRegisterSingleton<IHttpClientFactory, HttpClientFactory>();
            ioc.LazyConstructAndRegisterSingleton<IApiService, ApiService>();
            ioc.LazyConstructAndRegisterSingleton<IAccountService, AccountService>();
            ioc.LazyConstructAndRegisterSingleton<ICalibrationRepository, CalibrationRepository>();
            ioc.LazyConstructAndRegisterSingleton<ICompassService, CompassService>();
            ioc.LazyConstructAndRegisterSingleton<IFirmwareService, BluetoothFirmwareService>();
            ioc.LazyConstructAndRegisterSingleton<IBluetoothFirmwareUpdateService, BluetoothFirmwareUpdateService>();
            ioc.LazyConstructAndRegisterSingleton<IPushNotificationService, OneSignalPushNotificationService>();
        }

        protected override void InitializeLastChance(IMvxIoCProvider ioc)
        {
            ioc.LazyConstructAndRegisterSingleton<IPermissionsService, PermissionsService>();
        }
    }
}
