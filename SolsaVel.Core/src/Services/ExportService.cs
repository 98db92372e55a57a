/*
 * Exports measurements to files of a chosen format and passes them to the share service.
 * StartExportProcess subscribes for results, prepares extra data for each parameter on a
 * background task and navigates to ExportTypesViewModel. When that view model returns a format, or
 * an ExportStartMessage arrives, ShareExport empties the export directory, records analytics and
 * calls GetExportResults. GetExportResults builds one ExportSettings per parameter and uses an
 * exporter chosen from the format's flags, then shares the files. ExportAllMeasurements goes
 * straight to the MZIP path, where every file left in the export directory is zipped into one
 * archive. The export directory is state shared by all these paths.
 */
using System.Diagnostics;
using System.Drawing;
using AutoMapper;
using CsvHelper;
using CsvHelper.Configuration;
using SolsaVel.Core.Exporters;
using SolsaVel.Core.Exporters.CAD;
using SolsaVel.Core.Exporters.DXF;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Messages;
using SolsaVel.Core.GarneRio;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Services.Models.Export;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Dialogs;
using SolsaVel.Core.ViewModels.Export;
using SolsaVel.Core.ViewModels.Settings;
using MvvmCross.Exceptions;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace SolsaVel.Core.Services;

public class ExportService : BaseService, IExportService
{
    public string ModuleExportFeature => ModuleExportSubscription;
    /// <summary>
    /// CanExport compares feature names with these two strings, and a feature with either name
    /// counts toward the result.
    /// </summary>
    internal readonly string DeveloperSubscription = "Developer";
    internal readonly string ModuleExportSubscription = "3d_points";

    private readonly IDateTimeService _dateTimeService;
    private readonly IFileSystem _fileSystem;
    private readonly IShareService _shareService;
    private readonly IExportBitmapHandler _bitmapHandler;
    private readonly IAnalyticsService _analyticsService;
    private readonly IMvxNavigationService _navigationService;
    private readonly IMvxMessenger _messengerService;
    private readonly IDeviceInfoService _deviceInfoService;
    private readonly IGpuImageService _gpuImageService;
    private readonly IImageCacheService _imageCacheService;
    private readonly IDialogService _dialogService;
    private readonly IMeasurementResultHandler _resultHandler;
    private readonly IAccountService _accountService;

    /// <summary>
    /// Token for the ExportStartMessage subscription. It is non-null only between
    /// StartListeningForReturnResults and the next StopListeningForReturnResults.
    /// </summary>
    private MvxSubscriptionToken _beginExportToken = null;

    public ExportService(
        IFileSystem fileSystem,
        IDateTimeService dateTimeService,
        IShareService shareService,
        IExportBitmapHandler bitmapHandler,
        IAnalyticsService analyticsService,
        IMvxMessenger messengerService,
        IDeviceInfoService deviceInfoService,
        IGpuImageService gpuImageService,
        IImageCacheService imageCacheService,
        IDialogService dialogService,
        IMeasurementResultHandler resultHandler,
        IMvxNavigationService navigationService,
        IAccountService accountService)
    {
        _dateTimeService = dateTimeService;
        _fileSystem = fileSystem;
        _shareService = shareService;
        _bitmapHandler = bitmapHandler;
        _analyticsService = analyticsService;
        _navigationService = navigationService;

        _messengerService = messengerService;

        _deviceInfoService = deviceInfoService;
        _gpuImageService = gpuImageService;
        _imageCacheService = imageCacheService;

        _dialogService = dialogService;
        _resultHandler = resultHandler;
        _accountService = accountService;
    }

    /// <summary>
    /// Refreshes the user's and the module's features, then reads the export or developer
    /// subscription from them.
    /// </summary>
    public async Task<ExportSubscriptionState> CanExport(CancellationToken token)
    {
        // Both refreshes are awaited before CurrentFeatures and CurrentModuleFeatures are read. A
        // null collection is treated as empty.
        await _accountService.GetUserFeatures(token);
        await _accountService.GetCurrentModuleFeatures(token);
        var features = (_accountService.CurrentFeatures ?? new()).Concat(_accountService.CurrentModuleFeatures ?? new())
            .Where(x => x.Name == ModuleExportSubscription || x.Name == DeveloperSubscription).ToList();
        // With no matching feature the result is None. Otherwise it is Granted if at least one
        // feature is valid past the current UTC time. For example, a Developer feature that
        // expired yesterday next to a 3d_points feature valid next month gives Granted. If every
        // match has expired, the result is Expired.
        if (features.Count == 0)
            return ExportSubscriptionState.None;
        return features.Any(x => x.ValidUntil > _dateTimeService.UtcNow) ? ExportSubscriptionState.Granted : ExportSubscriptionState.Expired;
    }

