/*
 * Shows an on-screen preview of the PDF for a list of measurements and, on confirmation, starts
 * the PDF export. Initialize sizes pages from the configured paper and runs GeneratePages, which
 * precomputes edge and POI label strings per measurement, switches each result to Planimetric
 * projection and collects preview pages from one PdfExporter. The view draws each page through
 * CanvasDrawPageCommand, and drawing may insert follow-on pages. Closing or exporting restores
 * each result's projection, disposes the exporter and publishes ExportLayersRebuiltMessage.
 * Exporting also publishes ExportStartMessage for PDF and pops back to the originating screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolsaVel.Core.Controls;
using SolsaVel.Core.Exporters;
using SolsaVel.Core.GarneRio;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Services.Models;
using SolsaVel.Core.Services.Models.Export;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Export.PDFPages;
using SolsaVel.Core.ViewModels.Measurement;
using BravaFen;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters.Hints;
using SkiaSharp;

namespace SolsaVel.Core.ViewModels.Export;

/// <summary>
/// Notice without a payload that the measurement results were rebuilt after the preview altered
/// them.
/// </summary>
public class ExportLayersRebuiltMessage(object sender) : MvxMessage(sender);

public class PreviewPdfViewModel : BaseViewModel<List<ExportParameters>>
{
    private readonly IMvxMessenger _messengerService;
    private readonly IFileSystem _fileSystem;
    private readonly IDateTimeService _dateTimeService;
    private readonly IGpuImageService _gpuImageService;
    private readonly IMeasurementResultHandler _resultHandler;

    private PdfExporter _pdfExporter;
    /// <summary>
    /// The three label maps are keyed by each measurement's position in Parameter; a position whose
    /// Measurement is null gets no entry.
    /// </summary>
    private readonly Dictionary<int, List<string>> _edgeLengthsPlan = new();
    private readonly Dictionary<int, List<string>> _edgeLengthsFree3D = new();
    private readonly Dictionary<int, List<string>> _poiSides = new();

    public PreviewPdfViewModel(
        IMvxNavigationService navigationService,
        IMvxMessenger messengerService,
        IFileSystem fileSystem,
        IDateTimeService dateTimeService,
        IMeasurementResultHandler resultHandler,
        IGpuImageService gpuImageService
    ) : base(navigationService)
    {
        _messengerService = messengerService;
        _fileSystem = fileSystem;
        _dateTimeService = dateTimeService;
        _gpuImageService = gpuImageService;
        _resultHandler = resultHandler;
    }

    protected override bool CloseOnRestoreFromProcessDeath => true;
    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    public MoasureObservableCollection<PreviewPage> PreviewPages
    {
        get => _previewPages;
        set => SetProperty(ref _previewPages, value);
    }

    /// <summary>
    /// Paper height divided by width. For example, a 0.210 m by 0.297 m sheet gives 0.297 / 0.210 ≈
    /// 1.414.
    /// </summary>
    public float HeightScaleFactor
    {
        get => _heightScaleFactor;
        set => SetProperty(ref _heightScaleFactor, value);
    }

    /// <summary>
    /// The setter raises a change notice on every set, even for a repeated value, so two inserts at
    /// the same index each notify the view.
    /// </summary>
    public int PageInsertedAtIndex
    {
        get => _pageInsertedAtIndex;
        set
        {
            _pageInsertedAtIndex = value;
            RaisePropertyChanged(() => PageInsertedAtIndex);
        }
    }

    public IMvxCommand<Tuple<PreviewPage, SKCanvas, SKImageInfo>> CanvasDrawPageCommand
        => _canvasDrawPageCommand ??= new MvxAsyncCommand<Tuple<PreviewPage, SKCanvas, SKImageInfo>>(t =>
            DrawPdfPreviewToCanvas(t.Item1, t.Item2, t.Item3));

    public IMvxAsyncCommand ExportCommand => _exportCommand ??= new MvxAsyncCommand(OnExport);

    public override async Task Initialize()
    {
        Title = Localisation.Preview_Pdf_Title;

        var (paperWidthMeters, paperHeightMeters) = ConfigurePDFSettings.GetPaperSizeInMeters();
        HeightScaleFactor = paperHeightMeters / paperWidthMeters;
        GeneratePages();

        await base.Initialize();
    }

    protected override Task Close()
    {
        RebuildResultToHideLayerBoundsChanges();

        return base.Close();
    }

    /// <summary>
    /// Undoes what GeneratePages did to each result. If ProjectionMode differs from
    /// OriginalProjection it is set back; when they match, for example because the result was
    /// already Planimetric, CalculatePoints(false) runs instead. In both cases SpecificResult is
    /// rebuilt. This method runs from both OnExport and Close.
    /// </summary>
    private void RebuildResultToHideLayerBoundsChanges()
    {
        if (Parameter != null)
        {
            foreach (var export in Parameter)
            {
                if (export.Measurement?.Result == null)
                    continue;
                    
                if (export.Measurement.Result.ProjectionMode != export.OriginalProjection)
                    export.Measurement.Result.ProjectionMode = export.OriginalProjection;
                else
                    export.Measurement.Result.CalculatePoints(false);
                    
                export.Measurement.SpecificResult = _resultHandler.GetSpecificResult(export.Measurement.Result, export.Measurement.Mode);
            }
        }

        _pdfExporter?.Dispose();

        _messengerService?.Publish<ExportLayersRebuiltMessage>(new ExportLayersRebuiltMessage(this));
    }

    private Task OnExport()
    {
        RebuildResultToHideLayerBoundsChanges();

        // The pop target is the first item's Sender, falling back to MeasurementModeViewModel when
        // the list is empty or that Sender is null.
        var sender = Parameter?.FirstOrDefault()?.Sender ?? typeof(MeasurementModeViewModel);
        // The whole list goes out with PDF as the format, after the results have been restored.
        _messengerService.Publish(new ExportStartMessage(this, new ExportFormatResult(ExportFormat.PDF), Parameter));

        return NavigationService.ChangePresentation(new MvxPopPresentationHint(sender, true));
    }

    private void GeneratePages()
    {
        if (Parameter == null)
            return;

        _pdfExporter = new PdfExporter(_fileSystem, _dateTimeService, _resultHandler, _gpuImageService, shouldAppendImages: true);

        for (var i = 0; i < Parameter.Count; i++)
        {
            var measurement = Parameter[i]?.Measurement;
            if (measurement == null)
                continue;
                
            // Edge and POI strings are computed before the projection switch below, so they
            // reflect the measurement as it arrived.
            _edgeLengthsFree3D.Add(i, _pdfExporter.GeneratePdfEdgeStrings(Parameter[i]?.MeasurementFree3D));
            _edgeLengthsPlan.Add(i, _pdfExporter.GeneratePdfEdgeStrings(measurement));
            _poiSides.Add(i, _pdfExporter.GeneratePdfPoiStrings(measurement));
            // OriginalProjection is saved before the switch so that
            // RebuildResultToHideLayerBoundsChanges can set it back.
            Parameter[i].OriginalProjection = measurement.Result.ProjectionMode;
            Parameter[i].Measurement.Result.ProjectionMode = ProjectionModeEnum.Planimetric;
            Parameter[i].Measurement.SpecificResult = _resultHandler.GetSpecificResult(Parameter[i].Measurement.Result, Parameter[i].Measurement.Mode);
                
            // Background pages are requested only when the setting is on and the item has
            // background data; the last argument is true when at least one POI string exists.
            var pages = _pdfExporter.GeneratePages(Parameter[i]?.Measurement, ConfigurePDFSettings.ShowBackgroundImage && Parameter[i]?.Background?.Data != null, _poiSides[i]?.Count > 0);
            if (pages?.Any() != true)
                continue;
                
            // With several measurements, each one gets a TitlePreviewPage and its pages are tagged
            // with Index i. DrawPdfPreviewToCanvas uses that index to find the matching parameters
            // and label lists.
            if (Parameter.Count > 1)
            {
                PreviewPages.Add(new TitlePreviewPage(Parameter[i]?.Name ?? measurement.Name));
                foreach (var page in pages)
                    page.Index = i;
            }
            PreviewPages.AddRange(pages);
        }
    }

    /// <summary>
    /// RenderPage may report an extra page. The callback inserts it right after the page being
    /// drawn and increments PageNumber on the following pages up to the next TitlePreviewPage. For
    /// example, with [Title A, A1, A2, Title B, B1], drawing A1 inserts at index 2, A2's number
    /// rises by one, the loop stops at Title B, and PageInsertedAtIndex becomes 2.
    /// </summary>
    private Task DrawPdfPreviewToCanvas(PreviewPage page, SKCanvas canvas, SKImageInfo info)
        => _pdfExporter.RenderPage(page, canvas, info, new ExportSettings(Parameter[page.Index]), _edgeLengthsFree3D[page.Index], _edgeLengthsPlan[page.Index], _poiSides[page.Index],
            newPage =>
            {
                var currentPageIndex = PreviewPages.IndexOf(page);
                PreviewPages.Insert(currentPageIndex + 1, newPage);
                for (int i = currentPageIndex + 2; i < PreviewPages.Count; i++)
                {
                    if (PreviewPages[i] is TitlePreviewPage)
                    {
                        break;
                    }
                    PreviewPages[i].PageNumber++;
                }
                PageInsertedAtIndex = currentPageIndex + 1;
            }
        );

    private string _title;
    private MoasureObservableCollection<PreviewPage> _previewPages = [];
    private float _heightScaleFactor = 1f;
    private int _pageInsertedAtIndex = -1;
    private IMvxCommand<Tuple<PreviewPage, SKCanvas, SKImageInfo>> _canvasDrawPageCommand;
    private IMvxAsyncCommand _exportCommand;
}
