/*
 * Applies view changes requested from the measurement ribbon: projection, distance projection,
 * circle/arc, angle lines/surfaces, volume and contours. Most toggles return early when the
 * requested view is already current, record an analytics event, then hand the change to
 * caller-supplied callbacks rather than changing view state themselves. The exception is distance
 * projection, which writes the static MeasurementModeOptionSettings value directly. The volume and
 * contour paths compute surface data, pass it to handleResult, and on any exception log it, record
 * a failure event with point count and elevation span, and pass the exception to onError.
 */
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SurfaceMesh;
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Core.Logging;
using SolsaVel.Core.ViewModels.Measurement.Models;
using BravaFen;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.Services;
using BravaFen.Delaunay;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolsaVel.Core.SkiaLib;
using Model = SolsaVel.Core.Geometry.Model;

namespace SolsaVel.Core.RibbonState.Services;

public class RibbonViewService : IRibbonViewService
{
    private readonly IAnalyticsService _analyticsService;
    private readonly IToastService _toastService;
    /// <summary>
    /// Thrown by the volume and contour paths when the measurement has no perimeter layer; their
    /// own catch blocks turn it into a failure event and an onError call.
    /// </summary>
    public class NoPerimeterException: Exception { public NoPerimeterException() : base("No perimeter layers for surface generation") { } }
    public RibbonViewService(IAnalyticsService analyticsService, IToastService toastService)
    {
        _analyticsService = analyticsService;
        _toastService = toastService;
    }

    /// <summary>
    /// Raised with the target view after the analytics event and before any reset callback runs.
    /// </summary>
    public event EventHandler<ProjectionModeEnum> OnProjectionModeChanged;
    public void ToggleViewProjection(ProjectionModeEnum toView, ProjectionModeEnum fromView, SkiaDrawingEventArgs currentSkiaArgs, bool forceReset = false, Action onReset = null, bool duringMeasurement = false)
    {
        // forceReset lets a caller re-run the reset even when the view does not change.
        if (toView == fromView && !forceReset)
            return;

        // A reset is needed whenever BestFitPlane is on either side of the switch, in either
        // direction, or when forced.
        var resetRequired = (toView == ProjectionModeEnum.BestFitPlane || fromView == ProjectionModeEnum.BestFitPlane)
                            || forceReset;

        _analyticsService.Track(AnalyticsConstants.UserEvents.ChangedMeasurementViewEvent,
            (AnalyticsConstants.Properties.MeasurementIdProperty, $"{currentSkiaArgs?.Measurement?.Id}"),
            (AnalyticsConstants.Properties.ViewProperty, $"{toView}"),
            (AnalyticsConstants.Properties.MeasurementTypeProperty, $"{currentSkiaArgs?.Measurement?.Mode}"),
            (AnalyticsConstants.Properties.StickUsedProperty, $"{currentSkiaArgs?.Measurement?.StickUsed}"),
            (AnalyticsConstants.Properties.ContextProperty, duringMeasurement ? "Measurement" : "Post Measurement")
        );
        OnProjectionModeChanged?.Invoke(this, toView);

        if (resetRequired)
            onReset?.Invoke();
    }

    public void ToggleDistanceView(RibbonTypeEnum ribbonType, Action
        onResultAltered, bool duringMeasurement = false)
    {
        // Plan maps to 0 and Gradient to 1; any other ribbon type falls back to 0, the same as
        // Plan.
        int distProjection = ribbonType switch
        {
            RibbonTypeEnum.View_Distance_Plan => 0,
            RibbonTypeEnum.View_Distance_Gradient => 1,
            _ => 0
        };

        // The projection is a static setting, so choosing the value already set does nothing: no
        // analytics and no callback.
        if (MeasurementModeOptionSettings.MMO_Distance_Projection == distProjection)
            return;

        _analyticsService.Track(AnalyticsConstants.UserEvents.ChangedMeasurementViewEvent,
            (AnalyticsConstants.Properties.ViewProperty, ribbonType.ToString()),
            (AnalyticsConstants.Properties.ContextProperty, duringMeasurement ? "Measurement" : "Post Measurement"));

        // The setting is written before onResultAltered so the callback already sees the new
        // projection.
        MeasurementModeOptionSettings.MMO_Distance_Projection = distProjection;

        onResultAltered?.Invoke();
    }

