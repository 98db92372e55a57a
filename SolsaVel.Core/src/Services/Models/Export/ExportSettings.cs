/*
 * Mutable description of one export: the measurement and its free-3D variant, names for folder,
 * file and title, the format, and a canvas size that defaults to 1024 by 1024. It also holds the
 * 2D and 3D drawing arguments, a background, view information, camera translation, volume
 * projection, surface orientation and floor plan. It can be filled property by property or from
 * ExportParameters, whose constructor overload runs LoadFrom after the parameterless constructor.
 * Deconstruct exposes the measurement, format and name for tuple-style unpacking.
 */
using System.Numerics;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.GarneRio.Post;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib;
using BravaFen;
using SytaRia.Model.EventArgs;

namespace SolsaVel.Core.Services.Models.Export
{
    public class ExportSettings
    {
        public MeasurementResult Measurement { get; set; } = null;
        public string MeasurementName { get; set; }
        public string FolderName { get; set; }
        public string FileName { get; set; }
        public string FileTitle { get; set; }
        public ExportFormat Format { get; set; }
        /// <summary>
        /// Lets a caller write var (m, f, n) = settings, in the order measurement, format, name.
        /// </summary>
        public void Deconstruct(out MeasurementResult measurement, out ExportFormat format, out string measurementName) => (measurement, format, measurementName) = (Measurement, Format, MeasurementName);

        public int CanvasWidth { get; set; } = 1024;
        public int CanvasHeight { get; set; } = 1024;
        public SkiaDrawingEventArgs CanvasDrawing { get; set; } = null;
        public SkiaDrawingEventArgs CanvasDrawing3D { get; set; } = null;
        public SkiaLib.BackgroundImage Background { get; set; } = null;
        public ViewInformation ViewInformation { get; set; } = null;

        /// <summary>
        /// Hides the backing field from debugger views so that only the property appears there.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Vector3? curCameraT= null;
        public Vector3? CurrentCameraTranslation
        {
            get => curCameraT;
            set => curCameraT = value;
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private MeasurementModeOptionSettings.VolumeProjectionEnum? volProjSel = null;
        public MeasurementModeOptionSettings.VolumeProjectionEnum? VolumeProjectionSelection 
        {
            get => volProjSel;
            set => volProjSel = value;
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Matrix4x4? surfaceOrientationSel = null;
        public Matrix4x4? SurfaceOrientation
        {
            get => surfaceOrientationSel;
            set => surfaceOrientationSel = value;
        }

        public MeasurementResult MeasurementFree3D { get; set; }
        public FloorPlanEventArgs FloorPlan { get; set; } = null;

        public ProjectionModeEnum OriginalProjection { get; set; }

        public ExportSettings() { }
        public ExportSettings(ExportParameters parameters) : this()
        {
            LoadFrom(parameters);
        }

        /// <summary>
        /// The argument must not be null, since its members are read directly. LoadFrom overwrites
        /// every value it copies, including the canvas size, so the 1024 defaults survive only when
        /// it is not called. It leaves FileName, FileTitle, Format and VolumeProjectionSelection
        /// untouched.
        /// </summary>
        public void LoadFrom(ExportParameters parameter)
        {
            FolderName = parameter.FolderName;
            Measurement = parameter.Measurement;
            MeasurementName = parameter.Name;
            MeasurementFree3D = parameter.MeasurementFree3D;
            CanvasWidth = parameter.CanvasWidth;
            CanvasHeight = parameter.CanvasHeight;
            CanvasDrawing = parameter.CanvasDrawing;
            CanvasDrawing3D = parameter.CanvasDrawing3D;
            Background = parameter.Background;
            ViewInformation = parameter.ViewInformation;
            CurrentCameraTranslation = parameter.CurrentCameraTranslation;
            SurfaceOrientation = parameter.SurfaceOrientation;
            OriginalProjection = parameter.OriginalProjection;
            FloorPlan = parameter.FloorPlan;
        }

    }
}