    public void ResetDirectory()
    {
        // Deletes the export directory with everything in it, then recreates it empty.
        MakeExportDirIfNeeded();
    }

    public override void StartListeningForReturnResults()
    {
        base.StartListeningForReturnResults();

        // Any earlier subscription is disposed first, so repeated calls do not stack handlers. One
        // ExportStartMessage then starts only one export.
        _beginExportToken?.Dispose();
        _beginExportToken = _messengerService.Subscribe<ExportStartMessage>(OnExportStartMessage);
    }

    public override void StopListeningForReturnResults()
    {
        base.StopListeningForReturnResults();

        _beginExportToken?.Dispose();
        // Clearing the token makes a later Stop, or the dispose inside Start, a no-op.
        _beginExportToken = null;
    }

    private async Task<ExportResult> Export(ExportSettings settings)
    {
        // GetExporterForFormat throws for an unknown format before the try block, so in that case
        // nothing needs disposing.
        var exporter = GetExporterForFormat(settings);
        try
        {
            var exportResult = await exporter.ExportAsync(settings);
            return exportResult;
        }
        finally
        {
            // The exporter is disposed whether ExportAsync returns or throws. An exception still
            // reaches GetExportResults, which logs it.
            exporter?.Dispose();
        }
    }

    private IExporter GetExporterForFormat(ExportSettings settings)
    {
        // Plain formats are matched exactly first. DXF_OLD is tested before DWG and DXF_NEW, so a
        // value carrying DXF_OLD together with either of them takes the legacy DXF path.
        var exportFormat = settings.Format;
        switch (exportFormat)
        {
            case ExportFormat.CSV:
                return new CsvExporter(_fileSystem);
                
            case ExportFormat.PNG:
                return new PngExporter(_fileSystem, _bitmapHandler, _deviceInfoService, _gpuImageService, _imageCacheService);

            case ExportFormat.JPG:
                return new JpgExporter(_fileSystem, _bitmapHandler, _deviceInfoService, _gpuImageService, _imageCacheService);

            case ExportFormat.SVG:
                return new SvgExporter(_fileSystem, _bitmapHandler, _deviceInfoService, _imageCacheService);

            case ExportFormat.PDF:
                return new PdfExporter(_fileSystem, _dateTimeService, _resultHandler, _gpuImageService, false);

            // MFile and MZIP share one exporter. For MZIP, the measurement name is prefixed with
            // the folder name, and GetExportResults zips the output afterwards.
            case ExportFormat.MFile:
            case ExportFormat.MZIP:
                return new MFileExporter(_fileSystem);

            // .DXF OLD Formats
            case var _ when exportFormat.HasFlag(ExportFormat.DXF_OLD):
                return GetDXF_OLDExporter(exportFormat);

            // .DXF NEW and .DWG
            case var _ when exportFormat.HasFlag(ExportFormat.DWG) || exportFormat.HasFlag(ExportFormat.DXF_NEW):
                return GetCADExporter(exportFormat);

            default:
                // GetExportResults catches this for each parameter and logs it, so only that item
                // is lost.
                throw new ArgumentException($"Invalid value for {nameof(exportFormat)}: {exportFormat}");
        }
    }