    public void ToggleCircleArcView(RibbonTypeEnum type, MeasurementMode currentMode, Action<MeasurementMode> setMeasurementMode)
    {
        // Any type other than View_Circle is treated as a request for Arc.
        MeasurementToggleOption newMeasurementMode = MeasurementToggleOption.Arc;
        if (type == RibbonTypeEnum.View_Circle) newMeasurementMode = MeasurementToggleOption.Circle;

        // Already in the requested mode means no callback; this toggle records no analytics.
        if ((currentMode == MeasurementMode.Circle && newMeasurementMode == MeasurementToggleOption.Circle)
            || (currentMode == MeasurementMode.Arc && newMeasurementMode == MeasurementToggleOption.Arc))
            return;

        switch (newMeasurementMode)
        {
            case MeasurementToggleOption.Arc:
                setMeasurementMode?.Invoke(MeasurementMode.Arc);
                break;
            case MeasurementToggleOption.Circle:
                setMeasurementMode?.Invoke(MeasurementMode.Circle);
                break;
        }
    }

    public void ToggleAngleLinesView(RibbonTypeEnum type, MeasurementMode currentMode, Action onReset, Action<MeasurementMode> setMeasurementMode, bool duringMeasurement = false)
    {
        // Any type other than View_Angle_Surface selects angle between lines.
        MeasurementToggleOption newMeasurementMode = type == RibbonTypeEnum.View_Angle_Surface
            ? MeasurementToggleOption.AnglesSurfaces
            : MeasurementToggleOption.AnglesLines;

        // && binds tighter than ||, so this is two paired mode checks joined by or.
        if (newMeasurementMode == MeasurementToggleOption.AnglesLines
            && currentMode == MeasurementMode.AngleBetweenLines
            || newMeasurementMode == MeasurementToggleOption.AnglesSurfaces &&
            currentMode == MeasurementMode.AngleBetweenSurfaces)
            return;

        _analyticsService.Track(AnalyticsConstants.UserEvents.ChangedMeasurementViewEvent,
            (AnalyticsConstants.Properties.ViewProperty, newMeasurementMode.ToString()),
            (AnalyticsConstants.Properties.ContextProperty, duringMeasurement ? "Measurement" : "Post Measurement"));
        // The reset runs before the new mode is set.
        onReset?.Invoke();
        switch (newMeasurementMode)
        {
            case MeasurementToggleOption.AnglesLines:
                setMeasurementMode?.Invoke(MeasurementMode.AngleBetweenLines);
                break;
            case MeasurementToggleOption.AnglesSurfaces:
                setMeasurementMode?.Invoke(MeasurementMode.AngleBetweenSurfaces);
                break;
        }
    }

    public void SetVolumeView(bool showVolume, MeasurementResult measurement, Model model,
        Action<IGLModelData, IGLModelData, float, float> handleResult,
        Action<Exception> onError,
        Action doCloseRibbon)
    {
        // With showVolume false nothing is computed and only doCloseRibbon runs.
        if (showVolume)
        {
            try
            {
                if (!measurement.HasPerimeterLayer()) throw new NoPerimeterException();
                float volume;
                // In Perimeter projection the volume is the cut volume of the full model minus
                // that of the perimeter-only model. For example, 12.5 minus 2.0 gives 10.5. Either
                // model may be null and then counts as 0, and the surface area comes from the full
                // model alone.
                var volumeProjectionSelection = measurement.VolumeProjectionSelection == MeasurementModeOptionSettings.VolumeProjectionEnum.Perimeter;
                var renderMode = (volumeProjectionSelection ? SurfaceModel.RenderMode.Stockpile : SurfaceModel.RenderMode.Normal);

                // RenderMode is combined bitwise here, so greyscale is added to whichever base
                // mode was chosen.
                if (AppDeviceSettings.ShowSurfaceInGreyscale)
                    renderMode |= SurfaceModel.RenderMode.Greyscale;

                if (volumeProjectionSelection)
                {
                    var positiveVolumeModel = BravodexResultGLModelData.Create(renderMode, measurement);
                    var negativeVolumeModel = BravodexResultGLModelData.Create(renderMode, measurement, perimeterOnly: true);

                    var positiveVolume = positiveVolumeModel?.CalculateVolume().CutVolume ?? 0f;
                    var negativeVolume = negativeVolumeModel?.CalculateVolume().CutVolume ?? 0f;
                    volume = positiveVolume - negativeVolume;
                    var surfaceArea = positiveVolumeModel?.SurfaceArea ?? 0f;

                    handleResult?.Invoke(positiveVolumeModel, negativeVolumeModel, volume, surfaceArea);
                }
                else
                {
                    var newModel = BravodexResultGLModelData.Create(renderMode, measurement);

                    // A model that reports its own error is treated as a failure without going
                    // through the catch block, so no log entry is written.
                    if (newModel.Error != null)
                    {
                        TrackFailedViewChange(measurement, "Volume");

                        onError?.Invoke(newModel.Error);

                        return;
                    }

                    // At least one surface must carry non-empty triangle points; otherwise the
                    // exception below is handled by the catch as a failed volume view.
                    if (newModel.Surfaces == null || !newModel.Surfaces.Any() || !newModel.Surfaces.Any(x => x.TrianglePoints != null && x.TrianglePoints.Any()))
                        throw new InvalidDataException("Surface(s) generated but no triangulation points.");

                    volume = newModel.CalculateVolume().CutVolume;
                    var surfaceArea = newModel.SurfaceArea;

                    handleResult?.Invoke(newModel, null, volume, surfaceArea);
                }
                // The success event is recorded only after handleResult returns; an exception
                // thrown by handleResult lands in the catch and is recorded as a failure.
                _analyticsService.Track(AnalyticsConstants.UserEvents.ChangedMeasurementViewEvent,
                    (AnalyticsConstants.Properties.MeasurementIdProperty, $"{measurement?.Id}"),
                    (AnalyticsConstants.Properties.ViewProperty, "Volume"),
                    (AnalyticsConstants.Properties.MeasurementTypeProperty, $"{measurement?.Mode}"),
                    (AnalyticsConstants.Properties.StickUsedProperty, $"{measurement?.StickUsed}")
                );
            }
            catch (Exception e)
            {
                // Exceptions are logged silently and reported through onError, and execution then
                // continues to the ribbon-close callback.
                Logger.Singleton.Error("RibbonViewService", "Error generating BravodexSurface " + e.Message);
                Logger.Singleton.LogSilentException(e);

                TrackFailedViewChange(measurement, "Volume");

                onError?.Invoke(e);
            }
        }

        doCloseRibbon?.Invoke();
    }

