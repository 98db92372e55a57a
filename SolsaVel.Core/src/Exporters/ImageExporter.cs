/*
 * Renders a measurement into a bitmap and saves it as an image file, as the shared base for
 * exporters that only set the format flag. ExportAsync checks the request, runs GenerateImage on
 * the thread pool and turns the saved path into an ExportResult. GenerateImage briefly changes the
 * measurement's projection and mode and some global image and distance settings to match the
 * chosen view. It then builds a theme and renderer, draws, saves, and restores those values in its
 * finally block. CreateSkiaRenderer picks a surface, contour or base renderer, and
 * ExportAndSaveBitmap hands the pixels to the bitmap handler.
 */
using System;
using System.Numerics;
using System.Threading.Tasks;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Services.Models.Export;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.SkiaLib.Floorplan;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.SurfaceMesh;
using BravaFen;
using SkiaSharp;

namespace SolsaVel.Core.Exporters;

public abstract class ImageExporter : BaseExporter
{
    /// <summary>
    /// Writes the finished bitmap to disk and returns the path, as JPG, PNG or thumbnail.
    /// </summary>
    private readonly IExportBitmapHandler _bitmapHandler;
    /// <summary>
    /// Supplies screen size and density when KeepScale needs a fallback for a zero canvas size.
    /// </summary>
    private readonly IDeviceInfoService _deviceInfoService;
    /// <summary>
    /// Renders surface meshes to a bitmap for the Surface view.
    /// </summary>
    private readonly IGpuImageService _gpuImageService;
    /// <summary>
    /// Only used for thumbnails, to drop any cached image at the output path after it is rewritten.
    /// </summary>
    private readonly IImageCacheService _imageCacheService;

    /// <summary>
    /// The flag a subclass handles; ExportAsync rejects any settings.Format that does not contain
    /// it.
    /// </summary>
    public abstract ExportFormat ExportFormat { get; }

    protected ImageExporter(IFileSystem fileSystem, IExportBitmapHandler bitmapHandler,
        IDeviceInfoService deviceInfoService, IGpuImageService gpuImageService, IImageCacheService imageCacheService)
        : base(fileSystem)
    {
        _bitmapHandler = bitmapHandler;
        _deviceInfoService = deviceInfoService;
        _gpuImageService = gpuImageService;
        _imageCacheService = imageCacheService;
    }

    public override async Task<ExportResult> ExportAsync(ExportSettings settings)
    {
        var measurement = settings.Measurement;
        var format = settings.Format;
        var measurementName = settings.MeasurementName;

        // A measurement with no points is rejected before any rendering starts.
        if (measurement.Result.Points.Count < 1)
            throw new ArgumentException("measurement must have one or more points");
        // HasFlag accepts a combined format value as long as this exporter's flag is among its
        // bits.
        if (!format.HasFlag(ExportFormat))
            throw new ArgumentException($"Value {format} is not valid for {nameof(format)}");
        var tcx = new TaskCompletionSource<bool>();
        var path = string.Empty;
        var names = GenerateFileName(measurementName);
        // Exceptions from GenerateImage are logged and swallowed here, leaving path empty; the
        // empty-path check below then turns that into an ArgumentException for the caller.
        await Task.Run(async () =>
        {
            try
            {
                path = await GenerateImage(format, measurement, names.fileName, settings);
            }
            catch (Exception ex)
            {
                Logging.Logger.Singleton.Error("ImageExporter", $"Failed exporting {format} - {ex.Message}");
                Logging.Logger.Singleton.LogSilentException(ex);
            }
            finally
            {
                tcx.SetResult(true);
            }
        });
        // Runs after the Task.Run await, so path already holds whatever GenerateImage returned.
        if (format == ExportFormat.Thumbnail)
            await _imageCacheService.InvalidateCacheAsync(path);
        await tcx.Task;
        if (string.IsNullOrEmpty(path))
            throw new ArgumentException("Output file for " + measurementName + " is null or empty");

        var exportResult = CreateExportResult(measurement, names.fileNameTrunc, path);
        return exportResult;
    }

