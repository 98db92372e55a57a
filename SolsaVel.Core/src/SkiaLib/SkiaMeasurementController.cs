using System;
using System.Linq;
using BravaFen;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.GarneRio.Post;
using SytaRia.Model.EventArgs;

namespace SolsaVel.Core.SkiaLib;

/// <summary>
/// Hands the current measurement to the drawing screens and, for floor plan measurements, has the
/// post-processing bridge build the floor plan.
/// </summary>
public class SkiaMeasurementController : ISkiaMeasurementController
{
    private MeasurementResult _result;
    private MeasurementMode _mode;
    private readonly GarneRio.IMeasurementController _measurementController;
    private bool _pathTypeSet;
    private MeasurementSettings _settings;

    public SkiaMeasurementController(IMeasurementPostProcessingBridge processingBridge, GarneRio.IMeasurementController measurementController)
    {
        ProcessingBridge = processingBridge;
        _measurementController = measurementController;
        ProcessingBridge.OnFloorplanReady += OnFloorplanReady;
        ProcessingBridge.OnFloorplanFailed += OnFloorplanFailed;
    }

    public IMeasurementPostProcessingBridge ProcessingBridge { get; }

    public event EventHandler<SkiaDrawingEventArgs> OnDrawingDataChanged;
    public event EventHandler<FloorPlanEventArgs> OnFloorPlanDataChanged;
    public event EventHandler<string> OnFloorPlanFailure;

    public ProjectionModeEnum ProjectionMode { get; private set; }
    public BravodexPath.BravodexPathType CurrentPathType { get; private set; }

    public void Start(MeasurementSettings settings)
    {
        _mode = settings.Mode;
        _settings = settings;
        _measurementController.MeasurementResult -= OnMeasured;
        _measurementController.MeasurementResult += OnMeasured;
        if (_pathTypeSet) _measurementController.SetPathType(CurrentPathType);
        if (settings.Current != null) SetResult(settings.Current, true);
    }

    /// <summary>The last result is final once measuring stops.</summary>
    public void Stop()
    {
        if (_result != null) SetResult(_result, false);
    }

    /// <summary>Sends the current result again, for a freshly built scene.</summary>
    public void Reset() => Publish(true);

    public void SetProjectionMode(ProjectionModeEnum mode)
    {
        ProjectionMode = mode;
        if (_result?.Result != null) _result.Result.ProjectionMode = mode;
        foreach (var layer in _result?.Layers ?? [])
            if (layer?.Result != null) layer.Result.ProjectionMode = mode;
        Publish(true);
    }

    public void SetMode(MeasurementMode mode)
    {
        _mode = mode;
        Publish(false);
    }

    public void SetResult(MeasurementResult result, bool inProgress = false)
    {
        _result = result;
        if (result == null) return;
        result.InProgress = inProgress;
        // A final result is recalculated, so the tools added to it since (square-up, complete, ignore …) take effect.
        if (!inProgress) result.Result?.CalculatePoints(false);
        if (result.Result != null) ProjectionMode = result.Result.ProjectionMode;
        // A result still being measured refits the view (the live screen follows the growing path); a final one keeps it.
        Publish(inProgress);
        if ((result.Mode == MeasurementMode.Floorplan || _mode == MeasurementMode.Floorplan) && result.Result != null)
            ProcessingBridge.ProcessMeasurement(result);
    }

    /// <summary>
    /// Each result while measuring is drawn; measuring a layer of settings.Current, the result is kept as its
    /// in-progress layer (added at the first result), so the layer is drawn with the rest and handed back with it.
    /// </summary>
    private void OnMeasured(object sender, GarneRio.MeasurementControllerResult e)
    {
        if (e?.Result == null) return;
        if (_settings?.Current is not { } current)
        {
            SetResult(e.Result, true);
            return;
        }
        var layer = current.Layers.LastOrDefault(x => x.InProgress);
        if (layer == null) current.Layers.Add(layer = new MeasurementResultLayer { InProgress = true, Anchor = _settings.Anchor });
        if (layer.Result != e.Result.Result)
        {
            current.Result?.RemoveSubLayer(layer.Result);
            current.Result?.AddSubLayer(e.Result.Result);
        }
        (layer.Mode, layer.Result, layer.SpecificResult, layer.Warnings, layer.ConsolidatedWarnings) = (e.Result.Mode, e.Result.Result, e.Result.SpecificResult, e.Result.Warnings, e.Result.ConsolidatedWarnings);
        SetResult(current, false);
    }

    /// <summary>Kept for the engine's start when measuring has not started yet; modes that set none keep the engine's own.</summary>
    public void SetPathType(BravodexPath.BravodexPathType pathType)
    {
        _pathTypeSet = true;
        _measurementController.SetPathType(CurrentPathType = pathType);
    }

    public void Dispose()
    {
        _measurementController.MeasurementResult -= OnMeasured;
        ProcessingBridge.OnFloorplanReady -= OnFloorplanReady;
        ProcessingBridge.OnFloorplanFailed -= OnFloorplanFailed;
    }

    private void Publish(bool resetProjection)
    {
        if (_result == null) return;
        OnDrawingDataChanged?.Invoke(this, new SkiaDrawingEventArgs { FileName = _result.Name, Measurement = _result, ResetProjection = resetProjection });
    }

    private void OnFloorplanReady(object sender, FloorPlanEventArgs e) => OnFloorPlanDataChanged?.Invoke(this, e);

    private void OnFloorplanFailed(object sender, string error) => OnFloorPlanFailure?.Invoke(this, error);
}
