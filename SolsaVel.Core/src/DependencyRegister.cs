/*
 * Binds the core's services, controllers, repositories, API clients and ribbon services to their
 * implementations in the MvvmCross IoC container, then builds an AutoMapper mapper from
 * AutoMapperProfile and registers it. Register makes one pass of bindings. Per-resolve types are
 * built anew on each request. Lazy singletons are built once, on first request, and their
 * constructor dependencies are resolved from this same container at that moment. Only the mapper
 * configuration and the mapper are built while Register runs, so other construction costs and
 * constructor failures show up at first resolve, not here.
 */
using AutoMapper;
using IxMilia.Dxf;
using IxMilia.Dxf.Entities;
using Microsoft.Maui.ApplicationModel;
using SolsaVel.Core.Api;
using SolsaVel.Core.Api.Requests;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Calibration;
using SolsaVel.Core.Components.Token;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.DeepLink;
using SolsaVel.Core.Factories;
using SolsaVel.Core.GarneRio;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.RibbonState;
using SolsaVel.Core.RibbonState.Services;
using SolsaVel.Core.Repositories;
using SolsaVel.Core.Repositories.Interfaces;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Essentials;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.Tracking.Providers;
using SolsaVel.Core.Database.Data;
using SolsaVel.Core.Database.Repositories;
using SolsaVel.Core.WebApi;
using SolsaVel.Core.WebApi.Request;
using SolsaVel.Core.WebApi.UserAccount;
using SolsaVel.Core.WebApi.BravodexDevice;
using SolsaVel.Core.WebApi.AccessToken;
using SolsaVel.Core.WebApi.Sync;
using SolsaVel.Core.WebApi.Support;
using MvvmCross;
using MvvmCross.IoC;
using System.Numerics;

