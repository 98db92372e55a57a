/*
 * Builds a PDF report for a measurement by planning an ordered list of preview pages and then
 * drawing each page onto its own Skia PDF canvas. ExportAsync checks the input and runs
 * GeneratePdf off the calling thread. GeneratePdf switches the measurement to plan view, prepares
 * side and point label strings, calls GeneratePages for the page plan, and passes each page to
 * RenderPage. Every renderer shares one theme and is reconfigured for each page, so pages must be
 * drawn one at a time. A labels page whose text overflows asks GeneratePdf, through a callback, to
 * insert a follow-on page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using SolsaVel.Core.Converters;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Services.Models.Export;
using SolsaVel.Core.SkiaLib.Floorplan;
using SolsaVel.Core.SkiaLib.Renderers.PDF;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Strings;
using SolsaVel.Core.SurfaceMesh;
using SolsaVel.Core.ViewModels.Export.PDFPages;
using BravaFen;
using BravaFen.Delaunay;
using SkiaSharp;

namespace SolsaVel.Core.Exporters
{
    /// <summary>
    /// One theme object is shared by every renderer below, so any theme setting changed for one
    /// page stays in effect until the next page overwrites it.
    /// </summary>
    public class PdfExporter : BaseExporter
    {
        /// <summary>
        /// Supplies the creation timestamp written into the PDF metadata.
        /// </summary>
        readonly IDateTimeService _dateTimeService;
        /// <summary>
        /// Renders the surface bitmaps for the surface and cut/fill/depth pages; these calls are
        /// skipped in preview mode.
        /// </summary>
        readonly IGpuImageService _gpuImageService;
        /// <summary>
        /// Recomputes the mode-specific result after the projection is changed for export and again
        /// after it is restored.
        /// </summary>
        readonly IMeasurementResultHandler _resultHandler;

        /// <summary>
        /// Holds the fonts, colours, grid flag and cached bitmaps for every renderer in this class;
        /// GeneratePdf clears its bitmaps before each page.
        /// </summary>
        readonly ExportPDFSkiaTheme _skiaTheme;
        readonly OpenCloseShapeRenderer _skiaRenderer;
        /// <summary>
        /// Two PDFMeasurementPageRenderer instances exist: this one wraps the open/close shape
        /// renderer for plan, 3D, background and layer pages, and _skiaContourPageRenderer wraps
        /// the contour renderer.
        /// </summary>
        readonly PDFMeasurementPageRenderer _skiaPageRenderer;
        readonly ContourRenderer _skiaContourRenderer;
        readonly FloorPlanRenderer _skiaFloorplanRenderer;
        readonly DistanceRenderer _skiaP2PRenderer;
        readonly PDFEdgeLengthsPageRenderer _skiaPageLengthsRenderer;
        readonly PDFMeasurementPageRenderer _skiaContourPageRenderer;
        readonly PDFCutFillDepthPageRenderer _skiaCutFillDepthPageRenderer;
        readonly PDFSurfacePageRenderer _skiaSurfacePageRenderer;
        readonly PDFFloorplanRenderer _skiaFloorplanPageRenderer;
        readonly PDFDistanceRenderer _skiaP2PPageRenderer;
        readonly PDFPageRenderer _skiaBlankPageRenderer;
       
        /// <summary>
        /// When true, RenderPage skips GPU surface image generation, so surface and cut/fill/depth
        /// pages show only their header, footer and volume data.
        /// </summary>
        public bool InPreviewMode { get; set; }

        public override string MimeType => "application/pdf";
        public override string FileExtension => ".pdf";

        /// <summary>
        /// Builds the theme first and then the renderers that depend on it, with each page renderer
        /// wrapping the shape renderer it draws through.
        /// </summary>
        public PdfExporter(IFileSystem fileSystem,
            IDateTimeService dateTimeService,
            IMeasurementResultHandler resultHandler,
            IGpuImageService gpuImageService,
            bool inPreviewMode = false) : base(fileSystem)
        {
            InPreviewMode = inPreviewMode;
            
            _dateTimeService = dateTimeService;
            _gpuImageService = gpuImageService;
            _resultHandler = resultHandler;

            // The black-and-white choice is read once here, so a later change to that setting only
            // affects exporters created after it.
            _skiaTheme = ConfigurePDFSettings.ShowInBlackAndWhite ? new ExportBWPDFSkiaTheme() : new ExportPDFSkiaTheme();
            // The theme gets the same preview flag as the exporter, but later changes to
            // InPreviewMode are not passed on to the theme.
            _skiaTheme.InPreviewMode = inPreviewMode;
          
            // Shape renderers are created before the page renderers that take them as constructor
            // arguments.
            _skiaRenderer = new OpenCloseShapeRenderer(_skiaTheme);
            _skiaPageRenderer = new PDFMeasurementPageRenderer(_skiaRenderer, _skiaTheme);
            _skiaPageLengthsRenderer = new PDFEdgeLengthsPageRenderer(_skiaTheme);
            _skiaBlankPageRenderer = new PDFPageRenderer(_skiaTheme);
            _skiaCutFillDepthPageRenderer = new PDFCutFillDepthPageRenderer(_skiaTheme);
            _skiaSurfacePageRenderer = new PDFSurfacePageRenderer(_skiaTheme);
            _skiaContourRenderer = new ContourRenderer(_skiaTheme);
            _skiaContourPageRenderer = new PDFMeasurementPageRenderer(_skiaContourRenderer, _skiaTheme);
            _skiaFloorplanRenderer = new FloorPlanRenderer(_skiaTheme);
            _skiaFloorplanPageRenderer = new PDFFloorplanRenderer(_skiaFloorplanRenderer, _skiaTheme);
            _skiaP2PRenderer = new DistanceRenderer(_skiaTheme);
            _skiaP2PPageRenderer = new PDFDistanceRenderer(_skiaP2PRenderer, _skiaTheme);
        }
        
        /// <summary>
        /// Disposes every renderer and then the shared theme they all reference, and finally the
        /// base exporter's resources.
        /// </summary>
        public override void Dispose()
        {
            _skiaRenderer?.Dispose();
            _skiaPageRenderer?.Dispose();
            _skiaPageLengthsRenderer?.Dispose();
            _skiaBlankPageRenderer?.Dispose();
            _skiaCutFillDepthPageRenderer?.Dispose();
            _skiaSurfacePageRenderer?.Dispose();
            _skiaContourRenderer?.Dispose();
            _skiaContourPageRenderer?.Dispose();
            _skiaFloorplanRenderer?.Dispose();
            _skiaFloorplanPageRenderer?.Dispose();
            _skiaP2PRenderer?.Dispose();
            _skiaP2PPageRenderer?.Dispose();
            _skiaTheme?.Dispose();
            
            base.Dispose();
        }
        
        /// <summary>
        /// Checks the settings, picks a file name, then generates the PDF on a thread-pool task.
        /// Any failure there is logged rather than thrown, and it surfaces here as an
        /// ArgumentException because the output path stays empty.
        /// </summary>
        public override async Task<ExportResult> ExportAsync(ExportSettings settings)
        {
            var measurement = settings.Measurement;
            var format = settings.Format;
            var measurementName = settings.MeasurementName;

            // A measurement with no points cannot be drawn, so the export is refused before any
            // file is created.
            if (measurement.Result.Points.Count < 1)
                throw new ArgumentException("measurement must have one or more points");
            // Format is a flags value, so a request that includes PDF together with other formats
            // is still accepted.
            if (!format.HasFlag(ExportFormat.PDF))
                throw new ArgumentException($"Value {format} is not valid for {nameof(format)}");

            var completionSource = new TaskCompletionSource<bool>();
            var outputFile = string.Empty;
            // Only the folder name goes into the export result; the file name and title are passed
            // to GeneratePdf through the settings object.
            var (fileName, fileTitle, folderName) = GenerateFileName(measurementName);

            // Runs the Skia drawing on a thread-pool thread so page rendering and GPU surface
            // generation do not block the caller.
            await Task.Run(async () =>
            {
                try
                {
                    settings.FileName = fileName;
                    settings.FileTitle = fileTitle;
                    // GeneratePdf returns an empty string when it catches its own error, so
                    // outputFile stays empty on failure in both that case and the catch below.
                    outputFile = await GeneratePdf(settings);
                }
                catch (Exception ex)
                {
                    Logger.Singleton.Error(nameof(PdfExporter), $"Failed exporting {format} - {ex.Message}");
                    Logger.Singleton.LogSilentException(ex);
                }
                finally
                {
                    // Set in finally so the awaited completion source finishes whether generation
                    // succeeded or threw.
                    completionSource.SetResult(true);
                }
            });
                
            await completionSource.Task;
                
            // An empty path means generation failed or was never reached; the real cause has
            // already been logged.
            if (string.IsNullOrEmpty(outputFile))
                throw new ArgumentException($"Output file for {measurementName} is null or empty");
            
            var exportResult = CreateExportResult(measurement, folderName, outputFile);
            return exportResult;
        }

        /// <summary>
        /// Plans the pages of the document in order and numbers them from zero through a running
        /// index. Floorplan and object measurements get one self-contained page each. Every other
        /// mode gets a main drawing plus optional pages for the background, each layer, side
        /// labels, a 3D view, labelled points, contours and surfaces, each controlled by its
        /// ConfigurePDFSettings flag. On any exception the error is logged and the pages built so
        /// far are returned.
        /// </summary>
        public List<PreviewPage> GeneratePages(MeasurementResult measurement, bool hasBackground, bool hasPoi)
        {
            // calculate the number of pages to create
            var pages = new List<PreviewPage>();
            int index;

            try
            {
                // A null measurement gives an empty plan, so no pages are drawn.
                if (measurement == null) return pages;
                
                index = 0;

                // The floorplan page is used only when the prototype feature toggle is on;
                // otherwise a floorplan measurement falls through to the general page set below.
                if (FeatureToggle.FloorPlanPrototypeSupported && measurement.Mode == MeasurementMode.Floorplan)
                {
                    pages.Add(new FloorplanPreviewPage(index++)); // Floorplan page does its own layer stuff
                }
                else if (measurement.Mode == MeasurementMode.Object)
                {
                    pages.Add(new DistancePreviewPage(index++)); // Object comparison page does it own layer stuff
                }
                else
                {
                    // The background page appears only when the setting allows it and the caller
                    // reports that background image data exists.
                    if (ConfigurePDFSettings.ShowBackgroundImage && hasBackground)
                        pages.Add(new BackgroundPreviewPage(index++));
                    
                    pages.Add(new MainPreviewPage(index++));
                    
                    // Visible here refers to the base layer; sub-layers carry their own Visible
                    // flags.
                    var anyVisibleLayers = measurement.Visible;
                    var any = measurement.Layers?.Count(x => x.Visible);
                    var visibleLayersCount = any ?? 0;
                    // True when at least two layers would be drawn. For example, base visible with
                    // one visible sub-layer gives true, while base hidden with one visible
                    // sub-layer gives false, since a lone layer would only repeat the main page.
                    var hasMoreThanOneLayer = anyVisibleLayers && visibleLayersCount > 0 || !anyVisibleLayers && visibleLayersCount > 1;
                    
                    // Adds one page per visible layer, base first, with the sub-layer page holding
                    // its index into Layers so RenderPage can find it later.
                    if (ConfigurePDFSettings.ShowLayersOnSeparatePages && hasMoreThanOneLayer)
                    {
                        if (measurement.Visible)
                            pages.Add(new BaseLayerPreviewPage(index++, false));
                        for (var i = 0; i < measurement.Layers?.Count; i++)
                            if (measurement.Layers[i]?.Visible ?? false)
                                pages.Add(new SubLayerPreviewPage(index++, i, false));
                    }

                    if (ConfigurePDFSettings.ShowLabels)
                    {
                        pages.Add(new LabelsPreviewPage(index++));
                    }

                    if (ConfigurePDFSettings.Show3dDrawing)
                    {
                        pages.Add(new Free3DPreviewPage(index++));
                        
                        // Repeats the per-layer pages for the 3D view; the true argument marks
                        // them as 3D pages, so RenderPage draws them from MeasurementFree3D.
                        if (ConfigurePDFSettings.ShowLayersOnSeparatePages && hasMoreThanOneLayer)
                        {
                            if (measurement.Visible)
                                pages.Add(new BaseLayerPreviewPage(index++, true));
                            for (var i = 0; i < measurement.Layers?.Count; i++)
                                if (measurement.Layers[i]?.Visible ?? false)
                                    pages.Add(new SubLayerPreviewPage(index++, i, true));
                        }

                        if (ConfigurePDFSettings.ShowLabels)
                        {
                            // This labels page lists the 3D side lengths; RenderPage picks the 3D
                            // edge strings for it from its Is3DPage flag.
                            pages.Add(new LabelsPreviewPage(index++, 0, false, true));
                        }
                    }
                    
                    // The labelled-points drawing is always followed by a page that lists the
                    // point labels, taken from the POI strings.
                    if (ConfigurePDFSettings.ShowPOIsExportDrawingPDF && hasPoi)
                    {
                        pages.Add(new POIPreviewPage(index++));
                        pages.Add(new LabelsPreviewPage(index++, 0, true, false));
                    }
                    
                    // Surface data is built only if at least one surface-based page is enabled.
                    if ((ConfigurePDFSettings.ShowSurfaceMesh || ConfigurePDFSettings.ShowCutFillReport || ConfigurePDFSettings.ShowAddedDepth) || ConfigurePDFSettings.ShowContours)
                    {

                        var layers = measurement?.GetSurfaces();
                        // Surface pages require at least one surface that has triangle points;
                        // without them no contour, surface or cut/fill/depth page is added.
                        if (layers?.Any(x => x.TrianglePoints?.Any() == true) == true)
                        {
                            // Area and volume are computed once here and then shared by every
                            // surface-based page added below.
                            var surface = BravodexResultGLModelData.Create(SurfaceMesh.SurfaceModel.RenderMode.Normal, layers);
                            var totalArea = surface.SurfaceArea;
                            var volume = surface.CalculateVolume();

                            if (ConfigurePDFSettings.ShowContours && measurement.Result!=null)
                            {
                                
                                // GetContours also reports the lowest Z, which the contour page
                                // receives along with the contours; an empty or null contour list
                                // adds no page.
                                var contourLayers = measurement.GetContours(out var minimumZ);
                                if(contourLayers?.Count > 0)
                                    pages.Add(new ContourPreviewPage(index++, contourLayers, totalArea, volume, minimumZ));
                            }
                            
                            if (ConfigurePDFSettings.ShowSurfaceMesh)
                                pages.Add(new SurfacePreviewPage(index++, layers, totalArea, volume, SurfaceModel.RenderMode.Normal));

                            // Cut/fill and depth pages share one page type and differ by the final
                            // flag and the reference level; a missing measurement level counts as
                            // 0.
                            if (ConfigurePDFSettings.ShowCutFillReport)
                                pages.Add(new CutFillDepthPreviewPage(index++, layers, totalArea, volume, measurement?.CutAndFillLevel ?? 0f, false));

                            if (ConfigurePDFSettings.ShowAddedDepth)
                                pages.Add(new CutFillDepthPreviewPage(index++, layers, totalArea, volume, measurement?.DepthLevel ?? 0f, true));

                        }
                    }
                }
                // When the document has only one page, the renderers leave out the page number in
                // the footer.
                if (pages.Count == 1) pages[0].SinglePageDocument = true;
            }
            catch (Exception ex)
            {
                // Logged without rethrowing so a failure while planning still yields a usable, if
                // shorter, list.
                Logger.Singleton.Error(nameof(ConfigurePDFSettings), "Error building export pages " + ex.Message);
                Logger.Singleton.LogSilentException(ex);
            }

            return pages;
        }
        
        /// <summary>
        /// Writes the PDF to the export folder and returns its path, or an empty string on failure.
        /// The measurement is switched to plan view while edge and POI strings are prepared and
        /// pages drawn, and the finally block restores the projection and the specific result.
        /// </summary>
        private async Task<string> GeneratePdf(ExportSettings settings)
        {
            // PDF page sizes are in points at 72 per inch; for example, 8.5 by 11 inches gives 612
            // by 792 points. The integer pixel sizes use Convert.ToInt32, which rounds to the
            // nearest value.
            var (pdfWidthInch, pdfHeightInch) = ConfigurePDFSettings.GetPaperSizeInInches();
            var pageWidth = 72f * pdfWidthInch;
            var pageHeight = 72f * pdfHeightInch;
            var width = Convert.ToInt32(pageWidth);
            var height = Convert.ToInt32(pageHeight);
            
            // RasterDpi and EncodingQuality apply to any content Skia has to rasterise or compress
            // inside the PDF.
            var metadata = new SKDocumentPdfMetadata()
            {
                Author = "Bravodex®",
                Creator = "Bravodex®",
                Producer = "Bravodex®",
                Creation = _dateTimeService.UtcNow,
                Title = settings.FileTitle,
                RasterDpi = 72,
                EncodingQuality = 90,
            };

            // The current projection is saved so the finally block can put it back after the
            // plan-view export.
            var currentProjection = settings.Measurement.Result.ProjectionMode;
            settings.Measurement.Result.ProjectionMode = ProjectionModeEnum.PlanView;
            // The specific result depends on the projection, so it is rebuilt right after the
            // switch to plan view.
            settings.Measurement.SpecificResult =
                _resultHandler.GetSpecificResult(settings.Measurement.Result, settings.Measurement.Mode);
            
            // Plan-view side strings come from the main measurement and 3D ones from the separate
            // free-3D measurement; a null measurement yields an empty list.
            var edgesPlanView = GeneratePdfEdgeStrings(settings.Measurement);
            var edges3DView = GeneratePdfEdgeStrings(settings.MeasurementFree3D);
            // POI strings are built before planning the pages because whether any exist decides if
            // the labelled-points pages are included.
            var poiStrings = GeneratePdfPoiStrings(settings.Measurement);
            
            var output = Path.Combine(_fileSystem.ExportPath, settings.FileName);
            try
            {
                // The hasBackground argument is true only when the setting is on and the
                // background actually has image data.
                var pages = GeneratePages(settings.Measurement, ConfigurePDFSettings.ShowBackgroundImage && settings.Background?.Data!=null, poiStrings?.Any() == true);

                // The file stream is declared before the document, so it is disposed after it and
                // stays open until the document is finished.
                using var stream = new SKFileWStream(output);
                using var document = SKDocument.CreatePdf(stream, metadata);

                // Generate the correct number of pages
                for (var i = 0; i < pages.Count; i++)
                {
                    // The condition pages.Count is read again on every pass, so a continuation
                    // page that the callback inserts at i + 1 is drawn on the next pass.
                    using var pdfCanvas = document.BeginPage(pageWidth, pageHeight);
                    // Cached theme bitmaps are cleared before each page so every page builds its
                    // images at the current settings.
                    _skiaTheme.DisposeBitmaps();
                    await RenderPage(pages[i],pdfCanvas, new SKImageInfo(width, height), settings, edges3DView, edgesPlanView, poiStrings, (page) =>
                    {
                        // Inserts the continuation page right after the current one and shifts
                        // every later page number by one. For example, with a main page at 0,
                        // labels at 1 and POI at 2, an overflowing labels page puts its
                        // continuation at 2 and moves the POI page to 3.
                        pages.Insert(i+1, page);
                        for (var ii = i + 2; ii < pages.Count; ii++) pages[ii].PageNumber++;
                    });
                }

                // Close finalises the PDF structure; without it the written file is not a complete
                // document.
                document.Close();
            }
            catch (Exception ex)
            {
                // An empty path tells ExportAsync the export failed.
                output = string.Empty;
                Logger.Singleton.Error(nameof(ExportService), "Error exporting PDF");
                Logger.Singleton.LogException(ex);
            }
            finally
            {
                // Runs even after a failure so the caller's measurement returns to the projection
                // it had before the export.
                if (settings.Measurement?.Result != null)
                {
                    // When the projection is unchanged, for example when it was already plan view,
                    // the points are recalculated explicitly instead of being reset through the
                    // projection.
                    if (settings.Measurement.Result.ProjectionMode != currentProjection)
                        settings.Measurement.Result.ProjectionMode = currentProjection;
                    else
                        settings.Measurement.Result.CalculatePoints();

                    // Rebuilt so the specific result matches the restored projection.
                    settings.Measurement.SpecificResult =
                        _resultHandler.GetSpecificResult(settings.Measurement.Result, settings.Measurement.Mode);
                }
            }

            return output;
        }
        
        /// <summary>
        /// Draws one planned page. It first pushes the shared per-page values (names, timestamp,
        /// page number, size, drawing data, banner and scale marker heights) into every renderer,
        /// then uses the page type to adjust the theme and call the matching canvas drawing
        /// extension. Global or measurement state that a case changes, such as layer visibility or
        /// the distance projection option, is put back before the method returns.
        /// </summary>
        public async Task RenderPage(PreviewPage page, SKCanvas canvas, SKImageInfo info, ExportSettings settings, List<string> edges3DView, List<string> edgesPlanView, List<string> poiStrings, Action<PreviewPage> onPageAdded)
        {
            var width = info.Width;
            var height = info.Height;
            // 3D pages draw from the separate free-3D measurement and 3D canvas drawing data; all
            // other pages use the main ones.
            var measurement = page.Is3DPage ? settings.MeasurementFree3D : settings.Measurement;
            // Captured before the switch so the base-layer page can hide exactly these layers and
            // then show them again.
            var visibleSubLayers = measurement.Layers
                .Where(layer => layer.Visible)
                .ToList();
            
            var currentDrawingData = page.Is3DPage ? settings.CanvasDrawing3D : settings.CanvasDrawing;
            // Floorplan data is passed on only for the floorplan page; other pages clear it from
            // the floorplan renderer.
            var currentFloorplan = page is FloorplanPreviewPage ? settings.FloorPlan : null;
            var folderExport = currentDrawingData == null;
            
            // Object measurements draw distances with the gradient projection. The global option
            // is saved here and restored at the end of the method so settings outside the export
            // are left unchanged.
            var origP2PView = MeasurementModeOptionSettings.MMO_Distance_Projection;
            if (measurement.Mode == MeasurementMode.Object)
                MeasurementModeOptionSettings.MMO_Distance_Projection = MeasurementModeOptionSettings.DistanceProjectionGradient;
            
            // The folder named "Default" gets no project name in the header.
            var projectName = settings.FolderName != "Default" ? settings.FolderName : null;
            var background = ConfigurePDFSettings.ShowBackgroundImage ? settings.Background : null;
            var viewInformation = settings.ViewInformation;
            // A null translation leaves the drawing in its default position; otherwise the current
            // camera offset is applied, so the page matches the on-screen view.
            var translation = ConfigurePDFSettings.CenterOnPage ? null : settings.CurrentCameraTranslation;
            
            // Every renderer is reconfigured on every page because they are long-lived and share
            // state; values left over from the previous page would otherwise carry into this one.
            _skiaRenderer.IsExporting=true;
            _skiaRenderer.MeasurementInProgress=true;
            _skiaRenderer.ImageInfo=new SKImageInfo(width, height);
            _skiaRenderer.ShowEdgeSideLabels = ConfigurePDFSettings.ShowLabels;

            _skiaContourRenderer.IsExporting=true;
            _skiaContourRenderer.MeasurementInProgress=true;
            _skiaContourRenderer.ImageInfo=new SKImageInfo(width, height);
            
            _skiaFloorplanRenderer.IsExporting=true;
            _skiaFloorplanRenderer.ImageInfo=new SKImageInfo(width, height);

            _skiaP2PRenderer.IsExporting=true;
            _skiaP2PRenderer.ImageInfo=new SKImageInfo(width, height);
            
            _skiaPageRenderer.IsExporting = true;
            _skiaPageRenderer.MeasurementInProgress = true;
            _skiaPageRenderer.ImageInfo = new SKImageInfo(width, height);
            // The background is cleared by default and set again only by the background page.
            _skiaPageRenderer.SetBackgroundImage(null);
            _skiaPageRenderer.ProjectName = projectName;
            _skiaPageRenderer.MeasurementName = settings.MeasurementName;
            _skiaPageRenderer.LayerName = null;
            _skiaPageRenderer.Created = measurement.Result.UtcTime;
            // PageNumber is zero-based, so page 0 prints as 1; a single-page document prints no
            // number.
            _skiaPageRenderer.PageNumber = page.SinglePageDocument ? null : page.PageNumber+1;
            _skiaPageRenderer.GridSize = null;
            // A scaled grid and scale marker only make sense for projected views, so both are
            // turned off when the measurement is in free 3D.
            _skiaPageRenderer.ShowScaledGrid = ConfigurePDFSettings.ShowGrid && measurement.Result.ProjectionMode != ProjectionModeEnum.Free3D;
            _skiaPageRenderer.ShowScaleMarker = measurement.Result.ProjectionMode != ProjectionModeEnum.Free3D;

            _skiaContourPageRenderer.IsExporting = true;
            _skiaContourPageRenderer.MeasurementInProgress = true;
            _skiaContourPageRenderer.ImageInfo = new SKImageInfo(width, height);
            _skiaContourPageRenderer.SetBackgroundImage(null);
            _skiaContourPageRenderer.ProjectName = projectName;
            _skiaContourPageRenderer.MeasurementName = settings.MeasurementName;
            _skiaContourPageRenderer.LayerName = null;
            _skiaContourPageRenderer.Created = measurement.Result.UtcTime;
            _skiaContourPageRenderer.PageNumber = page.SinglePageDocument ? null : page.PageNumber+1;
            _skiaContourPageRenderer.GridSize = null;
            _skiaContourPageRenderer.ShowScaledGrid = ConfigurePDFSettings.ShowGrid;
            _skiaContourPageRenderer.ShowScaleMarker = true;

            _skiaFloorplanPageRenderer.IsExporting=true;
            _skiaFloorplanPageRenderer.MeasurementInProgress=true;
            _skiaFloorplanPageRenderer.ImageInfo=new SKImageInfo(width, height);
            _skiaFloorplanPageRenderer.ProjectName = projectName;
            _skiaFloorplanPageRenderer.MeasurementName = settings.MeasurementName;
            _skiaFloorplanPageRenderer.LayerName = null;
            _skiaFloorplanPageRenderer.Created = measurement.Result.UtcTime;
            _skiaFloorplanPageRenderer.PageNumber = page.SinglePageDocument ? null : page.PageNumber+1;
            _skiaFloorplanPageRenderer.GridSize = null;
            _skiaFloorplanPageRenderer.ShowScaledGrid = ConfigurePDFSettings.ShowGrid;
            _skiaFloorplanPageRenderer.ShowScaleMarker = true;

            _skiaP2PPageRenderer.IsExporting=true;
            _skiaP2PPageRenderer.MeasurementInProgress=true;
            _skiaP2PPageRenderer.ImageInfo=new SKImageInfo(width, height);
            _skiaP2PPageRenderer.ProjectName = projectName;
            _skiaP2PPageRenderer.MeasurementName = settings.MeasurementName;
            _skiaP2PPageRenderer.LayerName = null;
            _skiaP2PPageRenderer.Created = measurement.Result.UtcTime;
            _skiaP2PPageRenderer.PageNumber = page.SinglePageDocument ? null : page.PageNumber+1;
            _skiaP2PPageRenderer.GridSize = null;
            _skiaP2PPageRenderer.ShowScaledGrid = ConfigurePDFSettings.ShowGrid;
            _skiaP2PPageRenderer.ShowScaleMarker = true;
            
            _skiaCutFillDepthPageRenderer.IsExporting=true;
            _skiaCutFillDepthPageRenderer.MeasurementInProgress=true;
            _skiaCutFillDepthPageRenderer.ImageInfo=new SKImageInfo(width, height);
            _skiaCutFillDepthPageRenderer.ProjectName = projectName;
            _skiaCutFillDepthPageRenderer.MeasurementName = settings.MeasurementName;
            _skiaCutFillDepthPageRenderer.LayerName = null;
            _skiaCutFillDepthPageRenderer.Created = measurement.Result.UtcTime;
            _skiaCutFillDepthPageRenderer.PageNumber = page.SinglePageDocument ? null : page.PageNumber+1;
            _skiaCutFillDepthPageRenderer.GridSize = null;
            // Surface-based pages show area and volume headers and an image instead of a grid or
            // scale marker.
            _skiaCutFillDepthPageRenderer.ShowScaledGrid = false;
            _skiaCutFillDepthPageRenderer.ShowScaleMarker = false;
            
            _skiaSurfacePageRenderer.IsExporting=true;
            _skiaSurfacePageRenderer.MeasurementInProgress=true;
            _skiaSurfacePageRenderer.ImageInfo=new SKImageInfo(width, height);
            _skiaSurfacePageRenderer.ProjectName = projectName;
            _skiaSurfacePageRenderer.MeasurementName = settings.MeasurementName;
            _skiaSurfacePageRenderer.LayerName = null;
            _skiaSurfacePageRenderer.Created = measurement.Result.UtcTime;
            _skiaSurfacePageRenderer.PageNumber = page.SinglePageDocument ? null : page.PageNumber+1;
            _skiaSurfacePageRenderer.GridSize = null;
            _skiaSurfacePageRenderer.ShowScaledGrid = false;
            _skiaSurfacePageRenderer.ShowScaleMarker = false;

            _skiaPageLengthsRenderer.ProjectName = projectName;
            _skiaPageLengthsRenderer.MeasurementName = settings.MeasurementName;
            _skiaPageLengthsRenderer.PageNumber = page.SinglePageDocument ? null : page.PageNumber+1;
            _skiaPageLengthsRenderer.Created = measurement.Result.UtcTime;

            _skiaBlankPageRenderer.ProjectName = projectName;
            _skiaBlankPageRenderer.FileName = settings.FileName;
            _skiaBlankPageRenderer.MeasurementName = settings.MeasurementName;
            _skiaBlankPageRenderer.PageNumber = page.SinglePageDocument ? null : page.PageNumber+1;
            _skiaBlankPageRenderer.Created = measurement.Result.UtcTime;

            // All page renderers, and the floorplan and distance shape renderers, get the same
            // drawing data for this page, including null for a folder export.
            _skiaPageRenderer.OnDrawingDataChanged(currentDrawingData);
            _skiaPageLengthsRenderer.OnDrawingDataChanged(currentDrawingData);
            _skiaBlankPageRenderer.OnDrawingDataChanged(currentDrawingData);
            _skiaContourPageRenderer.OnDrawingDataChanged(currentDrawingData);
            _skiaFloorplanRenderer.OnDrawingDataChanged(currentDrawingData);
            _skiaP2PRenderer.OnDrawingDataChanged(currentDrawingData);
            _skiaCutFillDepthPageRenderer.OnDrawingDataChanged(currentDrawingData);
            _skiaSurfacePageRenderer.OnDrawingDataChanged(currentDrawingData);
            
            _skiaFloorplanRenderer.OnFloorPlanChanged(currentFloorplan);

            // Floorplan measurements also restore the floorplan renderer's saved layout before
            // drawing.
            if (measurement.Mode == MeasurementMode.Floorplan)
                _skiaFloorplanRenderer.RestoreFromBundle(measurement.FloorplanInformation);
            
            // Banner and scale marker heights are set as metric sizes and turned into pixels for
            // this canvas's actual clip bounds.
            var bannerHeight = ConfigurePDFSettings.GetMetricSizeInPixels(ConfigurePDFSettings.BannerHeightInMeters, (canvas.DeviceClipBounds.Width, canvas.DeviceClipBounds.Height));
            var scaleMarkerHeight = ConfigurePDFSettings.GetMetricSizeInPixels(ConfigurePDFSettings.ScaleMarkerHeightInMeters, (canvas.DeviceClipBounds.Width, canvas.DeviceClipBounds.Height));
            
            _skiaPageRenderer.ScaleMarkerHeight = scaleMarkerHeight;
            _skiaContourPageRenderer.ScaleMarkerHeight = scaleMarkerHeight;
            _skiaFloorplanPageRenderer.ScaleMarkerHeight = scaleMarkerHeight;
            _skiaP2PPageRenderer.ScaleMarkerHeight = scaleMarkerHeight;
            
            _skiaPageRenderer.BannerHeight = bannerHeight;
            _skiaPageLengthsRenderer.BannerHeight = bannerHeight;
            _skiaBlankPageRenderer.BannerHeight = bannerHeight;
            _skiaContourPageRenderer.BannerHeight = bannerHeight;
            _skiaFloorplanPageRenderer.BannerHeight = bannerHeight;
            _skiaP2PPageRenderer.BannerHeight = bannerHeight;
            _skiaCutFillDepthPageRenderer.BannerHeight = bannerHeight;
            _skiaSurfacePageRenderer.BannerHeight = bannerHeight;
            
            // Each case sets the theme flags it relies on, because the shared theme keeps whatever
            // the previous page set.
            switch (page)
            {
                case MainPreviewPage:
                case Free3DPreviewPage:
                case POIPreviewPage:
                    // drawings with background and measurement
                     _skiaTheme.RenderGrid = page.Is3DPage;
                     // Grid rendering in the theme is turned on only for the 3D page, and POI
                     // labels only for the labelled-points page.
                     _skiaTheme.ShowPOILabels = page is POIPreviewPage;
                     _skiaTheme.SetDisplayMissingMeasurement(true);
                     _skiaTheme.SetThemeFixedScaleValues((canvas.DeviceClipBounds.Width,canvas.DeviceClipBounds.Height));
                     _skiaTheme.OnFontSizesChanged();
                     _skiaPageRenderer.HeaderSuffix = page is POIPreviewPage ? Localisation.Export_Measurement_Pdf_Labelled_Points :  page.Is3DPage ? Localisation.Export_Measurement_Pdf_3D_Suffix : Localisation.Export_Measurement_Pdf_Plan_Suffix;
                     SetScaledGridValues(measurement, canvas, _skiaPageRenderer, page);
                     // The scale amount turns page width into the drawing scale; the free-3D page
                     // passes 0 instead of a scaled width.
                     var scaleAmount = ConfigurePDFSettings.GetPdfSkiaScaleAmount(measurement, page);
                     
                     canvas.DrawResultWithTranspose(_skiaPageRenderer, settings.FileName, measurement, width, height, currentDrawingData, viewInformation, page is not Free3DPreviewPage ? width * scaleAmount : 0, translation);
                    break;
                case ContourPreviewPage contourPage:
                    // contour drawings (not plan view)
                    _skiaTheme.SetDisplayMissingMeasurement(true);
                    _skiaTheme.SetThemeFixedScaleValues((canvas.DeviceClipBounds.Width,canvas.DeviceClipBounds.Height));
                    _skiaTheme.OnFontSizesChanged();
                    // Only the contour page renderer gets the background image among the
                    // surface-based pages.
                    _skiaContourPageRenderer.SetBackgroundImage(background);
                    _skiaContourPageRenderer.SetAreaAndVolumeHeader(contourPage.SurfaceArea, contourPage.SurfaceVolume);
                    _skiaContourPageRenderer.HeaderSuffix = Localisation.Export_Measurement_Pdf_Contour_Suffix;
                    // The contour shape renderer takes its contour lines from the page built in
                    // GeneratePages, and both renderers rebuild their theming afterwards.
                    _skiaContourRenderer.SetContours(contourPage);
                    _skiaContourRenderer.RebuildTheming();
                    _skiaContourPageRenderer.RebuildTheming();
                    SetScaledGridValues(measurement, canvas, _skiaContourPageRenderer, page);
                    scaleAmount = ConfigurePDFSettings.GetPdfSkiaScaleAmount(measurement, page);
                    canvas.DrawResultWithTranspose(_skiaContourPageRenderer, settings.FileName, measurement, width, height, currentDrawingData, viewInformation, width * scaleAmount, translation);
                    break;
                case CutFillDepthPreviewPage cutFillDepthPage:
                    // The page is told the current orientation before any of its ratios or surface
                    // model are read.
                    cutFillDepthPage.SetOrientation(settings.SurfaceOrientation);
                    
                    // cut and fill and depth drawings (not plan view)
                    _skiaTheme.SetDisplayMissingMeasurement(false);
                    _skiaTheme.SetThemeFixedScaleValues((canvas.DeviceClipBounds.Width,canvas.DeviceClipBounds.Height));
                    _skiaTheme.OnFontSizesChanged();
                    _skiaCutFillDepthPageRenderer.SetAreaAndVolumeHeader(cutFillDepthPage.SurfaceArea, cutFillDepthPage.SurfaceVolume);
                    // ClearOnRender is turned off so the page renderer does not clear the canvas
                    // when it draws.
                    _skiaCutFillDepthPageRenderer.ClearOnRender = false;
                    _skiaCutFillDepthPageRenderer.RebuildTheming();
                    _skiaCutFillDepthPageRenderer.IsDepth = cutFillDepthPage.IsDepth;
                    _skiaCutFillDepthPageRenderer.HeaderSuffix = cutFillDepthPage.IsDepth ? Localisation.Export_Measurement_Pdf_Depth_Suffix : Localisation.Export_Measurement_Pdf_CutFill_Suffix;
                    _skiaCutFillDepthPageRenderer.SetVolumeData(cutFillDepthPage);
                    SKBitmap surfaceBitmap = null;
                    
                    // In preview mode no GPU surface image is generated, and the page is drawn
                    // with its headers and volume data only.
                    if (!InPreviewMode)
                    {
                        var maxImageSize = ConfigurePDFSettings.MaxSurfacePortraitImageSizeInMeters;
                        // The image size in meters is turned into pixels at 72 per inch using
                        // 39.3701 inches per meter; for example, 0.2 meters gives 0.2 × 39.3701 ×
                        // 72 ≈ 566.9, cast down to 566.
                        var imageSettings = new GpuImageServiceOptions()
                        {
                            Width = (int)(72f * maxImageSize.Width * 39.3701f),
                            Height = (int)(72f * maxImageSize.Height * 39.3701f),
                            Orientation = settings.SurfaceOrientation,
                            Mode = cutFillDepthPage.SurfaceModel.Mode,
                        };
                        _skiaCutFillDepthPageRenderer.ImageWidthRatio = cutFillDepthPage.WidthPercentage;
                        _skiaCutFillDepthPageRenderer.ImageHeightRatio = cutFillDepthPage.HeightPercentage;
                        // The image fills the fraction of the page given by the page's width and
                        // height ratios, which are set just before it is passed to the renderer.
                        surfaceBitmap = await _gpuImageService.GenerateSurface(cutFillDepthPage.SurfaceModel, imageSettings, default);
                        _skiaCutFillDepthPageRenderer.SetSurfaceImage(surfaceBitmap);
                    }
                    canvas.DrawPDFHeaderAndFooter(_skiaCutFillDepthPageRenderer, width, height);
                    // The bitmap is disposed right after drawing because the PDF page has already
                    // used it.
                    surfaceBitmap?.Dispose();
                    surfaceBitmap = null;
                    break;
                case SurfacePreviewPage surfacePage:
                    // Follows the same steps as the cut/fill/depth page, but without volume data
                    // or a depth flag.
                    surfacePage.SetOrientation(settings.SurfaceOrientation);
                    
                    // surface volume drawing (not plan view)
                    _skiaTheme.SetDisplayMissingMeasurement(false);
                    _skiaTheme.SetThemeFixedScaleValues((canvas.DeviceClipBounds.Width,canvas.DeviceClipBounds.Height));
                    _skiaTheme.OnFontSizesChanged();
                    _skiaSurfacePageRenderer.SetAreaAndVolumeHeader(surfacePage.SurfaceArea, surfacePage.SurfaceVolume);
                    _skiaSurfacePageRenderer.ClearOnRender = false;
                    _skiaSurfacePageRenderer.RebuildTheming();
                        
                    _skiaSurfacePageRenderer.HeaderSuffix = Localisation.Export_Measurement_Pdf_Surface_Suffix;
                    SKBitmap volumeBitmap = null;
                    
                    if (!InPreviewMode)
                    {
                        var maxImageSize = ConfigurePDFSettings.MaxSurfacePortraitImageSizeInMeters;
                        var imageSettings = new GpuImageServiceOptions()
                        {
                            Width = (int)(72f * maxImageSize.Width * 39.3701f),
                            Height = (int)(72f * maxImageSize.Height * 39.3701f),
                            Orientation = settings.SurfaceOrientation,
                            Mode = surfacePage.SurfaceModel.Mode,
                        };
                        _skiaSurfacePageRenderer.ImageWidthRatio = surfacePage.WidthPercentage;
                        _skiaSurfacePageRenderer.ImageHeightRatio = surfacePage.HeightPercentage;
                        volumeBitmap = await _gpuImageService.GenerateSurface(surfacePage.SurfaceModel, imageSettings, default);
                        _skiaSurfacePageRenderer.SetSurfaceImage(volumeBitmap);
                    }
                    canvas.DrawPDFHeaderAndFooter(_skiaSurfacePageRenderer, width, height);
                    volumeBitmap?.Dispose();
                    volumeBitmap = null;
                    break;
                case BackgroundPreviewPage:
                    // background page
                    _skiaTheme.RenderGrid = page.Is3DPage;
                    _skiaTheme.ShowPOILabels = false;
                    _skiaTheme.SetDisplayMissingMeasurement(true);
                    _skiaTheme.SetThemeFixedScaleValues((canvas.DeviceClipBounds.Width,canvas.DeviceClipBounds.Height));
                    _skiaRenderer.RebuildTheming();
                    // Only this page sets the background image on the shape page renderer, since
                    // it was cleared for every page above.
                    _skiaPageRenderer.SetBackgroundImage(background);
                    _skiaPageRenderer.RebuildTheming();
                    SetScaledGridValues(measurement, canvas, _skiaPageRenderer, page);
                    scaleAmount = ConfigurePDFSettings.GetPdfSkiaScaleAmount(measurement, page);
                    canvas.DrawResultWithTranspose(_skiaPageRenderer, settings.FileName, measurement, width, height, currentDrawingData, viewInformation, width * scaleAmount, translation);
                    break;
                case BaseLayerPreviewPage:
                {
                    // Base layer (plan view or 3D view)
                    var baseLayerName = string.IsNullOrEmpty(measurement.Name) ? Localisation.Measurement_Layer_Base_Layer_Name_Default : measurement.Name;
                    // ResetProjection is set so the layer is drawn from a fresh projection rather
                    // than the current view.
                    var baseLayerDrawingData = new SkiaDrawingEventArgs() { FileName = baseLayerName, Measurement = measurement, ResetProjection = true };
                    
                    _skiaTheme.RenderGrid = page.Is3DPage;
                    _skiaTheme.ShowPOILabels = false;
                    _skiaTheme.SetDisplayMissingMeasurement(true);
                    _skiaTheme.SetThemeFixedScaleValues((canvas.DeviceClipBounds.Width,canvas.DeviceClipBounds.Height));
                    _skiaRenderer.RebuildTheming();
                    SetScaledGridValues(measurement, canvas, _skiaPageRenderer, page);
                    
                    _skiaPageRenderer.LayerName = measurement.Name;
                    _skiaPageRenderer.HeaderSuffix = page.Is3DPage ? Localisation.Export_Measurement_Pdf_3D_Suffix : Localisation.Export_Measurement_Pdf_Plan_Suffix;

                    // Sub-layers are hidden while drawing so only the base layer appears, then
                    // shown again. This changes the caller's measurement for the length of the
                    // draw.
                    foreach (var layer in visibleSubLayers)
                        layer.Visible = false;
                    scaleAmount = ConfigurePDFSettings.GetPdfSkiaScaleAmount(measurement, page);
                    // No translation is passed, so layer pages always use the default placement
                    // even when the main page follows the camera.
                    canvas.DrawResultWithTranspose(_skiaPageRenderer, string.Empty, measurement, width, height, baseLayerDrawingData, viewInformation, width * scaleAmount);
                    foreach (var layer in visibleSubLayers)
                        layer.Visible = true;
                    break;
                }
                case SubLayerPreviewPage subLayerPage:
                {
                    // Base layer hidden (plan view or 3D view)
                    var baseVisible = measurement.Visible;
                    // The base layer is hidden for this draw and its previous visibility is
                    // restored after it.
                    measurement.Visible = false;
                    
                    // Then Subsequent visible sub layers
                    var subLayer = measurement.Layers[subLayerPage.Layer];
                    
                    // Unnamed sub-layers are numbered from 1, so index 0 shows as layer 1.
                    var subLayerName = string.IsNullOrEmpty(subLayer.Name) ? string.Format(Localisation.Measurement_Layer_Sub_Layer_Name_Default, subLayerPage.Layer + 1) : subLayer.Name;
                    // The chosen sub-layer is wrapped in its own MeasurementResult and passed as
                    // drawing data.
                    var layerDrawingData = new SkiaDrawingEventArgs() { FileName = subLayerName, Measurement = new MeasurementResult(subLayer), ResetProjection = true };
                    
                    _skiaTheme.RenderGrid = page.Is3DPage;
                    _skiaTheme.ShowPOILabels = false;
                    _skiaTheme.SetDisplayMissingMeasurement(true);
                    _skiaTheme.SetThemeFixedScaleValues((canvas.DeviceClipBounds.Width,canvas.DeviceClipBounds.Height));
                    _skiaRenderer.RebuildTheming();
                    _skiaPageRenderer.RebuildTheming();
                    SetScaledGridValues(measurement, canvas, _skiaPageRenderer, page);
                    
                    _skiaPageRenderer.LayerName = subLayerName;
                    _skiaPageRenderer.HeaderSuffix = page.Is3DPage ? Localisation.Export_Measurement_Pdf_3D_Suffix : Localisation.Export_Measurement_Pdf_Plan_Suffix;
                    scaleAmount = ConfigurePDFSettings.GetPdfSkiaScaleAmount(measurement, page);
                    canvas.DrawResultWithTranspose(_skiaPageRenderer, string.Empty, measurement, width, height, layerDrawingData, viewInformation, width * scaleAmount);
                    measurement.Visible = baseVisible;
                    break;
                }
                case LabelsPreviewPage labelsPage:
                {
                    // drawings of side labels (not plan view)
                    _skiaTheme.SetDisplayMissingMeasurement(false);
                    // The renderer is put into POI or side-length mode, and the header starts as
                    // the labelled-points title.
                    _skiaPageLengthsRenderer.SetMode(labelsPage.IsPoi);
                    _skiaPageLengthsRenderer.HeaderSuffix = Localisation.Export_Measurement_Pdf_Labelled_Points;
                    // Side-length pages get an upper-case header such as the plan or 3D suffix, "
                    // : ", then the sides title.
                    if (!labelsPage.IsPoi)
                    {
                        var preSuffix = Localisation.Export_Measurement_Pdf_Plan_Suffix;
                        if (labelsPage.Is3DPage)
                            preSuffix = Localisation.Export_Measurement_Pdf_3D_Suffix;
                        _skiaPageLengthsRenderer.HeaderSuffix = string.Join(" : ", preSuffix.Trim().ToUpper(), Localisation.Export_Measurement_Pdf_Sides.Trim().ToUpper());
                    }
                    var labelIndex = labelsPage.LabelIndex;
                    // The label list is chosen by page kind: POI strings, 3D sides or plan-view
                    // sides.
                    var edges = labelsPage.IsPoi ? poiStrings : labelsPage.Is3DPage ? edges3DView : edgesPlanView;
                    // The draw starts at the page's first label and returns the index of the first
                    // label that did not fit. If some remain and this page has not been drawn
                    // before, a continuation page starting there is added through the callback.
                    // HasRendered stops the same page from adding a second continuation if it is
                    // drawn again.
                    labelIndex = canvas.DrawEdgeSidesToCanvas(settings.FileName, edges, width, height, labelIndex, _skiaPageLengthsRenderer);
                    // multipage support
                    if (!labelsPage.HasRendered && labelIndex < edges.Count)
                        onPageAdded?.Invoke(new LabelsPreviewPage(labelsPage.Index, labelsPage.PageNumber+1, labelIndex, labelsPage.IsPoi, labelsPage.Is3DPage));
                    // mark page as rendered
                    labelsPage.HasRendered = true;
                    break;
                }
                case FloorplanPreviewPage:
                {
                    _skiaTheme.ShowPOILabels = false;
                    _skiaTheme.SetDisplayMissingMeasurement(true);
                    _skiaTheme.SetThemeFixedScaleValues((canvas.DeviceClipBounds.Width,canvas.DeviceClipBounds.Height));
                    _skiaFloorplanRenderer.RebuildTheming();
                    _skiaFloorplanPageRenderer.RebuildTheming();
                    SetScaledGridValues(measurement, canvas, _skiaFloorplanPageRenderer, page);
                    scaleAmount = ConfigurePDFSettings.GetPdfSkiaScaleAmount(measurement, page);
                    canvas.DrawPDFHeaderAndFooterWithTranspose(_skiaFloorplanPageRenderer, measurement, currentDrawingData, currentFloorplan, width, height, width * scaleAmount);
                    
                    break;
                }
                case DistancePreviewPage:
                {
                    _skiaTheme.ShowPOILabels = false;
                    _skiaTheme.SetDisplayMissingMeasurement(true);
                    _skiaTheme.SetThemeFixedScaleValues((canvas.DeviceClipBounds.Width,canvas.DeviceClipBounds.Height));
                    _skiaP2PRenderer.RebuildTheming();
                    _skiaP2PPageRenderer.RebuildTheming();
                    SetScaledGridValues(measurement, canvas, _skiaP2PPageRenderer, page);
                    scaleAmount = ConfigurePDFSettings.GetPdfSkiaScaleAmount(measurement, page);
                    canvas.DrawPDFHeaderAndFooterWithTranspose(_skiaP2PPageRenderer, measurement, currentDrawingData, currentFloorplan, width, height, width * scaleAmount);
                    break;
                }
            }

            // Restores the global distance projection option saved at the start of the method.
            MeasurementModeOptionSettings.MMO_Distance_Projection = origP2PView;
        }
        
        /// <summary>
        /// Works out the grid spacing in pixels and the scale marker labels for this measurement,
        /// page and canvas size, and stores them on the given page renderer.
        /// </summary>
        void SetScaledGridValues(MeasurementResult measurement, SKCanvas pdfCanvas, PDFMeasurementPageRenderer skiaRenderer, PreviewPage page)
        {
            var scale = ConfigurePDFSettings.GetAppropriateGridConfiguration(measurement, page);
            var gridSize = ConfigurePDFSettings.GetGridSizeInPixels(scale, (pdfCanvas.DeviceClipBounds.Width, pdfCanvas.DeviceClipBounds.Height), measurement, page);
            var (stringValues, value, text) = ConfigurePDFSettings.GetScaleMarkerValues(measurement, page);
            
            skiaRenderer.ScaleMarkerValues = stringValues;
            skiaRenderer.ScaleMarkerSuffix = value;
            skiaRenderer.ScaleMakerScaleText = text;
            skiaRenderer.GridSize = gridSize;
        }
        
        /// <summary>
        /// Builds the lines of the labelled-points list: a heading for each visible layer that has
        /// labelled points, then its numbered labels, then any tagged points the labels did not
        /// reach. The shared list of points already added makes sure a point appears only once
        /// across all layers. When POIs are turned off, the result is empty.
        /// </summary>
        public List<string> GeneratePdfPoiStrings(MeasurementResult measurement)
        {
            var strings = new List<string>();

            // An empty list makes GeneratePages leave out the labelled-points pages.
            if (!ConfigurePDFSettings.ShowPOIsExportDrawingPDF)
                return strings;
            
            var basePrefix = string.IsNullOrEmpty(measurement.Name) ? Localisation.Measurement_Layer_Base_Layer_Name_Default : measurement.Name;
            // Shared by every layer below and by AddOtherLabels, so a point listed under an
            // earlier layer is not listed again.
            var labelledPointsAdded = new List<BravodexPoint>();
            
            // The base layer is handled first, and only when it is visible.
            if (measurement.Visible)
            {
                var poiLabels = GetPoiLabels(measurement.Result, labelledPointsAdded);
                if (poiLabels.Any())
                {
                    strings.Add(basePrefix);
                    strings.AddRange(poiLabels);
                }
                
                // The measurement itself is passed for the base layer, and numbering of extra
                // points continues after its label count.
                AddOtherLabels(poiLabels.Count, measurement);
            }

            // Hidden sub-layers are skipped entirely; a visible layer with no labels gets no
            // heading but may still add an "other" section.
            for (var i = 0; i < measurement.Layers.Count; i++)
            {
                var layer = measurement.Layers[i];
                
                if (!layer.Visible) continue;
                
                var poiLabels = GetPoiLabels(measurement.Layers[i].Result, labelledPointsAdded);
                if (poiLabels.Any())
                {
                    // Unnamed sub-layers are numbered from 1 in the heading.
                    strings.Add(string.IsNullOrEmpty(layer.Name) ? string.Format(Localisation.Measurement_Layer_Sub_Layer_Name_Default, i+1) : layer.Name);
                    strings.AddRange(poiLabels);
                }
                
                AddOtherLabels(poiLabels.Count, layer);
            }

            return strings;
            
            // Local functions
            void AddOtherLabels(int totalPoiSoFar, MeasurementResultLayer layer)
            {
                // Lists tagged points of the layer that GetPoiLabels did not include. Numbering
                // continues after the labels already listed; for example, with 3 labels, the first
                // extra point is [4].
                if (!ConfigurePDFSettings.ShowPOIsExportDrawingPDF)
                    return;
                
                // We should list any other pois, not included in the labels, seperately...
                var labelledPoints = layer.Result.Points.Where(x => x.UserTag != null).ToList();
                // Any point with a non-null user tag counts as labelled, not only points reached
                // through the first point or lengths.
                if (labelledPoints.Count <= 0)
                    return;

                // Points already listed for this or an earlier layer are left out.
                var unlabelledPoints = labelledPoints.Where(x => !labelledPointsAdded.Contains(x)).ToList();
                if (unlabelledPoints.Count <= 0) return;

                var extraLabelCount = 0;
                
                // The section heading is added only when at least one unlisted point exists.
                strings.Add(Localisation.Export_Other_Pois);
                foreach (var point in unlabelledPoints)
                {
                    labelledPointsAdded.Add(point);
                    // Adding to the shared list first stops a later layer from listing this point
                    // again.
                    strings.Add(GetPoiString(totalPoiSoFar + extraLabelCount + 1,point));
                    extraLabelCount++;
                }
            }
        }

        /// <summary>
        /// Formats one POI line as "[n] tag - point text"; a null point gives an empty string.
        /// </summary>
        static string GetPoiString(int count, BravodexPoint point)
        {
            if (point == null) return string.Empty;
            return $"[{count}] {point.UserTag} - {SkiaLibUtils.GetPointTextForPDFPOIPage(point)}";
        }
    
        /// <summary>
        /// Builds the side-length lines for the labels pages: for each visible layer, base first, a
        /// heading and then one line per side. A visible layer gets its heading even when it has no
        /// sides. A null measurement gives an empty list.
        /// </summary>
        public List<string> GeneratePdfEdgeStrings(MeasurementResult measurement)
        {
            // The free-3D measurement may be absent, in which case there are no 3D side strings.
            if (measurement == null) return new List<string>();

            var basePrefix = string.IsNullOrEmpty(measurement.Name) ? Localisation.Measurement_Layer_Base_Layer_Name_Default : measurement.Name;
            var sides = new List<string>();
            
            // Base-layer sides are included only when the base layer is visible.
            if (measurement.Visible)
            {
                sides.Add(basePrefix);
                sides.AddRange(GetSidesText(measurement.Result));
            }
            
            for (var i = 0; i < measurement.Layers.Count; i++)
            {
                var layer = measurement.Layers[i];
                
                if (!layer.Visible) continue;
                
                // Unnamed sub-layers use the default name numbered from 1, matching the layer
                // pages.
                sides.Add(string.IsNullOrEmpty(layer.Name) ? string.Format(Localisation.Measurement_Layer_Sub_Layer_Name_Default, i+1) : layer.Name);
                sides.AddRange(GetSidesText(layer.Result));
            }
            return sides;
        }
        
        /// <summary>
        /// Collects labels for one result's tagged points in path order: the first point, then the
        /// end point of each length. Numbering starts at 1 for each result and counts only points
        /// added here; points already in the shared list are skipped. Errors are logged, and the
        /// labels gathered so far are returned.
        /// </summary>
        List<string> GetPoiLabels(BravodexResult result, List<BravodexPoint> labelledPointsAdded)
        {
            var labelledPoints = new List<string>();
            
            // Repeated here because GetPoiLabels is also reachable without going through
            // GeneratePdfPoiStrings.
            if (!ConfigurePDFSettings.ShowPOIsExportDrawingPDF)
                return labelledPoints;

            if (result != null)
            {
                // The first point is checked separately because the lengths only give the end
                // point of each segment.
                var point1 = result.GetFirstPoint();
                if (point1 != null)
                {
                    if (point1.UserTag != null)
                    {
                        // Checking the shared list keeps a point shared by two layers from being
                        // listed twice.
                        if (!labelledPointsAdded.Contains(point1))
                        {
                            labelledPointsAdded.Add(point1);
                            labelledPoints.Add(GetPoiString(labelledPoints.Count + 1, point1));
                        }
                    }
                }

                try
                {
                    // Null entries in Lengths are skipped.
                    foreach (var item in result.Lengths)
                    {
                        if(item==null) continue;
                        var point2 = item.Point;
                        if (point2 != null && point2.UserTag != null)
                            if (!labelledPointsAdded.Contains(point2))
                            {
                                labelledPointsAdded.Add(point2);
                                labelledPoints.Add(GetPoiString(labelledPoints.Count + 1, point2));
                            }
                    }
                }
                catch (Exception ex)
                {
                    // Logged rather than thrown so a bad length entry does not stop the export.
                    Logger.Singleton.Error(nameof(PdfExporter), "Error getting POI labels " + ex.Message);
                    Logger.Singleton.LogSilentException(ex);
                }
            }

            return labelledPoints;
        }
        
        /// <summary>
        /// Turns each length of a result into its side text, numbered from 1. Null lengths are
        /// skipped without using up a number. Errors are logged, and the sides gathered so far are
        /// returned.
        /// </summary>
        static List<string> GetSidesText(BravodexResult result)
        {
            var sides = new List<string>();
            if (result != null)
            {
                // z holds the start height of the current side: it begins at the result's first Z
                // and then becomes each length's end Z.
                var z = result.FirstZ;

                try
                {
                    var converter = new BravodexResultToSideConverter();

                    var sideNumber = 1;
                    foreach (var item in result.Lengths)
                    {
                        if(item==null) continue;
                        // The converter gets the start Z, the length, two flags and the side
                        // number packed into an object array; a result that is not a string is
                        // added as null.
                        sides.Add(converter.Convert(result, null,
                            new object[] { z, item, false, true, sideNumber }, null) as string);
                        sideNumber++;
                        // Moving z forward makes the next side start at this side's end height.
                        z = item.Z;
                    }
                }
                catch (Exception ex)
                {
                    // Logged rather than thrown so a failed conversion does not stop the export.
                    Logger.Singleton.Error(nameof(PdfExporter), "Error getting Side Texts " + ex.Message);
                    Logger.Singleton.LogSilentException(ex);
                }
            }

            return sides;
        }
    }
}
