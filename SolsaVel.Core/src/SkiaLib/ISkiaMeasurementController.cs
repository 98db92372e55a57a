/*
 * Contract for the controller that runs a measurement and reports outward through three events:
 * drawing data changes, floor plan changes, and floor plan failures carrying a message string.
 * Start takes the settings, and Stop and Reset end or clear the run. Setters change projection
 * mode, measurement mode and path type, and push a result in. It is disposable.
 */
using System;
using System.Numerics;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.GarneRio.Post;
using BravaFen;
using SytaRia.Model.EventArgs;

namespace SolsaVel.Core.SkiaLib;

public interface ISkiaMeasurementController : IDisposable
{
    IMeasurementPostProcessingBridge ProcessingBridge { get; }

    event EventHandler<SkiaDrawingEventArgs> OnDrawingDataChanged;
    event EventHandler<FloorPlanEventArgs> OnFloorPlanDataChanged;
    event EventHandler<string> OnFloorPlanFailure;

    ProjectionModeEnum ProjectionMode { get; }
    BravaFen.BravodexPath.BravodexPathType CurrentPathType { get; }

    void Start(MeasurementSettings settings);
    void Stop();
    void Reset();
    void SetProjectionMode(ProjectionModeEnum mode);
    void SetMode(MeasurementMode mode);
    void SetResult(MeasurementResult result, bool inProgress = false);
    void SetPathType(BravodexPath.BravodexPathType pathType);
}