    public void ToggleContourView(bool showContours, MeasurementResult measurement,
        MeasurementResultLayer layer,
        Action<List<MeasurementContourLayer>, float> handleResult,
        Action<Exception> onError,
        Action doCloseRibbon)
    {
        if (showContours)
        {
            try
            {
                // A null measurement returns at once with no analytics and no callbacks.
                if (measurement == null)
                return;
                if (!measurement.HasPerimeterLayer()) throw new NoPerimeterException();

                // GetContours returns the contour layers and reports the layer count through the
                // out value; a null or empty list is treated as a failure.
                var contours = measurement.GetContours(out var numContourLayers);
                if (contours == null || !contours.Any())
                    throw new ArgumentException("No contours generated");

                handleResult?.Invoke(contours, numContourLayers);

                _analyticsService.Track(AnalyticsConstants.UserEvents.ChangedMeasurementViewEvent,
                    (AnalyticsConstants.Properties.MeasurementIdProperty, $"{measurement?.Id}"),
                    (AnalyticsConstants.Properties.ViewProperty, "Contour"),
                    (AnalyticsConstants.Properties.MeasurementTypeProperty, $"{measurement?.Mode}"),
                    (AnalyticsConstants.Properties.StickUsedProperty, $"{measurement?.StickUsed}")
                );
            }
            catch (Exception e)
            {
                Logger.Singleton.Error("RibbonViewService", "Error generating BravodexSurface " + e.Message);
                Logger.Singleton.LogSilentException(e);

                TrackFailedViewChange(measurement, "Contour");

                onError?.Invoke(e);
            }

        }

        doCloseRibbon?.Invoke();
    }

    /// <summary>
    /// Records a failed view change, including how many result points there were and their
    /// elevation span. The span is max Z minus min Z; for example, Z values 1.2, 3.7 and 2.0 give
    /// 2.5. Both values stay 0 when the measurement, its result or its points are missing.
    /// </summary>
    private void TrackFailedViewChange(MeasurementResult measurement, string viewProperty)
    {
        var numPoints = 0;
        var totalElevationChange = 0.0d;

        // The Any guard matters because Max and Min throw on an empty sequence.
        if (measurement?.Result?.Points?.Any() ?? false)
        {
            numPoints = measurement.Result.Points.Count;
            totalElevationChange =
                measurement.Result.Points.Max(x => x.XYZ[2]) - measurement.Result.Points.Min(x => x.XYZ[2]);
        }

        _analyticsService.Track(AnalyticsConstants.UserEvents.ChangedMeasurementViewEventFailed,
            (AnalyticsConstants.Properties.MeasurementIdProperty, $"{measurement?.Id}"),
            (AnalyticsConstants.Properties.ViewProperty, viewProperty),
            (AnalyticsConstants.Properties.MeasurementTypeProperty, $"{measurement?.Mode}"),
            (AnalyticsConstants.Properties.StickUsedProperty, $"{measurement?.StickUsed}"),
            (AnalyticsConstants.Properties.PointsProperty, numPoints),
            (AnalyticsConstants.Properties.ElevationProperty, totalElevationChange)
        );
    }
    
}