    private IExporter GetCADExporter(ExportFormat exportFormat)
    {
        var newDxf = exportFormat.HasFlag(ExportFormat.DXF_NEW);
        // Arms are checked top to bottom and the first match wins, so Arc beats Contour, Surface
        // and Floorplan. P2P combined with 2D or 3D is checked before plain 2D or 3D. ExportDXF is
        // true only when DXF_NEW is set, so a DWG-only value writes DWG. For example, DWG with _3D
        // and P2P gives CadP2PExporter with true and ExportDXF false. With no shape flag,
        // Cad2dExporter is used.
        return exportFormat switch
        {
            var _ when exportFormat.HasFlag(ExportFormat.Arc) => new CadArcExporter(_fileSystem, _dateTimeService) { ExportDXF = newDxf },

            var _ when exportFormat.HasFlag(ExportFormat.Contour) => new CadContourExporter(_fileSystem, _dateTimeService) { ExportDXF = newDxf },

            var _ when exportFormat.HasFlag(ExportFormat.Surface) => new CadSurfaceExporter(_fileSystem, _dateTimeService) { ExportDXF = newDxf },

            var _ when exportFormat.HasFlag(ExportFormat.Floorplan) => new CadFloorplanExporter(_fileSystem, _dateTimeService) { ExportDXF = newDxf },

            var _ when exportFormat.HasFlag(ExportFormat._2D) && exportFormat.HasFlag(ExportFormat.P2P) => new CadP2PExporter(_fileSystem, _dateTimeService, false) { ExportDXF = newDxf },

            var _ when exportFormat.HasFlag(ExportFormat._2D) => new Cad2dExporter(_fileSystem, _dateTimeService) { ExportDXF = newDxf },

            var _ when exportFormat.HasFlag(ExportFormat._3D) && exportFormat.HasFlag(ExportFormat.P2P) => new CadP2PExporter(_fileSystem, _dateTimeService, true) { ExportDXF = newDxf },

            var _ when exportFormat.HasFlag(ExportFormat._3D) => new Cad3dExporter(_fileSystem, _dateTimeService) { ExportDXF = newDxf },

            _ => new Cad2dExporter(_fileSystem, _dateTimeService) { ExportDXF = newDxf },
        };
    }

    private IExporter GetDXF_OLDExporter(ExportFormat exportFormat)
    {
        // Uses the same first-match order as the CAD selection but has no Floorplan arm. A value
        // with DXF_OLD and no shape, 2D or 3D flag falls back to Dxf2dExporter.
        return exportFormat switch
        {
            var _ when exportFormat.HasFlag(ExportFormat.Arc) => new DxfArcExporter(_fileSystem, _dateTimeService),

            var _ when exportFormat.HasFlag(ExportFormat.Contour) => new DxfContourExporter(_fileSystem, _dateTimeService),

            var _ when exportFormat.HasFlag(ExportFormat.Surface) => new DxfSurfaceExporter(_fileSystem, _dateTimeService),

            var _ when exportFormat.HasFlag(ExportFormat._2D) && exportFormat.HasFlag(ExportFormat.P2P) => new DxfP2PExporter(_fileSystem, _dateTimeService, false),

            var _ when exportFormat.HasFlag(ExportFormat._2D) => new Dxf2dExporter(_fileSystem, _dateTimeService),

            var _ when exportFormat.HasFlag(ExportFormat._3D) && exportFormat.HasFlag(ExportFormat.P2P) => new DxfP2PExporter(_fileSystem, _dateTimeService, true),

            var _ when exportFormat.HasFlag(ExportFormat._3D) => new Dxf3dExporter(_fileSystem, _dateTimeService),

            _ => new Dxf2dExporter(_fileSystem, _dateTimeService),
        };
    }