namespace SolsaVel.Core
{
    /// <summary>
    /// Central binding list for the core. Register must run before any of these interfaces is
    /// resolved.
    /// </summary>
    public static class DependencyRegister
    {
        /// <summary>
        /// RegisterType builds a fresh instance on every resolve. LazyConstructAndRegisterSingleton
        /// builds one shared instance on first resolve. Because of that, the order of the lazy
        /// singletons here does not matter: all bindings exist before the first one is built.
        /// </summary>
        public static void Register()
        {
            // Controllers
            Mvx.IoCProvider.RegisterType<IColorGeneratorService, ColorGeneratorService>();
            // Each of these controller and service bindings is per-resolve. State that one
            // consumer sets on its instance is never seen by another consumer, and nothing here
            // keeps an instance alive between resolves.
            Mvx.IoCProvider.RegisterType<IMeasurementResultLayerService, MeasurementResultLayerService>();   
            Mvx.IoCProvider.RegisterType<IMeasurementFoldersController, MeasurementFoldersController>();
            Mvx.IoCProvider.RegisterType<ILayersCalculatorController, LayersCalculatorController>();
            Mvx.IoCProvider.RegisterType<IMeasurementLayersController, MeasurementLayersController>();
            // These are bound by concrete class with no interface, so callers resolve the class
            // itself. Each resolve gives a new instance.
            Mvx.IoCProvider.RegisterType<SecureStorageHandler>();
            Mvx.IoCProvider.RegisterType<FallbackSecureStorageHandler>();
            // RegisterType with a single type argument binds the class to itself. A consumer that
            // asks for an interface these providers implement does not find them through these
            // lines; it must request the concrete class.
            Mvx.IoCProvider.RegisterType<SentryProvider>();
            Mvx.IoCProvider.RegisterType<SegmentProvider>();

            // Animation
            Mvx.IoCProvider.RegisterType<ISkiaAnimator, SkiaAnimator>();

            // Services
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISecureStorageService, SecureStorageService>();
            // A singleton whose constructor takes a per-resolve type, such as one of the handlers
            // above, keeps the instance built at its own first resolve for the rest of the app
            // lifetime. It does not get a fresh one each time.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ITransferService, TransferService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMainThreadService, MainThreadService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDateTimeService, DateTimeService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IEncryptionService, EncryptionService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAnalyticsService, AnalyticsService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IConnectivityService, ConnectivityService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMeasurementOnBoardingService, MeasurementOnBoardingService>();
            // Being a singleton, the startup service is built the first time anything resolves it.
            // Any work in its constructor runs at that moment, not when Register is called.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAppStartupService, AppStartupService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPermissionsService, PermissionsService>();
            // All Bluetooth services are singletons, so scan, connection, characteristic and
            // keep-alive state exist once per app rather than once per consumer.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBluetoothStateService, BluetoothStateService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBluetoothConnectionService, BluetoothConnectionService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBackgroundDisconnectService, BackgroundDisconnectService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBluetoothScanService, BluetoothScanService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBluetoothCharacteristicService, BluetoothCharacteristicService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBluetoothDeviceMeasureService, BluetoothDeviceMeasureService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBluetoothKeepAliveService, BluetoothKeepAliveService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBluetoothBatteryService, BluetoothBatteryService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBluetoothRSSIService, BluetoothRSSIService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBluetoothFirmwareStatusService, BluetoothFirmwareStatusService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBluetoothFirmwareDialogService, BluetoothFirmwareDialogService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBluetoothMtuService, BluetoothMtuService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBluetoothLDMService, BluetoothLDMService>();
            // The general Bluetooth service is bound after the narrower Bluetooth services. As the
            // method summary explains, that order has no effect on construction, because every
            // binding is in place before the first lazy singleton is built.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBluetoothService, BluetoothService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ILEDControlService, LEDControlService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMeasurementTrackingService, MeasurementTrackingService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMeasurementProcessor, MeasurementProcessor>();
            // Each interface has a single binding here. Binding the same interface again replaces
            // this one, so the device engine and result handler are picked only at this point.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMeasurementEngine, DeviceMeasurementEngine>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMeasurementResultHandler, MeasurementMk3ResultHandler>();
            // The measurement controller is one shared instance. The engine and result handler it
            // may take in its constructor are therefore the single instances chosen above.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMeasurementController, MeasurementController>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMeasurementDataSaver, MeasurementDataSaver>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IFileService, FileService>();
            // The database and its connection factory are each one shared instance for the whole
            // app lifetime.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBravodexDatabase, BravodexSQLiteDatabase>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDbConnectionFactory, DbConnectionFactory>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IEmailService, EmailService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBrowserService, BrowserService>();
            // One settings factory serves all callers. Any cache or field it holds is shared
            // across the app.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISettingsFactory, SettingsFactory>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IShareService, ShareService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IExportService, ExportService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDeepLinkResultMarshaller, DeepLinkResultMarshaller>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDeepLinkCommandParser, DeepLinkCommandParser>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDeepLinkService, DeepLinkService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISupportSettingsService, SupportSettingsService>();
            // Firmware version data is served by the JSON-backed repository only. To switch the
            // source, this binding has to change, because no other binding for the interface is
            // made here.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IFirmwareVersionRepository, JsonFirmwareVersionRepository>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ICalibrationDataTransposer, BravodexOneCalibrationDataTransposer>();
            // The save-state service is one instance, so state saved through it by one consumer is
            // visible to every other consumer that resolves the interface.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISaveStateService, BasicSaveStateService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ITargetInformationService, TargetInformationService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IUserFeatureService, UserFeatureService>();


            // Ribbons
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IRibbonFactory, RibbonFactory>();
            // The ribbon factory above is shared, but each ribbon service below is per-resolve.
            // Two consumers that resolve the same ribbon service interface therefore receive
            // separate instances with separate state.
            Mvx.IoCProvider.RegisterType<IRibbonFileService, RibbonFileService>();
            Mvx.IoCProvider.RegisterType<IRibbonLayersService, RibbonLayersService>();
            Mvx.IoCProvider.RegisterType<IRibbonEditService, RibbonEditService>();
            Mvx.IoCProvider.RegisterType<IRibbonViewService, RibbonViewService>();
            Mvx.IoCProvider.RegisterType<IRibbonFloorService, RibbonFloorService>();


            // The coach service is a singleton placed among per-resolve types. Resolving it
            // repeatedly still returns the one instance built the first time.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ICoachService, CoachService>();
            // These are per-resolve, unlike most measurement types above, so each consumer gets
            // its own controller and bridge.
            Mvx.IoCProvider.RegisterType<ISkiaMeasurementController, SkiaMeasurementController>();
            Mvx.IoCProvider.RegisterType<IMeasurementPostProcessingBridge, MeasurementPostProcessingBridge>();

            // These three are app-wide single instances. The selected-items service in particular
            // holds one selection shared by every consumer that resolves it.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IFloorPlanRoomCenterCalculator, FloorPlanRoomCenterCalculator>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISettingOutService, SettingOutService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISelectedItemsService, SelectedItemsService>();

            // Components
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ITokenComponent, TokenComponent>();

            // Repositories
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISettingOutRepository, SettingOutRepository>();

            // Controllers
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ILoginController, LoginController>();
            // Registered as a singleton alongside the login and account controllers. Every
            // consumer resolves the same instance.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ICalnoFen, CalnoFen>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IUserAccountController, UserAccountController>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISupportController, SupportController>();

            // Services
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IUserAccountService, UserAccountService>();
            // Account and device services are single instances. If they take the account API
            // classes further down, they receive those shared API instances, because lazy
            // construction ignores the order of these lines.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IUserDeviceService, UserDeviceService>();

            // Authentication and support services follow the same singleton rule. A single
            // authentication instance means any token state it keeps is the same for all callers.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAuthenticationService, AuthenticationService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISupportService, SupportService>();

            // Api
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IApiConfig, ApiConfig>();
            // The HTTP connection, request builder, response handler and authenticated request
            // handler are each one instance. Any API class that takes one of them in its
            // constructor receives that same shared object.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAuthenticatedApiRequestHandler, AuthenticatedApiRequestHandler>();   
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IHttpConnection, HttpConnection>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IHttpRequestBuilder, HttpRequestBuilder>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IHttpResponseMessageHandler, HttpResponseMessageHandler>();        

            // Api implementations
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IUserAccountApi, UserAccountApi>();
            // Each API client is one shared instance built on first resolve. This keeps the number
            // of API objects fixed at one per interface, however many consumers ask for them.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBravodexDeviceApi, BravodexDeviceApi>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IRefreshAccessTokenApi, RefreshAccessTokenApi>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IRevokeAccessTokenApi, RevokeAccessTokenApi>();      
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IKeepAliveApi, KeepAliveApi>();      
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISupportApi, SupportApi>();    

            // AutoMapper
            var mConfig = new MapperConfiguration(cfg => {
                // The shared mapper knows only the mappings declared in AutoMapperProfile. Unlike
                // the lazy bindings, the configuration is built right here, so any exception
                // AutoMapper throws while reading the profile comes out of Register itself.
                cfg.AddProfile(new AutoMapperProfile());
            });
            // CreateMapper returns IMapper, so the mapper is bound under IMapper and one instance
            // is shared by all consumers.
            Mvx.IoCProvider.RegisterSingleton(mConfig.CreateMapper());
        }
    }
}
