/*
 * Builds a plain-text diagnostic report of app version, launch history, device, permissions, user,
 * modules, settings, Bluetooth and measurement state, then gzips it and writes it encrypted to
 * storage. GenerateSupportData calls a fixed sequence of private append helpers that all write
 * into one shared StringBuilder, so sections appear in call order, each opened by a "###" title
 * and closed by blank lines. The text is UTF-8 encoded and compressed by Zip, then handed to the
 * encryption service under a fixed file name in the storage folder. The output path is returned on
 * success and an empty string otherwise; callers set the three current-measurement properties
 * beforehand if that section should carry data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Constants;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Database.Models;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Exceptions;
using SolsaVel.Core.Services.Models.Transfer;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib;
using Newtonsoft.Json;

namespace SolsaVel.Core.Services
{
    /// <summary>
    /// Collects support data from injected services and static settings classes; the only mutable
    /// state is the three public current-measurement properties, which AppendCurrentMeasurement
    /// reads.
    /// </summary>
    public class SupportSettingsService : ISupportSettingsService
    {


        /// <summary>
        /// Injected dependencies, each assigned once in the constructor and only read by the append
        /// helpers.
        /// </summary>
        readonly IAppVersionService _appVersionService;
        readonly IDateTimeService _dateTimeService;
        readonly IDeviceInfoService _deviceInfoService;
        readonly ICalnoFen _deviceController;
        readonly ILoginController _userAccountController;
        readonly ILocaleService _localeService;
        readonly IPreferencesService _preferencesService;
        readonly ITutorialService _tutorialService;
        readonly IMeasurementTrackingService _trackingService;
        readonly IFileService _fileService;
        readonly IFileSystem _fileSystem;
        readonly IEncryptionService _encryptionService;
        readonly IPermissionsService _permissionsService;
        readonly IBluetoothStateService _bluetoothStateService;
        readonly IBluetoothScanService _bluetoothScanService;
        readonly IBluetoothConnectionService _bluetoothConnectionService;
        readonly IMeasurementResultHandler _measurementResultHandler;
        /// <summary>
        /// Read only by AppendCurrentMeasurement; when null that section reports no current
        /// measurement, so set it before GenerateSupportData to include the open measurement.
        /// </summary>
        public MeasurementResult CurrentMeasurement { get; set; }
        /// <summary>
        /// Used as the file name of the exported current measurement; it may stay null, in which
        /// case the name passed on is null.
        /// </summary>
        public string CurrentMeasurementName { get; set; }
        /// <summary>
        /// Passed through unchanged to the exported current measurement file alongside the
        /// measurement's own view data.
        /// </summary>
        public BackgroundImage CurrentBackground { get; set; }

        // Filename
        readonly string MeasureSettingsFileName = "BravodexSettings.msr";

        /// <summary>
        /// Stores each dependency without checking it for null; a null service surfaces later as an
        /// exception inside GenerateSupportData, which catches it and returns an empty string.
        /// </summary>
        public SupportSettingsService(
             IAppVersionService appVersionService, IDateTimeService dateTimeService,
              IDeviceInfoService deviceInfoService, ICalnoFen deviceController,
               ILoginController userAccountController, ILocaleService localeService,
               IPreferencesService preferencesService, ITutorialService tutorialService,
                IMeasurementTrackingService trackingService, 
                 IFileService fileService, IFileSystem fileSystem, IEncryptionService encryptionService,
                    IPermissionsService permissionsService, IBluetoothStateService bluetoothStateService, IBluetoothScanService bluetoothScanService,
                      IBluetoothConnectionService bluetoothConnectionService, IMeasurementResultHandler measurementResultHandler)
        {
            _appVersionService = appVersionService;
            _dateTimeService = dateTimeService;
            _deviceInfoService = deviceInfoService;
            _deviceController = deviceController;
            _userAccountController = userAccountController;
            _localeService = localeService;
            _preferencesService = preferencesService;
            _tutorialService = tutorialService;
            _trackingService = trackingService;
            _fileService = fileService;
            _fileSystem = fileSystem;
            _encryptionService = encryptionService;
            _permissionsService = permissionsService;
            _bluetoothStateService = bluetoothStateService;
            _bluetoothScanService = bluetoothScanService;
            _bluetoothConnectionService = bluetoothConnectionService;
            _measurementResultHandler = measurementResultHandler;
        }

        /// <summary>
        /// Produces the encrypted report file and returns its full path, or an empty string if any
        /// uncaught step throws or encryption reports failure. Helpers that read files catch
        /// per-item errors themselves, but an exception from any other helper aborts the whole
        /// report, so no partial file is written in that case.
        /// </summary>
        public async Task<string> GenerateSupportData()
        {
            try
            {
                var sb = new StringBuilder();

                AppendVersionData(sb);
                AppendBuildLaunchData(sb);
                AppendDeviceInfoData(sb);
                // Awaited helpers are interleaved with synchronous ones; they must be awaited in
                // place so their text lands in the right position in the shared builder.
                await AppendPermissionsData(sb);
                AppendUserInfoData(sb);
                AppendCurrentModulesData(sb);
                AppendOnBoardingData(sb);
                AppendAppSettings(sb);
                AppendMeasurementSettings(sb);
                AppendMeasuringUnitsData(sb);
                AppendTutorialData(sb);

                AppendBravodexEngineSettings(sb);
                AppendMeasurementTrackingData(sb);
                AppendBluetoothStateData(sb);
                AppendBluetoothTrackingData(sb);
                await AppendLastSavedMeasurements(sb);
                await AppendLastMeasurementFailedToOpen(sb);
                AppendCurrentMeasurement(sb);
                await AppendAutoSaveMeasurements(sb);
                await AppendAllDebugMeasurementData(sb);

                sb.AppendLine();
                sb.AppendLine();
                sb.AppendLine();

                // The whole report is materialised as one string before compression, so its size
                // is bounded only by how much each section writes.
                string output = sb.ToString();
                // Path.Combine with a single argument returns that argument unchanged, so the
                // output folder is simply the storage path.
                var outputFolder = Path.Combine(_fileSystem.StoragePath);

                var zipData = await Zip(output);
                var outFile = Path.Combine(outputFolder, MeasureSettingsFileName);

                // The boolean result decides the outcome: true returns the path, false falls
                // through to the empty-string return below.
                var success = _encryptionService.EncryptBytesToFile(outFile, zipData);
                if (success) return outFile;
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error(nameof(SupportSettingsService), $"Failed to generate support data {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
            }

            // Reached both after a caught exception and after an unsuccessful encryption, so
            // callers cannot tell these two cases apart.
            return string.Empty;
        }


        /// <summary>
        /// Writes the app, library and floor plan versions plus the current UTC time; the invariant
        /// culture keeps the timestamp format independent of the device locale.
        /// </summary>
        private void AppendVersionData(StringBuilder sb)
        {
            sb.AppendLine("### App Version Data ###");
            sb.AppendLine($"Version ({_deviceInfoService.Platform}): {_appVersionService.GetVersionString()}");
            sb.AppendLine($"BravodexLib: {_appVersionService.GetBravodexLibVersionString()}");
            sb.AppendLine($"FloorPlan: {_appVersionService.GetFloorplanVersionString()}");
            sb.AppendLine($"Timestamp: {_dateTimeService.UtcNow.ToString(CultureInfo.InvariantCulture)}");
            sb.AppendLine();
            sb.AppendLine();
        }

        /// <summary>
        /// Reports MAUI VersionTracking values and the stored first-launch data; the version and
        /// build histories are joined with ", " inside brackets, e.g. [1.0, 1.1].
        /// </summary>
        private void AppendBuildLaunchData(StringBuilder sb)
        {
            sb.AppendLine("### App Build Launch Data ###");
            sb.AppendLine($"IsFirstLaunchEver: {VersionTracking.IsFirstLaunchEver}");
            sb.AppendLine($"IsFirstLaunchForCurrentVersion: {VersionTracking.IsFirstLaunchForCurrentVersion}");
            sb.AppendLine($"IsFirstLaunchForCurrentBuild: {VersionTracking.IsFirstLaunchForCurrentBuild}");
            sb.AppendLine($"CurrentVersion: {VersionTracking.CurrentVersion}");
            sb.AppendLine($"PreviousVersion: {VersionTracking.PreviousVersion}");
            sb.AppendLine($"FirstInstalledVersion: {VersionTracking.FirstInstalledVersion}");
            sb.AppendLine($"VersionHistory: [{string.Join(", ", VersionTracking.VersionHistory)}]");
            sb.AppendLine($"CurrentBuild: {VersionTracking.CurrentBuild}");
            sb.AppendLine($"PreviousBuild: {VersionTracking.PreviousBuild}");
            sb.AppendLine($"FirstInstalledBuild: {VersionTracking.FirstInstalledBuild}");
            sb.AppendLine($"BuildHistory: [{string.Join(", ", VersionTracking.BuildHistory)}]");
            sb.AppendLine($"SetupDate: {AppDeviceSettings.FirstLaunchDate}");
            // Uses the Days component of the elapsed TimeSpan, which truncates: a setup 3 days and
            // 20 hours ago prints 3.
            sb.AppendLine($"DaysSinceSetup: {(DateTime.Now - AppDeviceSettings.FirstLaunchDate).Days}");
            sb.AppendLine($"LaunchCount: {AppDeviceSettings.TotalLaunchCount}");
            sb.AppendLine();
            sb.AppendLine();
        }

        /// <summary>
        /// Writes platform, manufacturer, model, OS version and the locale country and language as
        /// reported by the injected services.
        /// </summary>
        private void AppendDeviceInfoData(StringBuilder sb)
        {
            sb.AppendLine("### Device Information ###");
            sb.AppendLine($"Platform: {_deviceInfoService.Platform}");
            sb.AppendLine($"Manufacturer: {_deviceInfoService.Manufacturer}");
            sb.AppendLine($"Model: {_deviceInfoService.Model}");
            sb.AppendLine($"OS: {_deviceInfoService.OSVersion}");
            sb.AppendLine($"LocaleCountry: {_localeService.GetCountry()}");
            sb.AppendLine($"LocaleLanguage: {_localeService.GetLanguage()}");
            sb.AppendLine();
            sb.AppendLine();

        }
        /// <summary>
        /// Awaits the Bluetooth permission check once; only the label differs by platform, because
        /// Android reports the location permission up to version 11 and the Bluetooth permission
        /// from 12.
        /// </summary>
        private async Task AppendPermissionsData(StringBuilder sb)
        {
            sb.AppendLine("### Permissions State ###");
            var blePermissionState = await _permissionsService.CheckBluetoothPermission();
            if (_deviceInfoService.IsAndroid())
                sb.AppendLine($"Bluetooth Permission (Location on Android 11 and below, Bluetooth on Android 12+): {blePermissionState}");
            else
                sb.AppendLine($"Bluetooth (iOS 13+): {blePermissionState}");
            sb.AppendLine();
            sb.AppendLine();
        }

        /// <summary>
        /// Writes ID, name, email and verification flag when a user is signed in; otherwise a
        /// single placeholder UserID line is written and the other fields are omitted.
        /// </summary>
        private void AppendUserInfoData(StringBuilder sb)
        {
            sb.AppendLine("### User Information ###");
            if (_userAccountController.CurrentUser != null)
            {
                sb.AppendLine($"UserID: {_userAccountController.CurrentUser.ID}");
                sb.AppendLine($"FullName: {_userAccountController.CurrentUser.Name}");
                sb.AppendLine($"UserEmail: {_userAccountController.CurrentUser.Email}");
                sb.AppendLine($"UserVerified: {_userAccountController.CurrentUser.IsVerified}");
            }
            else
            {
                sb.AppendLine("UserID: NOT LOGGED IN");
            }
            sb.AppendLine();
            sb.AppendLine();
        }

        /// <summary>
        /// Serializes the whole module collection to JSON; the null-conditional on CurrentModule()
        /// leaves the SelectedModule value blank when no module is selected.
        /// </summary>
        private void AppendCurrentModulesData(StringBuilder sb)
        {
            sb.AppendLine("### User Modules Information ###");
            if (_deviceController.CurrentModules != null)
            {
                sb.AppendLine($"CurrentModules: {JsonConvert.SerializeObject(_deviceController.CurrentModules)}");
                sb.AppendLine($"SelectedModule: {_deviceController.CurrentModule()?.Name}");
            }
            else
            {
                sb.AppendLine($"CurrentModules: NOT LOGGED IN");
            }
            sb.AppendLine();
            sb.AppendLine();
        }

        /// <summary>
        /// The settings class writes its own lines into the builder; this section ends with one
        /// blank line rather than two.
        /// </summary>
        private void AppendOnBoardingData(StringBuilder sb)
        {
            sb.AppendLine("### On Boarding Data ###");
            OnBoardingSettings.AppendSettings(sb);
            sb.AppendLine();
        }

        /// <summary>
        /// App settings are appended by the static settings class itself, followed by a single
        /// blank line.
        /// </summary>
        private void AppendAppSettings(StringBuilder sb)
        {
            sb.AppendLine("### App Settings ###");
            AppDeviceSettings.AppendSettings(sb);
            sb.AppendLine();
        }

        /// <summary>
        /// Measurement mode option settings write their own lines; this helper only adds the title
        /// and two blank lines.
        /// </summary>
        private void AppendMeasurementSettings(StringBuilder sb)
        {
            sb.AppendLine("### Measurement (MMO) Settings ###");
            MeasurementModeOptionSettings.AppendSettings(sb);
            sb.AppendLine();
            sb.AppendLine();
        }

        /// <summary>
        /// The units settings class writes the selected units; the title and spacing come from
        /// here.
        /// </summary>
        private void AppendMeasuringUnitsData(StringBuilder sb)
        {
            sb.AppendLine("### Selected Measurement Units ###");
            MeasuringUnitsSettings.AppendSettings(sb);
            sb.AppendLine();
            sb.AppendLine();
        }

        /// <summary>
        /// Writes one line per key returned by AllKeys(), with the boolean seen state from the
        /// tutorial service, e.g. "SomeKey: True".
        /// </summary>
        private void AppendTutorialData(StringBuilder sb)
        {
            sb.AppendLine("### Tutorial Information ###");
            foreach (var key in Models.Tutorial.TutorialConstants.AllKeys())
                sb.AppendLine($"{key}: {_tutorialService.HasSeenTutorial(key)}");
            sb.AppendLine();
            sb.AppendLine();
        }

        /// <summary>
        /// Developer settings append their own lines, followed by a single blank line.
        /// </summary>
        private void AppendBravodexEngineSettings(StringBuilder sb)
        {
            sb.AppendLine("### Bravodex Engine Settings (Developer Settings) ###");
            DeveloperSettings.AppendSettings(sb);
            sb.AppendLine();
        }

        /// <summary>
        /// The tracking service appends its own data, so the content of this section is defined by
        /// that service.
        /// </summary>
        private void AppendMeasurementTrackingData(StringBuilder sb)
        {
            sb.AppendLine("### Measurement Tracking Data ###");
            _trackingService.AppendSettings(sb);
            sb.AppendLine();
            sb.AppendLine();
        }

        /// <summary>
        /// Writes adapter availability, power, state and scanning; "Connected" is derived from
        /// whether a current device exists, and the device detail lines are written only in that
        /// case.
        /// </summary>
        private void AppendBluetoothStateData(StringBuilder sb)
        {
            sb.AppendLine("### BLE Info ###");
            sb.AppendLine($"BLE Supported: {_bluetoothStateService.Available}");
            sb.AppendLine($"BLE On: {_bluetoothStateService.IsOn}");
            sb.AppendLine($"BLE State: {_bluetoothStateService.CurrentBluetoothState}");
            sb.AppendLine($"BLE Scanning: {_bluetoothScanService.IsScanning}");

            sb.AppendLine($"BLE Connected: {_bluetoothConnectionService.CurrentDevice != null}");
            if (_bluetoothConnectionService.CurrentDevice != null)
            {
                sb.AppendLine($"BLE Current Device ID: {_bluetoothConnectionService.CurrentDevice.Id}");
                sb.AppendLine($"BLE Current Device Name: {_bluetoothConnectionService.CurrentDevice.Name}");
                sb.AppendLine($"BLE Current Device RSSI: {_bluetoothConnectionService.CurrentDevice.Rssi}");
                sb.AppendLine($"BLE Current Device State: {_bluetoothConnectionService.CurrentDevice.State}");
            }

            sb.AppendLine();
            sb.AppendLine();
        }

        /// <summary>
        /// nameof keeps each label identical to the static flag's property name, so a rename
        /// updates label and value together.
        /// </summary>
        private void AppendBluetoothTrackingData(StringBuilder sb)
        {
            sb.AppendLine("### BLE Tracking Data ###");
            sb.AppendLine($"{nameof(BluetoothConstants.HasConnectedToABleDevice)}: {BluetoothConstants.HasConnectedToABleDevice}");
            sb.AppendLine($"{nameof(BluetoothConstants.HasLostConnectionToAnyBleDevice)}: {BluetoothConstants.HasLostConnectionToAnyBleDevice}");
            sb.AppendLine($"{nameof(BluetoothConstants.HasLostConnectionToLastConnectedBleDevice)}: {BluetoothConstants.HasLostConnectionToLastConnectedBleDevice}");
            sb.AppendLine();
            sb.AppendLine();
        }
        /// <summary>
        /// Initializes the file service, requests up to 5 recent saved files and writes each as a
        /// one-line JSON measurement file indented by four spaces. A failure on one entry is logged
        /// and written as an error line, and the loop continues with the next entry.
        /// </summary>
        private async Task AppendLastSavedMeasurements(StringBuilder sb)
        {
            await _fileService.Initialize();
            var measurements = await _fileService.GetLastSavedFiles(5);
            sb.AppendLine("### Last 5 Saved Measurements (MFiles) ###");
            if (measurements == null || measurements.Count == 0)
            {
                sb.AppendLine("    No Saved Measurements Found");
            }
            else
            {
                foreach (var measurement in measurements)
                {
                    try
                    {
                        // Saved files are read by their numeric ID converted to a string, unlike
                        // the autosave section, which reads by name.
                        var saveResult = await _fileService.ReadMFile(measurement.ID.ToString());

                        // The parse result is ignored; if Mode does not match an enum member, mode
                        // is left at default(MeasurementMode), the member with value 0.
                        Enum.TryParse<MeasurementMode>(measurement.Mode, out var mode);

                        BravodexMeasurementFileLayer baseLayer;
                        List<BravodexMeasurementFileLayer> subLayers;

                        // If either JSON string fails to deserialize, both layers are replaced
                        // with empty ones, so a bad sub-layer string also discards a valid base
                        // layer.
                        try
                        {
                            baseLayer = JsonConvert.DeserializeObject<BravodexMeasurementFileLayer>(measurement.BaseLayerJson);
                            subLayers = JsonConvert.DeserializeObject<List<BravodexMeasurementFileLayer>>(measurement.SubLayersJson);
                        }
                        catch (Exception)
                        {
                            baseLayer = new BravodexMeasurementFileLayer();
                            subLayers = new List<BravodexMeasurementFileLayer>();
                        }

                        // Combines the file content with the stored name, converted mode and
                        // layers so the report shows one self-contained JSON object per
                        // measurement.
                        var mfile = new BravodexMeasurementFile(measurement.Name, mode.ToBravodexMode(), saveResult)
                        {
                            BaseLayer = baseLayer,
                            SubLayers = subLayers
                        };

                        sb.AppendLine($"    {JsonConvert.SerializeObject(mfile)}");
                    }
                    catch (Exception ex)
                    {
                        Logger.Singleton.LogException(ex);
                        sb.AppendLine($"    Error loading measurement! {ex.Message}");
                    }
                }
            }
            sb.AppendLine();
            sb.AppendLine();
        }


        /// <summary>
        /// Same steps as the saved-measurements section, but over all autosaved measurements and
        /// reading each file by its Name; per-entry errors are written, logged as errors and
        /// reported silently, without stopping the loop.
        /// </summary>
        private async Task AppendAutoSaveMeasurements(StringBuilder sb)
        {
            await _fileService.Initialize();
            var measurements = await _fileService.GetAllAutosaveMeasurements();
            sb.AppendLine("### AutoSaved Measurements ###");
            if (measurements == null || measurements.Count == 0)
            {
                sb.AppendLine("    No Current AutoSave Found");
            }
            else
            {
                foreach (var measurement in measurements)
                {
                    try
                    {
                        var saveResult = await _fileService.ReadMFile(measurement.Name);

                        // A Mode that fails to parse leaves mode at the enum's zero value rather
                        // than throwing.
                        Enum.TryParse<MeasurementMode>(measurement.Mode, out var mode);

                        BravodexMeasurementFileLayer baseLayer;
                        List<BravodexMeasurementFileLayer> subLayers;

                        // Both layers fall back to empty instances when either JSON string cannot
                        // be deserialized.
                        try
                        {
                            baseLayer = JsonConvert.DeserializeObject<BravodexMeasurementFileLayer>(measurement.BaseLayerJson);
                            subLayers = JsonConvert.DeserializeObject<List<BravodexMeasurementFileLayer>>(measurement.SubLayersJson);
                        }
                        catch (Exception)
                        {
                            baseLayer = new BravodexMeasurementFileLayer();
                            subLayers = new List<BravodexMeasurementFileLayer>();
                        }

                        var mfile = new BravodexMeasurementFile(measurement.Name, mode.ToBravodexMode(), saveResult)
                        {
                            BaseLayer = baseLayer,
                            SubLayers = subLayers
                        };

                        sb.AppendLine($"    {JsonConvert.SerializeObject(mfile)}");
                    }
                    catch (Exception ex)
                    {
                        sb.AppendLine($"    Error loading measurement! {ex.Message}");
                        Logger.Singleton.Error(nameof(SupportSettingsService), $"Failed to append auto save measurements {ex.Message}");
                        Logger.Singleton.LogSilentException(ex);
                    }
                }
            }
            sb.AppendLine();
            sb.AppendLine();
        }

        /// <summary>
        /// Reads a nullable int preference holding the ID of a measurement that failed to open and
        /// dumps the raw text of "{id}.mmf" from the storage root, e.g. ID 42 reads "42.mmf". The
        /// outer catch covers initialization and the preference read and writes its own error line
        /// instead.
        /// </summary>
        private async Task AppendLastMeasurementFailedToOpen(StringBuilder sb)
        {
            try
            {
                await _fileService.Initialize();
                sb.AppendLine($"### Last Measurement Failed To Open ###");

                var id = _preferencesService.Get<int?>(nameof(PreferencesConstants.LastSavedMeasurementFailedToOpen), null);
                if (id != null)
                {
                    string fname = $"{id}.mmf";
                    try
                    {
                        string data;
                        // Reads the whole file as text; its content is written verbatim on one
                        // indented line, including any line breaks it contains.
                        using (StreamReader sw = new StreamReader(Path.Combine(_fileSystem.StoragePath, fname)))
                            data = await sw.ReadToEndAsync();
                        sb.AppendLine($"    {data}");
                    }
                    catch (Exception ex)
                    {
                        sb.AppendLine($"    Error loading measurement! {ex.Message}");
                        Logger.Singleton.Warn(nameof(SupportSettingsService), $"Failed to append LastSavedMeasurementFailedToOpen {ex.Message}");
                        Logger.Singleton.LogSilentException(ex);
                        // Clearing the preference after a failed read means the next report shows
                        // "No Failures Occured" instead of retrying the same file.
                        _preferencesService.Remove(nameof(PreferencesConstants.LastSavedMeasurementFailedToOpen));
                    }
                }
                else
                {
                    sb.AppendLine($"    No Failures Occured");
                }
            }
            catch (Exception ex)
            {
                sb.AppendLine($"Failed to read preference: {nameof(PreferencesConstants.LastSavedMeasurementFailedToOpen)} - {ex.Message}");
                Logger.Singleton.Warn(nameof(SupportSettingsService), $"Failed to read LastSavedMeasurementFailedToOpen preference {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
            }

            sb.AppendLine();
            sb.AppendLine();
        }

        /// <summary>
        /// Exports the in-memory measurement to text and wraps it, with the background and view
        /// data, in a measurement file that is serialized to one JSON line. Layers carry only name
        /// and visibility.
        /// </summary>
        private void AppendCurrentMeasurement(StringBuilder sb)
        {
            sb.AppendLine("### Current Measurement ###");
            if (CurrentMeasurement != null)
            {
                // Export is called with an empty string argument; the result becomes the file
                // content stored in the exported object.
                string content = CurrentMeasurement.Result.Export(string.Empty);

                BravodexMeasurementFile mfile = new BravodexMeasurementFile(CurrentMeasurementName, CurrentMeasurement.Mode.ToBravodexMode(), content,
                    CurrentBackground, CurrentMeasurement.ViewInformation, CurrentMeasurement.VolumeProjectionSelection, CurrentMeasurement.TargetsStatus)
                {
                    BaseLayer = new BravodexMeasurementFileLayer()
                    {
                        Name = CurrentMeasurement.Name,
                        Visible = CurrentMeasurement.Visible,
                    }
                };

                // Each measurement layer becomes a sub-layer entry; this relies on the SubLayers
                // collection being non-null right after construction.
                foreach (var layer in CurrentMeasurement.Layers)
                {
                    mfile.SubLayers.Add(new BravodexMeasurementFileLayer()
                    {
                        Name = layer.Name,
                        Visible = layer.Visible,
                    });
                }

                sb.AppendLine($"    {JsonConvert.SerializeObject(mfile)}");
            }
            else
            {
                sb.AppendLine("    No Current Measurement");
            }
            sb.AppendLine();
            sb.AppendLine();
        }

        /// <summary>
        /// Awaits all debug measurement entries from the file service and serializes each to one
        /// JSON line prefixed with " &gt;&gt;&gt; ".
        /// </summary>
        private async Task AppendAllDebugMeasurementData(StringBuilder sb)
        {
            sb.AppendLine("## Last 30 Measurement Debug Data ###");
            var data = await _fileService.GetAllDebugMeasurementData();
            if (data == null || data.Count == 0)
            {
                sb.AppendLine("    No Debug Measurement Data Found");
            }
            else
            {
                foreach (DebugMeasurement entry in data)
                    sb.AppendLine($" >>> {JsonConvert.SerializeObject(entry)})");
            }

            sb.AppendLine();
            sb.AppendLine();
        }

        /// <summary>
        /// UTF-8 encodes the report and gzips it into memory, returning the compressed bytes.
        /// </summary>
        private async Task<byte[]> Zip(string str)
        {
            var bytes = Encoding.UTF8.GetBytes(str);

            using var compressedStream = new MemoryStream();
            // The inner using disposes the GZipStream before ToArray, which flushes the final
            // compressed block and trailer; the GZipStream also closes the MemoryStream, and
            // ToArray still returns its contents after that.
            using (var zipStream = new GZipStream(compressedStream, CompressionMode.Compress))
            {
                await zipStream.WriteAsync(bytes, 0, bytes.Length);
            }
            return compressedStream.ToArray();
        }
    }

}