    public Task<ExportResult> ExportFilesToMZIP()
    {
        // The archive is written inside the export directory itself. Any earlier archive with this
        // name is deleted first, so it is not packed into the new one.
        const string exportFilename = "ExportFiles.mzip";
        var exportPath = Path.Combine(_fileSystem.ExportPath, exportFilename);
        DirectoryInfo _tempfileDir = null;
        try
        {
            if (File.Exists(exportPath))
                File.Delete(exportPath);

            var files = Directory.GetFiles(_fileSystem.ExportPath, "*");
            // TempFiles is created next to the export directory, not inside it.
            _tempfileDir = new DirectoryInfo(_fileSystem.ExportPath).Parent.CreateSubdirectory("TempFiles");

            // All files are moved out before zipping, so the export directory is empty while the
            // archive is written into it. Afterwards the archive is the only file left there.
            foreach (var fileInfo in files.Select(f => new FileInfo(f)))
                File.Move(fileInfo.FullName, Path.Combine(_tempfileDir.FullName, fileInfo.Name));

            // With includeBaseDirectory false, the archive's entries sit at its root rather than
            // under a TempFiles folder.
            System.IO.Compression.ZipFile.CreateFromDirectory(_tempfileDir.FullName, exportPath, System.IO.Compression.CompressionLevel.Optimal, false);
            _tempfileDir.Delete(true);
        }
        catch (Exception e)
        {
            Console.WriteLine($"Exception: {e.Message}");
            try
            {
                // On failure this removes any partial archive, moves the files back into the
                // export directory and deletes the temporary folder. An error during this restore
                // is only written to the console.
                if (File.Exists(exportPath))
                    File.Delete(exportPath);
                if (_tempfileDir != null && Directory.Exists(_tempfileDir.FullName))
                {
                    foreach (var file in _tempfileDir.GetFiles())
                        file.MoveTo(Path.Combine(_fileSystem.ExportPath, file.Name));
                    _tempfileDir.Delete(true);
                }
            }
            catch (Exception restoreError) { Console.WriteLine($"Exception: {restoreError.Message}"); }
            // An empty path marks the failure. GetExportResults drops such a result, and
            // ShareExportResult skips it.
            exportPath = string.Empty;
        }

        // All the work above is synchronous, and the result is returned as an already completed
        // task.
        var result = Task.FromResult(new ExportResult()
        {
            Title = exportFilename,
            Path = exportPath,
            MimeType = "bravodex/zip"
        });

        return result;
    }

    private Task ShareExportResult(ExportResult result, Rectangle bounds = default)
    {
        // Skips the share sheet when there is no file, such as after a failed archive.
        if (!string.IsNullOrEmpty(result.Path))
            return _shareService.ShareFile(result.Title, result.Path, result.MimeType, bounds);

        return Task.CompletedTask;
    }

    private Task ShareExportResults(List<ExportResult> results)
        => _shareService.ShareFiles(results.Select(r => r.Path).ToList());

    private async Task<List<ExportResult>> GetExportResults(List<ExportParameters> exportParams, ExportFormat format)
    {
        var exportResults = new List<ExportResult>();
        // Parameters are exported one after another. A null entry is skipped, and a failure or
        // cancellation of one entry is logged without stopping the rest.
        foreach (var exportParameters in exportParams)
        {
            if (exportParameters == null) continue;

            var parameterName = exportParameters.Name;
            if (format == ExportFormat.MZIP && !string.IsNullOrEmpty(exportParameters.FolderName))
                parameterName = exportParameters.FolderName + @"\" + exportParameters.Name;

            try
            {
                var stopwatch = Stopwatch.StartNew();

                var settings = new ExportSettings();
                settings.LoadFrom(exportParameters);
                // The name and format are assigned after LoadFrom, so these values are used even
                // if LoadFrom sets its own.
                settings.MeasurementName = parameterName;
                settings.Format = format;
                var exportResult = await Export(settings);

                stopwatch.Stop();
                // A null result is logged and left out of the list rather than treated as an
                // error.
                if (exportResult != null)
                {
                    Logger.Singleton.Info(nameof(ExportService), $"Export for {parameterName} to {format} took {stopwatch.ElapsedMilliseconds} milliseconds");
                    exportResults.Add(exportResult);
                }
                else
                {
                    Logger.Singleton.Warn(nameof(ExportService), $"Export Result for {parameterName} to {format} was null");
                }
            }
            catch (TaskCanceledException)
            {
                Logger.Singleton.Warn(nameof(ExportService), "Generating export result for " + parameterName + " cancelled");
                continue;
            }
            catch (Exception e)
            {
                Logger.Singleton.Error(nameof(ExportService), $"Failed to generate export result for {parameterName} to {format} - {e.Message}");
                Logger.Singleton.LogSilentException(e);
            }
        }

        // When a Contour or Surface export produces no file at all, an error dialog is shown after
        // a 500 ms delay.
        if (exportResults.Count == 0 && (format.HasFlag(ExportFormat.Contour) || format.HasFlag(ExportFormat.Surface)))
        {
            await Task.Delay(500);
            await _dialogService.ShowOkAsync(Localisation.Common_Error, Localisation.Dialog_Surface_Error_Body, DialogIcon.Error);
        }

        var returnResults = new List<ExportResult>();
        // For MZIP, the per-measurement results are replaced by a single archive of everything in
        // the export directory. If archiving failed, the returned list is empty.
        if (format == ExportFormat.MZIP)
        {
            var archiveResult = await ExportFilesToMZIP();
            if (!string.IsNullOrEmpty(archiveResult?.Path))
                returnResults.Add(archiveResult);
        }
        else
            returnResults.AddRange(exportResults);

        return returnResults;
    }

