/*
 * Runs the MvvmCross startup sequence. Units and version tracking come first, then service
 * registration and the coach settings migration, then launch counters, and the startup view model
 * is registered last as the first screen. It also filters Plugin.BLE trace output into the app
 * logger.
 */
using Microsoft.Maui.ApplicationModel;
using SolsaVel.Core.Services;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Settings;
using SolsaVel.Core.ViewModels.AppStartup;
using MvvmCross;
using MvvmCross.ViewModels;
using System;
using SolsaVel.Core.Database.Data;
using SolsaVel.Core.Database.Repositories;
using ZalleVik;

namespace SolsaVel.Core
{
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            Units.Setup();

            VersionTracking.Track();

            RegisterAppServices();
            MigrateCoachSettings();

            TrackExtraVersionInformation();

            RegisterAppStart<AppStartupViewModel>();
        }

        private void RegisterAppServices()
        {
            // This resolves before DependencyRegister.Register runs, and the null-conditional
            // leaves the string service null if no IoC provider exists yet.
            Strings.Localisation.StringService = Mvx.IoCProvider?.Resolve<ILocalisedStringService>();

            DependencyRegister.Register();

            Plugin.BLE.Abstractions.Trace.TraceImplementation = (format, @params) =>
            {
                // Tracing stays silent unless verbose BLE logging is turned on and diagnostics are
                // not suppressed.
                if (!DeveloperSettings.EnableFullVerboseBLELogging || Bluetooth.BluetoothTask.SupressDiagnostics)
                {
                    return;
                }

                // Characteristic-changed messages are dropped, which keeps each incoming
                // notification out of the log.
                if (format.StartsWith("OnCharacteristicChanged:"))
                {
                    return;
                }

                Logger.Singleton.Info("Plugin.BLE", format, @params);
            };

            Plugin.BLE.Abstractions.Utils.TaskBuilder.MainThreadInvoker = null;

            var imageCacheService = Mvx.IoCProvider?.Resolve<IImageCacheService>();
            imageCacheService?.Setup();
        }

        private void TrackExtraVersionInformation()
        {
            // The first launch date is written only once, and the flag stops later launches from
            // overwriting it.
            if (!AppDeviceSettings.HasTrackedFirstLaunchDate)
            {
                AppDeviceSettings.FirstLaunchDate = DateTime.Now;
                AppDeviceSettings.HasTrackedFirstLaunchDate = true;
            }

            // Incremented on every Initialize, so a count of 1 means this is the first launch.
            AppDeviceSettings.TotalLaunchCount++;
        }

        private void MigrateCoachSettings()
        {
            try
            {
                CoachSettings.MigrateCoachSettings();
            } 
            catch (Exception e)
            {
                Logger.Singleton.Error("CoachSettings", "Failed to migrate coach settings.");
                Logger.Singleton.LogException(e);
            }
        }

        public static void GCCollect()
        {
            System.GC.Collect();
        }
    }
}
