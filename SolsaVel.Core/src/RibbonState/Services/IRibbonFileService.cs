/*
 * File-ribbon service contract that covers loading, importing, saving, single and multiple export,
 * per-layer export and layer layout, all returning tasks. OnSaved carries
 * MeasurementSavedEventArgs. Callers pass in all the state each operation uses rather than the
 * service reading it. Import takes an onFailure action.
 */
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.ViewModels.Measurement.Models;
using System.Numerics;

namespace SolsaVel.Core.RibbonState.Services;

/// <summary>
/// Interface for the ribbon file service.
/// `IRibbonFileService` is used to handle all logic involving the file ribbon
/// with loading, importing, and saving measurements
/// </summary>
public interface IRibbonFileService
{
    #region Events
    public event EventHandler<MeasurementSavedEventArgs> OnSaved;
    #endregion

    #region Public Methods
    Task OnLoadMeasurement();
    Task OnImportMeasurement(Action onFailure);
    /// <summary>
    /// Saving needs the mode, result, saved entry, background image, view information, volume
    /// projection choice and floorplan information. The loaded measurement is optional and defaults
    /// to null.
    /// </summary>
    Task OnSaveMeasurement(SaveTypeEnum saveType, MeasurementMode mode,
        MeasurementResult currentResult, MeasurementEntry currentSavedEntry, BackgroundImage backgroundInformation,
        ViewInformation currentViewInformation, MeasurementModeOptionSettings
            .VolumeProjectionEnum volumeProjectionSelection,
        FloorplanInformation floorplanInformation, MeasurementLoadResult loadedMeasurement = null);

    Task OnExportMultipleMeasurements();

    /// <summary>
    /// Exports take the Skia drawing arguments, scene, renderer and canvas state. The camera
    /// translation and surface orientation are nullable Vector3 and Matrix4x4 values, and
    /// hasMoreThanOneLayer and forceCentreToZero default to false.
    /// </summary>
    Task OnExportMeasurements(MeasurementEntry currentSavedMeasurement,
        MeasurementResult currentResult,  SkiaDrawingEventArgs currentSkiaArgs,
        SkiaSceneExtended currentSkiaScene, ISkiaRenderer currentSkiaRenderer,
        ViewInformation currentCanvasState, Vector3? currentCameraTranslation, Matrix4x4? currentSurfaceOrientation, bool hasMoreThanOneLayer = false, bool forceCentreToZero = false);

    /// <summary>
    /// Same inputs as the whole-measurement export, but scoped to one layer and without the result
    /// or multi-layer flag.
    /// </summary>
    Task OnExportLayer(MeasurementResultLayer layer, MeasurementEntry currentSavedMeasurement,
        SkiaDrawingEventArgs currentSkiaArgs, SkiaSceneExtended currentSkiaScene,
        ISkiaRenderer currentSkiaRenderer,
        ViewInformation currentCanvasState, Vector3? currentCameraTranslation, Matrix4x4? currentSurfaceOrientation, bool forceCentreToZero = false);

    Task OnLayoutLayer(MeasurementResultLayer layer);
    #endregion
}