    public async Task ExportAllMeasurements(List<LoadResult> resultsToExport)
    {
        try
        {
            var parameters = new List<ExportParameters>();
            // Null entries, or entries whose Result is null, are skipped. Only the first
            // measurement of each result is exported. Measurements without a grouping go under the
            // folder "Default".
            foreach (var result in resultsToExport)
            {
                var loadResult = result?.Result;
                if (loadResult == null) continue;
                
                parameters.Add(new ExportParameters
                {
                    Name = loadResult.DatabaseEntries.MeasurementDto.Name,
                    Measurement = loadResult.Results.FirstOrDefault(),
                    FolderName = loadResult.Grouping?.Name ?? "Default",
                    Background = loadResult.Background,
                    ViewInformation = loadResult.ViewInformation,
                    TargetsStatus = loadResult.TargetStatus
                });
            }
            Logger.Singleton.Info(nameof(ExportService), $"Processing {parameters?.Count} files for exporting...");

            // Nothing here resets the export directory first, so the archive also takes in any
            // files already there.
            var exportResults = await GetExportResults(parameters, ExportFormat.MZIP);
            Logger.Singleton.Info(nameof(ExportService), "Export Results generated. Sharing results...");
            // The MZIP path returns at most one result, the archive, so only the first one is
            // shared.
            if (exportResults != null && exportResults.Count() != 0)
            {
                await ShareExportResult(exportResults.First());
            }
        }
        catch(TaskCanceledException)
        {
            // Failures are logged and not rethrown, so callers never see an exception from this
            // method.
            Logger.Singleton.Warn(nameof(ExportService), "Export All measurements was cancelled.");
        }
        catch(Exception ex)
        {
            Logger.Singleton.Error(nameof(ExportService), "Failed exporting all measurements " + ex.Message);
            Logger.Singleton.LogException(ex);
        }

    }

    public Task StartExportProcess(List<ExportParameters> parameters)
    {
        // The subscription comes before navigation, so the result of ExportTypesViewModel, or an
        // ExportStartMessage, is caught.
        StartListeningForReturnResults();

        // get task and push ExportTypesViewModel, then ShareExport will get called after closing with the results
        var task = Task.Run(async () =>
        {
            await Task.Yield();

            // Extra data is generated for each parameter in order, before the view model opens, so
            // it is ready for the chosen export. The returned task completes once Navigate
            // returns.
            foreach (var param in parameters)
            {     
                await param.GenerateExtraExportDataNeeded();
            }
            
            await _navigationService.Navigate<ExportTypesViewModel, List<ExportParameters>>(parameters);
        });

        return task;
    }

    protected override async Task OnResultReturned(ViewModelResultMessage message)
    {
        // Null, already handled, or foreign messages are ignored. Only a result from
        // ExportTypesViewModel starts an export.
        if (message == null) return;
        if (message.IsHandled) return;

        if (message.IsFrom<ExportTypesViewModel>())
        {
            // stop listening for extra events in case we somehow get them
            StopListeningForReturnResults();

            var format = message.GetResult<ExportFormatResult>(true);
            var param = message.GetParameters<List<ExportParameters>>();

            // If either the format or the parameters are missing, a false result is published and
            // nothing is exported. On success, ShareExport publishes true itself.
            var didFinish = format != null && param != null;
            if (didFinish)
                await ShareExport(param, format.Format);
            else
                _messengerService.Publish(ViewModelResultMessage.Create(this, didFinish));
        }
    }

