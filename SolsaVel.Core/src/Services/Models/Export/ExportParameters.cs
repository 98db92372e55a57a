using System;
using System.Collections.Generic;
using System.Numerics;
using BravaFen;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.SkiaLib;
using SytaRia.Model.EventArgs;

namespace SolsaVel.Core.Services.Models.Export
{
    /// <summary>
    /// What one measurement export needs from the screen that starts it.
    /// </summary>
    public class ExportParameters
    {
        public string Name { get; set; }
        public string FolderName { get; set; }
        public Type Sender { get; set; }
        public MeasurementResult Measurement { get; set; }
        public MeasurementResult MeasurementFree3D { get; set; }
        public int CanvasWidth { get; set; }
        public int CanvasHeight { get; set; }
        public SkiaDrawingEventArgs CanvasDrawing { get; set; }
        public SkiaDrawingEventArgs CanvasDrawing3D { get; set; }
        public BackgroundImage Background { get; set; }
        public ViewInformation ViewInformation { get; set; }
        public Vector3? CurrentCameraTranslation { get; set; }
        public Matrix4x4? SurfaceOrientation { get; set; }
        public ProjectionModeEnum OriginalProjection { get; set; }
        public FloorPlanEventArgs FloorPlan { get; set; }
        public List<TargetPointInformation> TargetsStatus { get; set; }
    }
}