    /// <summary>
    /// Maps the configured ImageSize to pixel dimensions; for example _1800x1200 gives width 1800
    /// and height 1200. None or any value not listed gives (0, 0). Thumbnails ignore this result
    /// and use the canvas size from the settings.
    /// </summary>
    private (int Width, int Height) GetImageSize()
    {
        switch (ConfigureImageSettings.Size)
        {
            case ImageSize.None:
                break;
            case ImageSize._512x512:
                return (512, 512);
            case ImageSize._600x800:
                return (600, 800);
            case ImageSize._800x600:
                return (800, 600);
            case ImageSize._1080x1080:
                return (1080, 1080);
            case ImageSize._1200x1800:
                return (1200, 1800);
            case ImageSize._1500x2100:
                return (1500, 2100);
            case ImageSize._1800x1200:
                return (1800, 1200);
            case ImageSize._2100x1500:
                return (2100, 1500);
            case ImageSize._2400x2400:
                return (2400, 2400);
            case ImageSize._4800x4800:
                return (4800, 4800);
        }

        return (0, 0);
    }

    private async Task<string> GenerateImage(ExportFormat format, MeasurementResult measurement, string filename,
        ExportSettings settings)
    {
        var outpath = string.Empty;
        // Captures every value the view setup below may overwrite, so the finally block can put
        // them back even if rendering throws.
        var oldProjection = measurement.Result.ProjectionMode;
        var oldMode = measurement.Mode;
        var oldVolumeOption = MeasurementModeOptionSettings.MMO_Distance_Projection;
        var imageModeSelection = ConfigureImageSettings.GetRelevantViewType(measurement);
        var wasSurfaceOrContour = false;
        try
        {
            if (format == ExportFormat.Thumbnail)
            {
                // Thumbnails never switch projection or mode; Surface and Contour are stored as
                // Plan for the duration, and wasSurfaceOrContour makes the finally block restore
                // the original view type.
                if (imageModeSelection is ImageViewType.Surface or ImageViewType.Contour)
                {
                    wasSurfaceOrContour = true;
                    ConfigureImageSettings.SetViewType(ImageViewType.Plan);
                }
            }
            else
            {
                var mode = imageModeSelection;
                // Plan and Contour force a plan projection, BestFit and _3D set their projections,
                // the Arc, Circle and angle views change the measurement mode, and the two
                // distance views change a global option. Any other view type leaves all of these
                // as they were.
                switch (mode)
                {
                    case ImageViewType.Plan or ImageViewType.Contour:
                        measurement.Result.ProjectionMode = ProjectionModeEnum.PlanView;
                        break;
                    case ImageViewType.BestFit:
                        measurement.Result.ProjectionMode = ProjectionModeEnum.BestFitPlane;
                        break;
                    case ImageViewType._3D:
                        measurement.Result.ProjectionMode = ProjectionModeEnum.Free3D;
                        break;
                    case ImageViewType.Arc:
                        measurement.Mode = MeasurementMode.Arc;
                        break;
                    case ImageViewType.Circle:
                        measurement.Mode = MeasurementMode.Circle;
                        break;
                    case ImageViewType.AngleLines:
                        measurement.Mode = MeasurementMode.AngleBetweenLines;
                        break;
                    case ImageViewType.AngleSurfaces:
                        measurement.Mode = MeasurementMode.AngleBetweenSurfaces;
                        break;
                    case ImageViewType.DistanceGradient:
                        MeasurementModeOptionSettings.MMO_Distance_Projection = MeasurementModeOptionSettings.DistanceProjectionGradient;
                        break;
                    case ImageViewType.DistancePlan:
                        MeasurementModeOptionSettings.MMO_Distance_Projection = MeasurementModeOptionSettings.DistanceProjectionPlan;
                        break;
                }
            }

            var imageWidth = settings.CanvasWidth;
            var imageHeight = settings.CanvasHeight;
            var canvasDrawing = settings.CanvasDrawing;
            (int Width, int Height) imageSize = GetImageSize();
            int width = imageSize.Width;
            int height = imageSize.Height;
            // A thumbnail takes its size from the caller's canvas rather than from
            // ConfigureImageSettings.Size.
            if (format == ExportFormat.Thumbnail)
            {
                height = imageHeight;
                width = imageWidth;
            }

            // The background is passed on only when the image settings ask for it; otherwise
            // renderers get null.
            BackgroundImage background = ConfigureImageSettings.ShowBackgroundImage ? settings.Background : null;
            using var measuredimage = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Opaque);
            using (var measuredcanvas = new SKCanvas(measuredimage))
            {
                using var theme = BuildTheme(format);
                using var renderer = await CreateSkiaRenderer(theme, measurement, width, height,
                    settings.SurfaceOrientation, background);
                using var exportrenderer = new ImageExportRenderer(renderer, theme);
                // Grid and scale marker are always on for full exports; a thumbnail gets them only
                // in Free3D projection. The property pattern also yields false when Result is
                // null.
                theme.RenderGrid = format != ExportFormat.Thumbnail ||
                                   measurement.Result is
                                   {
                                       ProjectionMode: ProjectionModeEnum.Free3D
                                   };
                theme.RenderScaleMarker = format != ExportFormat.Thumbnail ||
                                          measurement.Result is
                                          {
                                              ProjectionMode: ProjectionModeEnum.Free3D
                                          };
                // The export wrapper marks the measurement as in progress unless the renderer is a
                // TargetRenderer, while the inner renderer is always marked as not in progress.
                exportrenderer.MeasurementInProgress = renderer is not TargetRenderer;
                exportrenderer.ImageInfo = new SKImageInfo(width, height);
                renderer.IsExporting = format != ExportFormat.Thumbnail;
                renderer.MeasurementInProgress = false;
                renderer.ImageInfo = new SKImageInfo(width, height);
                // The floor plan from the settings is set before the measurement's saved floor
                // plan state is restored into the renderer.
                if (renderer is PostProcessingSkiaRenderer floorplan)
                {
                    floorplan.OnFloorPlanChanged(settings.FloorPlan);
                    floorplan.RestoreFromBundle(measurement.FloorplanInformation);
                }

                if (renderer is ISkiaTargetRenderer targetRenderer)
                    targetRenderer.SetTargets(measurement.TargetsStatus);
                // KeepScale gives the renderers the smaller side of the caller's canvas as
                // OriginalScale. A zero side falls back to the screen size, or 512 if unknown,
                // multiplied by the screen density only on iOS. For example, a 0 x 0 canvas on iOS
                // with a 390 x 844 screen at density 3 gives 1170 x 2532, so OriginalScale is
                // 1170.
                if (ConfigureImageSettings.KeepScale && format != ExportFormat.Thumbnail)
                {
                    if (imageWidth == 0)
                        imageWidth = (int)((_deviceInfoService.ScreenWidth() ?? 512f) *
                                           (_deviceInfoService.IsIOS() ? _deviceInfoService.ScreenDensity() ?? 1f : 1f));
                    if (imageHeight == 0)
                        imageHeight = (int)((_deviceInfoService.ScreenHeight() ?? 512f) *
                                            (_deviceInfoService.IsIOS() ? _deviceInfoService.ScreenDensity() ?? 1f : 1f));
                    exportrenderer.OriginalScale = Math.Min(imageWidth, imageHeight);
                    renderer.OriginalScale = Math.Min(imageWidth, imageHeight);
                }

                // oh, and also reset the canvasdrawing position
                if (measurement.Result.ProjectionMode != oldProjection && canvasDrawing != null)
                    canvasDrawing.ResetProjection = true;

                // Drawing must finish inside this canvas block before the bitmap is saved on the
                // next line.
                measuredcanvas.DrawResultWithTranspose(exportrenderer, filename, measurement, width, height,
                    canvasDrawing, settings.ViewInformation);
                outpath = ExportAndSaveBitmap(format, measuredimage, filename);
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and not rethrown, so the method returns an empty string and
            // ExportAsync reports the failure.
            Logging.Logger.Singleton.Error("ImageExporter", $"Error generating image {ex.Message}");
            Logging.Logger.Singleton.LogSilentException(ex);
        }
        finally
        {
            measurement.Result.ProjectionMode = oldProjection;
            measurement.Mode = oldMode;
            MeasurementModeOptionSettings.MMO_Distance_Projection = oldVolumeOption;
            if (wasSurfaceOrContour) ConfigureImageSettings.SetViewType(imageModeSelection);
        }

        return outpath;
    }