    private void TrackExport(ExportFormat format, List<ExportParameters> parameters)
    {
        var properties = new List<(string, object)>()
        {
            (AnalyticsConstants.Properties.TotalProperty, parameters.Count.ToString()),
            (AnalyticsConstants.Properties.FileFormatProperty, format.ToString()),
        };

        // A single parameter reports its projection mode, or the unknown value if none is present.
        // Any other count, including zero, reports multiple.
        if (parameters?.Count == 1)
        {
            properties.Add((AnalyticsConstants.Properties.ViewProperty, parameters?.FirstOrDefault()?.Measurement?.Result?.ProjectionMode.ToString() ?? AnalyticsConstants.Values.UnknownValue));
        }
        else
            properties.Add((AnalyticsConstants.Properties.ViewProperty, AnalyticsConstants.Values.MultipleValue));

        // Configuration is attached only for PDF, CSV, the three image formats, and CAD values
        // carrying DWG or DXF_NEW. DXF_OLD, MFile and MZIP are tracked without it.
        switch (format)
        {
            case ExportFormat.PDF:
                properties.Add((AnalyticsConstants.Properties.ConfigProperty, Settings.ConfigurePDFSettings.ToDictionary()));
                break;
            case ExportFormat.CSV:
                properties.Add((AnalyticsConstants.Properties.ConfigProperty, Settings.ConfigureCSVSettings.ToDictionary()));
                break;
            case ExportFormat.PNG:
            case ExportFormat.SVG:
            case ExportFormat.JPG:
                properties.Add((AnalyticsConstants.Properties.ConfigProperty, Settings.ConfigureImageSettings.ToDictionary(parameters)));
                break;
            default:
                if (format.HasFlag(ExportFormat.DWG) || format.HasFlag(ExportFormat.DXF_NEW))
                    properties.Add((AnalyticsConstants.Properties.ConfigProperty, Settings.ConfigureCADSettings.ToDictionary()));
                break;
        }

        _analyticsService.Track(AnalyticsConstants.UserEvents.ExportedFileEvent, properties.ToArray());
    }

    private async Task ShareExport(List<ExportParameters> parameters, ExportFormat format)
    {
        Logger.Singleton.Info(nameof(ExportService), $"Clearing export directory");
        //make sure that the export directory is clear before exporting
        ResetDirectory();

        Logger.Singleton.Info(nameof(ExportService), $"Starting export of {parameters?.Count} total file(s)");
        TrackExport(format, parameters);
        var exportResults = await GetExportResults(parameters, format);

        Logger.Singleton.Info(nameof(ExportService), $"Export complete, sharing {exportResults?.Count} total file(s)");
        // Nothing is shared when no file was produced. Even so, a true result is published at the
        // end, so listeners are always released.
        if(exportResults?.Any() == true)
            await ShareExportResults(exportResults);

        Logger.Singleton.Info(nameof(ExportService), "Sharing complete. Export done.");
        _messengerService.Publish(ViewModelResultMessage.Create(this, true));
    }

    private void MakeExportDirIfNeeded()
    {
        // Deletes any existing directory, including its contents, then always creates a fresh
        // empty one.
        if (Directory.Exists(_fileSystem.ExportPath))
            Directory.Delete(_fileSystem.ExportPath, true);

        Directory.CreateDirectory(_fileSystem.ExportPath);
    }

    private void OnExportStartMessage(ExportStartMessage message)
    {
        // Unsubscribes first, so later messages are ignored until listening starts again.
        StopListeningForReturnResults();

        // The export runs on the thread pool after a 750 ms delay. The task is not awaited, so
        // this handler returns at once.
        Task.Run(async () =>
        {
            await Task.Delay(750);
            await OnExportStart(message.Format, message.Files);
        });
    }

    private Task OnExportStart(ExportFormatResult format, List<ExportParameters> files)
    {
        // Uses the same rule as OnResultReturned: a missing format or file list publishes a false
        // result instead of exporting.
        var didFinish = format != null && files != null;
        if (didFinish)
            return ShareExport(files, format.Format);

        _messengerService.Publish(ViewModelResultMessage.Create(this, didFinish));
        return Task.CompletedTask;
    }
}
