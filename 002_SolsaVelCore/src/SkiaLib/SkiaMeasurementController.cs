using System;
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

    public SkiaMeasurementController(IMeasurementPostProcessingBridge processingBridge)
    {
        ProcessingBridge = processingBridge;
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
        if (result.Result != null) ProjectionMode = result.Result.ProjectionMode;
        Publish(false);
        if ((result.Mode == MeasurementMode.Floorplan || _mode == MeasurementMode.Floorplan) && result.Result != null)
            ProcessingBridge.ProcessMeasurement(result);
    }

    public void SetPathType(BravodexPath.BravodexPathType pathType) => CurrentPathType = pathType;

    public void Dispose()
    {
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