    /// <summary>
    /// Only the Surface and Contour views are built here; every other view type goes to the base
    /// renderer chosen by measurement mode.
    /// </summary>
    protected async Task<ISkiaRenderer> CreateSkiaRenderer(SkiaTheme theme, MeasurementResult measurement, int width,
        int height, Matrix4x4? surfaceOrientation = null, BackgroundImage background = null)
    {
        var viewType = ConfigureImageSettings.GetRelevantViewType(measurement);
        switch (viewType)
        {
            // surface -> need to render using gldraw
            case ImageViewType.Surface or ImageViewType.Contour:
                // The greyscale flag affects only the model data, which feeds the contour renderer
                // and the area and volume figures.
                var mode = SurfaceModel.RenderMode.Normal | SurfaceModel.RenderMode.PDF;
                if (AppDeviceSettings.ShowSurfaceInGreyscale)
                    mode |= SurfaceModel.RenderMode.Greyscale;

                var data = BravodexResultGLModelData.Create(mode, measurement);
                var model = new SurfaceModel(data);
                // now get the area metrics
                var contours = measurement.GetContours(out var stepSize);
                var volume = data.CalculateVolume();
                // The contour view draws vector contours with the mesh's surface area and cut
                // volume and does not use the GPU.
                if (viewType == ImageViewType.Contour)
                {
                    var contourRenderer = new ContourRenderer(theme, background)
                    {
                        ImageInfo = new SKImageInfo(width, height),
                        SurfaceArea = data.SurfaceArea,
                        SurfaceVolume = volume.CutVolume
                    };
                    contourRenderer.SetContours(contours, stepSize);
                    return contourRenderer;
                }

                var imageSettings = new GpuImageServiceOptions()
                {
                    Width = width,
                    Height = height,
                    Orientation = surfaceOrientation,
                    Mode = SurfaceModel.RenderMode.Normal | SurfaceModel.RenderMode.PDF
                };
                // The surface view is rasterised by the GPU service at the export size and
                // orientation, then wrapped with the area and cut volume figures.
                var bitmap = await _gpuImageService.GenerateSurface(model, imageSettings);
                var renderer = new SurfaceImageRenderer(bitmap, data.SurfaceArea, volume.CutVolume, theme);
                return renderer;
            default:
                return base.CreateSkiaRenderer(theme, measurement.Mode, width, height, background);
        }
    }

    /// <summary>
    /// Thumbnail and SVG each get their own theme; every other format uses the export theme, which
    /// shows point-of-interest labels when the image settings ask for them.
    /// </summary>
    protected static SkiaTheme BuildTheme(ExportFormat format)
    {
        switch (format)
        {
            case ExportFormat.Thumbnail:
                return new ThumbnailSkiaTheme();
            case ExportFormat.SVG:
                return new ExportSVGSkiaTheme();
            default:
                return new ExportSkiaTheme { ShowPOILabels = ConfigureImageSettings.ShowLabels };
        }
    }

    /// <summary>
    /// JPG and Thumbnail have their own save paths; any other format value, including combined
    /// flags, is saved as PNG.
    /// </summary>
    private string ExportAndSaveBitmap(ExportFormat format, SKBitmap bitmap, string filename)
    {
        return format switch
        {
            ExportFormat.JPG => _bitmapHandler.ExportAndSaveBitmapToJpg(bitmap, filename),
            ExportFormat.Thumbnail => _bitmapHandler.SaveThumbnail(bitmap, filename),
            _ => _bitmapHandler.ExportAndSaveBitmapToPng(bitmap, filename)
        };
    }
}
