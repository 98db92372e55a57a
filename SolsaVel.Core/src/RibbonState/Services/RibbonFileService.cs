/*
 * Handles the ribbon's file actions for a measurement screen: loading, importing, saving,
 * exporting and laying out a layer. Each public method takes the screen's current state as
 * arguments rather than holding it. The work goes to injected file, navigation, export, dialog,
 * transfer and analytics services. A save either writes directly through the file service and
 * raises OnSaved with the stored entry, or opens the save screen when no target entry applies, in
 * which case OnSaved is not raised here. Every export path ends in GenerateExportParameters, which
 * may write floorplan data into the result it is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Devices;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using BravaFen;
using SolsaVel.Core.Converters;
using SolsaVel.Core.Database;
using SolsaVel.Core.Database.Models;
using SolsaVel.Core.Database.TableModels;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.Settings;
using static SolsaVel.Core.Settings.MeasurementModeOptionSettings;
using static SolsaVel.Core.Models.SettingOutModel;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.SkiaLib.Floorplan;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Core.ViewModels.Measurement.Models;
using SolsaVel.Core.ViewModels.Measurement.SettingOut;
using SolsaVel.Core.ViewModels.Settings;
using SolsaVel.Core.Strings;

namespace SolsaVel.Core.RibbonState.Services
{
    /// <summary>
    /// Keeps no measurement state of its own; apart from the injected services, its only member is
    /// the OnSaved event.
    /// </summary>
    public class RibbonFileService : IRibbonFileService
    {
        private readonly IFileService _fileService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IExportService _exportService;
        private readonly IDialogService _dialogService;
        private readonly ITransferService _transferService;

        /// <summary>
        /// Raised only after a direct save in OnSaveMeasurement returns a non-null entry; saves
        /// finished through the navigated save screen do not raise it from this class.
        /// </summary>
        public event EventHandler<MeasurementSavedEventArgs> OnSaved;

        public RibbonFileService(IFileService filesService, IMvxNavigationService navigationService, IAnalyticsService analyticsService, IExportService exportService, IDialogService dialogService, ITransferService transferService)
        {
            _fileService = filesService;
            _navigationService = navigationService;
            _analyticsService = analyticsService;
            _exportService = exportService;
            _dialogService = dialogService;
            _transferService = transferService;
        }

        /// <summary>
        /// Opens the measurement folder browser without setting IsMultiSelect, unlike
        /// OnExportMultipleMeasurements, which opens the same view model with that flag on.
        /// </summary>
        public Task OnLoadMeasurement()
        {
            return _navigationService.Navigate<MeasurementFoldersViewModel>();
        }

        /// <summary>
        /// Lets the user pick a measurement file and imports it; onFailure is called on cancel, on
        /// a wrong extension and on any exception, but not after a successful import.
        /// </summary>
        public async Task OnImportMeasurement(Action onFailure)
        {
            try
            {
                // iOS filters by the two custom type identifiers, while Android is given null
                // instead of MIME types, so on that platform the extension check below is what
                // turns away other files.
                PickOptions options = new PickOptions { FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                    { DevicePlatform.iOS, new [] { "com.bravodex.mfile", "com.bravodex.mzip" } }, // UTType values
                    { DevicePlatform.Android, null} // MIME type
                }) };
                FileResult result = await FilePicker.PickAsync(options);
                // Yields once so the rest of the method runs as a separate continuation after the
                // picker returns.
                await Task.Yield();
                // A null result or empty path is treated as a cancel: it is logged as a warning,
                // not an error, and no dialog is shown.
                if (string.IsNullOrEmpty(result?.FullPath))
                {
                    Logger.Singleton.Warn("RibbonFileService", "Null file path returned from Picker result. Likely cancelled.");
                    onFailure?.Invoke();
                    return;
                }

                FileInfo resultInfo = new FileInfo(result.FullPath);
                // The comparison is exact and case-sensitive, so a file ending in .MFILE fails it
                // and gets the type error dialog.
                if (resultInfo.Extension != ".mfile" && resultInfo.Extension != ".mzip")
                {
                    await _dialogService.ShowInformationDialog(Strings.Localisation.Import_Type_Error_Title, Strings.Localisation.Import_Type_Error_Message, SupportCategory.Other);
                    onFailure?.Invoke();
                    return;
                }

                // The stream is disposed once the import completes or throws.
                using (Stream stream = await result.OpenReadAsync())
                {
                    // The start notice is sent only after the stream has opened, so a failure to
                    // open the file sends neither the start nor the end notice.
                    _transferService.NotifyImportStarting();
                    try
                    {
                        // A .mfile is passed to ImportFile with false as its second argument, and
                        // a .mzip goes to the zip handler; the extension check above guarantees
                        // one of the two branches runs.
                        if (resultInfo.Extension == ".mfile")
                            await _transferService.ImportFile(stream, false);
                        else if (resultInfo.Extension == ".mzip")
                            await _transferService.HandleZipFileImport(stream);
                    }
                    finally
                    {
                        // This runs even when either import throws, before control goes to the
                        // general catch below.
                        _transferService.NotifyImportEnded();
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation, from the picker or from the import, is logged only as a warning
                // and is not passed to LogSilentException.
                Logger.Singleton.Warn("RibbonFileService", "Importing file picking cancelled");
                if (onFailure != null)
                    onFailure();
            }
            catch (Exception ex)
            {
                // Any other failure, including one thrown by the import itself, is logged and
                // recorded silently; this method shows no dialog for it.
                Logger.Singleton.Error("RibbonFileService", $"Error picking file, {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
                if (onFailure != null)
                    onFailure();
            }
        }

        /// <summary>
        /// Picks one of three routes. It saves over the loaded measurement when one is given,
        /// otherwise over the current entry when one exists and the parameter is not a new file,
        /// and otherwise opens the save screen. Only the first two routes can raise OnSaved.
        /// </summary>
        public async Task OnSaveMeasurement(SaveTypeEnum saveType, MeasurementMode mode, MeasurementResult currentResult, MeasurementEntry currentSavedEntry, BackgroundImage background, ViewInformation currentViewInformation, VolumeProjectionEnum volumeProjectionSelection, FloorplanInformation floorplanInformation, MeasurementLoadResult loadedMeasurement = null)
        {
            // Attaches the floorplan before the save parameter is built, so the result placed
            // inside that parameter already carries it; a null result skips this and is passed on
            // as null.
            if (currentResult != null)
                currentResult.FloorplanInformation = floorplanInformation;
            MeasurementSaveParameter measurementToSave = GetMeasurementSaveParameter(saveType, mode, currentResult, currentSavedEntry, background, currentViewInformation, volumeProjectionSelection, floorplanInformation);
            MeasurementEntry saveResult = null;
            if (loadedMeasurement != null)
            {
                await _fileService.Initialize();
                List<Grouping> allGroupings = await _fileService.GetAllGroupings();
                // Fallback folder for a loaded measurement with no grouping; if no grouping is
                // named Default, FirstOrDefault gives null and that null is passed to Save.
                Grouping defaultGrouping = allGroupings.FirstOrDefault(x => x.Name == "Default");

                // Saves under the name of the first result of the loaded measurement, so Results
                // must hold at least one item.
                saveResult = await _fileService.Save(loadedMeasurement.Results[0].Name, measurementToSave, loadedMeasurement.Grouping ?? defaultGrouping);
            }
            else if (currentSavedEntry != null && !measurementToSave.IsNewFile)
            {
                // Reached when a saved entry exists and the parameter is not marked as a new file;
                // the save reuses that entry's name and grouping.
                await _fileService.Initialize();
                saveResult = await _fileService.Save(currentSavedEntry.MeasurementDto.Name, measurementToSave, currentSavedEntry.Grouping);
            }
            else
            {
                // The save screen takes over naming and storing, so saveResult stays null on this
                // route and no OnSaved event follows.
                await _navigationService.Navigate<SaveMeasurementViewModel, MeasurementSaveParameter>(measurementToSave);
            }

            if (saveResult != null)
            {
                // Subscribers get the view information taken from the save parameter, which is the
                // currentViewInformation passed in.
                OnSaved?.Invoke(this, new MeasurementSavedEventArgs(saveResult, measurementToSave.ViewInformation));
            }
        }

        /// <summary>
        /// The view model is built through the IoC provider instead of by type, so IsMultiSelect
        /// can be set on the instance before navigating to it.
        /// </summary>
        public Task OnExportMultipleMeasurements()
        {
            _analyticsService.Track(AnalyticsConstants.UserEvents.OpenedExportFileEvent);
            var parameter = Mvx.IoCProvider.IoCConstruct<MeasurementFoldersViewModel>();
            parameter.IsMultiSelect = true;

            return _navigationService.Navigate(parameter);
        }

        /// <summary>
        /// Exports only the current measurement, as a one-item list; the naming rules are in
        /// GetCurrentMeasurementAsExportParameters.
        /// </summary>
        public Task OnExportMeasurements(MeasurementEntry currentSavedMeasurement, MeasurementResult currentResult, SkiaDrawingEventArgs currentSkiaArgs, SkiaSceneExtended currentSkiaScene, ISkiaRenderer currentSkiaRenderer, ViewInformation currentCanvasState, Vector3? currentCameraTranslation, Matrix4x4? currentSurfaceOrientation, bool hasMoreThanOneLayer = false, bool forceCentreToZero = false)
        {
            _analyticsService.Track(AnalyticsConstants.UserEvents.OpenedExportFileEvent);
            List<ExportParameters> exportParameters = new List<ExportParameters>()
            {
                GetCurrentMeasurementAsExportParameters(currentSavedMeasurement, currentResult, currentSkiaArgs, currentSkiaScene, currentSkiaRenderer, currentCanvasState, currentCameraTranslation, currentSurfaceOrientation, hasMoreThanOneLayer, forceCentreToZero)
            };

            return _exportService.StartExportProcess(exportParameters);
        }

        /// <summary>
        /// Exports one layer by wrapping it in a temporary MeasurementResult and pointing a copy of
        /// the drawing arguments at that wrapper instead of the full measurement.
        /// </summary>
        public async Task OnExportLayer(MeasurementResultLayer layer, MeasurementEntry currentSavedMeasurement, SkiaDrawingEventArgs currentSkiaArgs, SkiaSceneExtended currentSkiaScene, ISkiaRenderer currentSkiaRenderer, ViewInformation currentCanvasState, Vector3? currentCameraTranslation, Matrix4x4? currentSurfaceOrientation, bool forceCentreToZero = false)
        {
            // The layer's own visibility is saved here so it can be put back after the export.
            bool wasVisible = layer.Visible;
            layer.Visible = true;    // have to be true so the renderer will export

            MeasurementResult tempMeasurement = new MeasurementResult(layer);
            // Null when currentSkiaArgs is null; the export then proceeds with no drawing
            // arguments.
            SkiaDrawingEventArgs tempSkia = BuildNewSkiaArgs(tempMeasurement, currentSkiaArgs);
            List<ExportParameters> parameters = new List<ExportParameters>(){ GenerateExportParameters(GetNameFromCurrentSavedMeasurement(currentSavedMeasurement, layer), currentSavedMeasurement, tempMeasurement, tempSkia, currentSkiaScene, currentSkiaRenderer, currentCanvasState, currentCameraTranslation, currentSurfaceOrientation, forceCentreToZero) };
            await _exportService.StartExportProcess(parameters);
            // Tracked only after the export process completes; the id and mode come from the
            // original drawing arguments, not the temporary ones, and become empty strings when
            // those are null.
            _analyticsService.Track(AnalyticsConstants.UserEvents.ExportedLayerEvent, (AnalyticsConstants.Properties.MeasurementIdProperty, $"{currentSkiaArgs?.Measurement?.Id}"), (AnalyticsConstants.Properties.MeasurementTypeProperty, $"{currentSkiaArgs?.Measurement?.Mode}"), (AnalyticsConstants.Properties.StickUsedProperty, $"{layer.StickUsedInLayer}"));

            layer.Visible = wasVisible;
        }

        /// <summary>
        /// Turns the pause points of every path in the layer's result into setting-out targets and
        /// opens the create-file screen with them; with no pause points nothing is opened.
        /// </summary>
        public async Task OnLayoutLayer(MeasurementResultLayer layer)
        {
            try
            {
                Logger.Singleton.Info("RibbonFileService", "Starting Layout of Layer");
                List<BravodexPoint> pausePoints = new List<BravodexPoint>();
                // A null layer, result or Paths list gives an empty loop instead of an exception.
                foreach (var path in layer?.Result?.Paths ?? new List<BravodexPath>())
                    pausePoints.AddRange(path.m_PointsPause);

                if (pausePoints.Count > 0)
                {
                    // Keeps only the first two XYZ values of each point, cast to float, so the
                    // third is dropped; each target gets the current setting-out unit and a medium
                    // radius.
                    var pointData = pausePoints.Select(point => new SettingOutTargetPointTableModel { X = (float)point.XYZ[0], Y = (float)point.XYZ[1], Unit = MeasuringUnitsSettings.SettingOutAppUnitSelection, RadiusSizePreset = RadiusSize.Medium });
                    // The deferred query above is enumerated once, when ToList builds the Targets
                    // list.
                    SettingOutCreateFileParameter param = new SettingOutCreateFileParameter
                    {
                        Targets = pointData.Select(x => new Target { X = x.X, Y = x.Y, RadiusSize = x.RadiusSizePreset, Unit = x.Unit }).ToList(),
                        Origin = CreationPath.Edit
                    };
                    await _navigationService.Navigate<SettingOutCreateFileViewModel, SettingOutCreateFileParameter>(param);
                }
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error("RibbonFileService", $"Error loading layout mode, {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
            }
        }

        /// <summary>
        /// Builds the save parameter from current state: summary text from the converter, the
        /// single result as both the result list and the main result, plus its layers and target
        /// status.
        /// </summary>
        private MeasurementSaveParameter GetMeasurementSaveParameter(SaveTypeEnum saveType, MeasurementMode mode, MeasurementResult currentResult, MeasurementEntry currentSavedEntry, BackgroundImage background, ViewInformation currentViewInformation, VolumeProjectionEnum? volumeProjectionSelection, FloorplanInformation floorplanInformation)
        {
            BravodexResultToTextConverter bravodexResultToTextConverter = new BravodexResultToTextConverter();
            // With the SaveAs flag set, the existing entry is passed as null while its name and
            // grouping are still passed.
            return new MeasurementSaveParameter(
                saveType,
                mode,
                bravodexResultToTextConverter.Convert(currentResult, false).SummaryString,
                currentSavedEntry?.MeasurementDto?.Name,
                new List<MeasurementResult> { currentResult},
                currentResult,
                currentResult?.Layers,
                saveType.HasFlag(SaveTypeEnum.SaveAs) ? null : currentSavedEntry,
                currentSavedEntry?.Grouping,
                background,
                currentViewInformation,
                volumeProjectionSelection,
                currentResult?.TargetsStatus
                , floorplanInformation
            );
        }

        /// <summary>
        /// Names the export after the saved measurement and appends a layer name when
        /// hasMoreThanOneLayer is set and exactly one of the parent result and its layers is
        /// visible.
        /// </summary>
        private ExportParameters GetCurrentMeasurementAsExportParameters(MeasurementEntry currentSavedMeasurement, MeasurementResult currentResult, SkiaDrawingEventArgs currentSkiaArgs, SkiaSceneExtended currentSkiaScene, ISkiaRenderer currentSkiaRenderer, ViewInformation currentCanvasState, Vector3? currentCameraTranslation, Matrix4x4? currentSurfaceOrientation, bool hasMoreThanOneLayer = false, bool forceCentreToZero = false)
        {
            string proposedExportName = currentSavedMeasurement?.MeasurementDto?.Name;
            string visibleLayerNameUsed = string.Empty;
            // Counts the visible layers and adds one when the parent result is visible. Example:
            // parent hidden and one of three layers visible gives 1, so that layer's name is
            // appended; parent visible plus one visible layer gives 2, so nothing is appended.
            int? visibleLayers = currentResult?.Layers?.Count(x => x.Visible);
            // When Layers is null the count stays null, and adding one keeps it null;
            // GetValueOrDefault later reads that as 0.
            if (currentResult?.Visible ?? false)
                visibleLayers = visibleLayers + 1;
            // if we wanna have the parent measurement name as file name, we set up some conditions here
            // like, is there more than one layer visible?
            // has more than one layer add the name of the visible layer to the name
            if (hasMoreThanOneLayer && visibleLayers.GetValueOrDefault() == 1)
                visibleLayerNameUsed = currentResult?.Visible == true ? currentResult?.Name : currentResult?.Layers?.FirstOrDefault(x => x.Visible)?.Name;

            // Without a saved name the export name stays null even if a layer name was chosen,
            // because the layer name is never used on its own here.
            if (!string.IsNullOrEmpty(proposedExportName) && !string.IsNullOrEmpty(visibleLayerNameUsed))
                proposedExportName = proposedExportName + " - " + visibleLayerNameUsed;

            return GenerateExportParameters(proposedExportName, currentSavedMeasurement, currentResult, currentSkiaArgs, currentSkiaScene, currentSkiaRenderer, currentCanvasState, currentCameraTranslation, currentSurfaceOrientation, forceCentreToZero);
        }

        /// <summary>
        /// Assembles the export record; the folder falls back to Default when there is no grouping,
        /// and a null canvas state becomes a new ViewInformation.
        /// </summary>
        private ExportParameters GenerateExportParameters(string name, MeasurementEntry currentSavedMeasurement, MeasurementResult currentResult, SkiaDrawingEventArgs currentSkiaArgs, SkiaSceneExtended currentSkiaScene, ISkiaRenderer currentSkiaRenderer, ViewInformation currentCanvasState, Vector3? currentCameraTranslation, Matrix4x4? currentSurfaceOrientation, bool forceCentreToZero = false)
        {
            // check if the renderer has a background, if it does we need to export that along with the drawing itself
            BackgroundImage background = null;
            // A background is exported only when the renderer also implements
            // ISkiaBackgroundRenderer; otherwise it stays null.
            if (currentSkiaRenderer is ISkiaBackgroundRenderer backgroundRenderer)
                background = backgroundRenderer.Background;
            // A post-processing renderer's bundled floorplan replaces FloorplanInformation on the
            // result object passed in, so currentResult must not be null on this path.
            if (currentSkiaRenderer is PostProcessingSkiaRenderer postRenderer)
                currentResult.FloorplanInformation = postRenderer.SaveToBundle();

            // currentSkiaScene is read for its width and height, so it must not be null.
            return new ExportParameters()
            {
                Name = name,
                Measurement = currentResult,
                FolderName = currentSavedMeasurement?.Grouping?.Name ?? "Default",
                CanvasWidth = currentSkiaScene.Width,
                CanvasHeight = currentSkiaScene.Height,
                CanvasDrawing = currentSkiaArgs,
                Background = background,
                ViewInformation = currentCanvasState ?? new ViewInformation(),
                CurrentCameraTranslation = currentCameraTranslation,
                SurfaceOrientation = currentSurfaceOrientation
            };
        }

        /// <summary>
        /// Copies only the file name and ResetProjection from the current drawing arguments and
        /// sets Measurement to the given result; other properties keep their defaults.
        /// </summary>
        private SkiaDrawingEventArgs BuildNewSkiaArgs(MeasurementResult currentResult, SkiaDrawingEventArgs currentSkiaArgs)
        {
            SkiaDrawingEventArgs tempSkia = currentSkiaArgs != null ? new SkiaDrawingEventArgs() : null;
            if (tempSkia != null)
            {
                tempSkia.FileName = currentSkiaArgs?.FileName;
                tempSkia.Measurement = currentResult;
                tempSkia.ResetProjection = currentSkiaArgs.ResetProjection;
            }
            return tempSkia;
        }

        /// <summary>
        /// Example: saved name Site A and layer Floor 1 give Site A - Floor 1. With no saved name,
        /// the layer name alone is used, which may itself be null.
        /// </summary>
        private string GetNameFromCurrentSavedMeasurement(MeasurementEntry currentSavedMeasurement, MeasurementResultLayer layer)
        {
            string proposedExportName;
            if (!string.IsNullOrEmpty(currentSavedMeasurement?.MeasurementDto?.Name) && !string.IsNullOrEmpty(layer?.Name))
                proposedExportName = currentSavedMeasurement?.MeasurementDto?.Name + " - " + layer?.Name;
            else if (!string.IsNullOrEmpty(currentSavedMeasurement?.MeasurementDto?.Name))
                proposedExportName = currentSavedMeasurement?.MeasurementDto?.Name;
            else
                proposedExportName = layer?.Name;
            return proposedExportName;
        }
    }
}
