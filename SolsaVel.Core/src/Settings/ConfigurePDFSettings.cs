/*
 * Keeps the PDF export options as persisted preferences and turns them, together with a
 * measurement's bounds and the preview page being drawn, into the numbers the renderer needs. Each
 * option property reads and writes through a nullable backing field, keyed by the property's name,
 * with a default value as the fallback. Paper size and orientation give the page size in meters or
 * inches. Scale-to-fit or the chosen fixed scale sets a drawing scale factor, which feeds the grid
 * spacing, the scale-bar labels, the "1:N" caption and conversions from paper meters to canvas
 * pixels. An analytics snapshot of every option is also built here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using SolsaVel.Core.Converters;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.ViewModels.Export.PDFPages;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.Utilities;
using BravaFen;
using ZalleVik;
using SolsaVel.Core.Strings;

namespace SolsaVel.Core.Settings;

public static class ConfigurePDFSettings
{
    static readonly EnumStringConverter _enumConverter = new EnumStringConverter();

    /// <summary>
    /// Sizes of fixed page elements measured on the printed paper, not in the drawing; they go
    /// through GetMetricSizeInPixels or paper-size arithmetic. The banner height is subtracted
    /// twice in landscape fitting, for a top and a bottom banner.
    /// </summary>
    public static readonly float BannerHeightInMeters = 0.025f;
    public static readonly float ScaleMarkerHeightInMeters = 0.002f;
    public static readonly float MeasurementLineWidthInMeters = 0.0005f;
    public static readonly float MeasurementPointSizeInMeters = 0.001f;
    public static readonly float MeasurementSelectedPointSizeInMeters = 0.002f;
    public static readonly float GridLineWidthInMeters = 0.0005f;
    public static readonly (float Width, float Height) MaxSurfacePortraitImageSizeInMeters = new(0.21f, 0.297f);  // (A4, Portrait)

    /// <summary>
    /// Defaults used when no preference has been stored under the matching property name. Enum
    /// defaults are cast to int before they reach GetPreference.
    /// </summary>
    static readonly bool _showLogoDefault = true;
    static readonly PdfExportFontPointSize _fontPointSizeDefault = PdfExportFontPointSize._14;
    static readonly PdfExportPaperSize _paperSizeDefault = PdfExportPaperSize.A4;
    static readonly bool _scaleToFitDefault = true;
    static readonly PdfExportScale _scaleDefault = PdfExportScale._5;
    static readonly PdfExportScaleType _scaleTypeDefault = PdfExportScaleType.Metric;
    static readonly bool _showLabelsDefault = true;
    static readonly bool _showGridDefault = true;
    static readonly bool _showLayersOnSeparatePagesDefault = true;
    static readonly bool _showBackgroundImageDefault = false;
    static readonly bool _showInBlackAndWhiteDefault = false;
    static readonly bool _isLandscapeDefault = false;
    static readonly bool _centerOnPageDefault = true;
    static readonly bool _show3dDrawingDefault = false;
    static readonly bool _showSurfaceMeshDefault = false;
    static readonly bool _showContoursDefault = false;
    static readonly bool _showCutFillReportDefault = false;
    static readonly bool _showAddedDepthDefault = false;

    static readonly bool _showPOIsExportDrawingPDFDefault = true;

    /// <summary>
    /// Backing fields handed to the GetPreference and SetPreference extensions; enum-typed options
    /// are held as int.
    /// </summary>
    static bool? _showLogo;
    static bool? _show3dDrawing;
    static bool? _showSurfaceMesh;
    static bool? _showContours;
    static bool? _showCutFillReport;
    static bool? _showAddedDepth;
    static bool? _showPOIsExportDrawingPDF;
    static int? _fontPointSize;
    static int? _paperSize;
    static bool? _scaleToFit;
    static int? _scale;
    static int? _scaleType;
    static bool? _showLabels;
    static bool? _showGrid;
    static bool? _showLayersOnSeparatePages;
    static bool? _showBackgroundImage;
    static bool? _showInBlackAndWhite;
    static bool? _isLandscape;
    static bool? _centerOnPage;
    static EnumStringConverter _enumStringConverter = new EnumStringConverter();

    public static bool ShowLogo
    {
        get { return _showLogo.GetPreference(nameof(ShowLogo), _showLogoDefault); }
        set { _showLogo.SetPreference(nameof(ShowLogo), value); }
    }

    /// <summary>
    /// The enum is stored by its numeric value, so renumbering PdfExportFontPointSize members would
    /// change what earlier saved preferences decode to. The same holds for PaperSize, Scale and
    /// ScaleType.
    /// </summary>
    public static PdfExportFontPointSize FontPointSize
    {
        get { return (PdfExportFontPointSize)_fontPointSize.GetPreference(nameof(FontPointSize), (int)_fontPointSizeDefault); }
        set { _fontPointSize.SetPreference(nameof(FontPointSize), (int)value); }
    }

    public static PdfExportPaperSize PaperSize
    {
        get { return (PdfExportPaperSize)_paperSize.GetPreference(nameof(PaperSize), (int)_paperSizeDefault); }
        set { _paperSize.SetPreference(nameof(PaperSize), (int)value); }
    }

    public static bool ScaleToFit
    {
        get { return _scaleToFit.GetPreference(nameof(ScaleToFit), _scaleToFitDefault); }
        set { _scaleToFit.SetPreference(nameof(ScaleToFit), value); }
    }

    public static PdfExportScale Scale
    {
        get { return (PdfExportScale)_scale.GetPreference(nameof(Scale), (int)_scaleDefault); }
        set { _scale.SetPreference(nameof(Scale), (int)value); }
    }

    public static PdfExportScaleType ScaleType
    {
        get { return (PdfExportScaleType)_scaleType.GetPreference(nameof(ScaleType), (int)_scaleTypeDefault); }
        set { _scaleType.SetPreference(nameof(ScaleType), (int)value); }
    }

    public static bool ShowLabels
    {
        get { return _showLabels.GetPreference(nameof(ShowLabels), _showLabelsDefault); }
        set { _showLabels.SetPreference(nameof(ShowLabels), value); }
    }

    public static bool ShowGrid
    {
        get { return _showGrid.GetPreference(nameof(ShowGrid), _showGridDefault); }
        set { _showGrid.SetPreference(nameof(ShowGrid), value); }
    }

    public static bool ShowLayersOnSeparatePages
    {
        get { return _showLayersOnSeparatePages.GetPreference(nameof(ShowLayersOnSeparatePages), _showLayersOnSeparatePagesDefault); }
        set { _showLayersOnSeparatePages.SetPreference(nameof(ShowLayersOnSeparatePages), value); }
    }

    public static bool ShowBackgroundImage
    {
        get { return _showBackgroundImage.GetPreference(nameof(ShowBackgroundImage), _showBackgroundImageDefault); }
        set { _showBackgroundImage.SetPreference(nameof(ShowBackgroundImage), value); }
    }

    public static bool ShowInBlackAndWhite
    {
        get { return _showInBlackAndWhite.GetPreference(nameof(ShowInBlackAndWhite), _showInBlackAndWhiteDefault); }
        set { _showInBlackAndWhite.SetPreference(nameof(ShowInBlackAndWhite), value); }
    }

    public static bool IsLandscape
    {
        get { return _isLandscape.GetPreference(nameof(IsLandscape), _isLandscapeDefault); }
        set { _isLandscape.SetPreference(nameof(IsLandscape), value); }
    }

    public static bool CenterOnPage
    {
        get { return _centerOnPage.GetPreference(nameof(CenterOnPage), _centerOnPageDefault); }
        set { _centerOnPage.SetPreference(nameof(CenterOnPage), value); }
    }

    /// <summary>
    /// Turns the selected fixed scale into a paper-per-world ratio by taking the reciprocal of its
    /// numeric value. A value of 100 would give 0.01. A zero value falls back to 1 so the division
    /// cannot fail.
    /// </summary>
    static float GetPDFScaleFactor()
    {
        return ((int)Scale != 0) ? (1.0f / (int)Scale) : 1.0f;
    }

    public static bool Show3dDrawing{
        get => _show3dDrawing.GetPreference(nameof(Show3dDrawing), _show3dDrawingDefault); 
        set => _show3dDrawing.SetPreference(nameof(Show3dDrawing), value);
    }

    public static bool ShowSurfaceMesh{
        get => _showSurfaceMesh.GetPreference(nameof(ShowSurfaceMesh), _showSurfaceMeshDefault); 
        set => _showSurfaceMesh.SetPreference(nameof(ShowSurfaceMesh), value);
    }

    public static bool ShowContours{
        get => _showContours.GetPreference(nameof(ShowContours), _showContoursDefault); 
        set => _showContours.SetPreference(nameof(ShowContours), value);
    }

    public static bool ShowCutFillReport{
        get => _showCutFillReport.GetPreference(nameof(ShowCutFillReport), _showCutFillReportDefault); 
        set => _showCutFillReport.SetPreference(nameof(ShowCutFillReport), value);
    }

    public static bool ShowAddedDepth{
        get => _showAddedDepth.GetPreference(nameof(ShowAddedDepth), _showAddedDepthDefault); 
        set => _showAddedDepth.SetPreference(nameof(ShowAddedDepth), value);
    }

    public static bool ShowPOIsExportDrawingPDF
    {
        get { return _showPOIsExportDrawingPDF.GetPreference(nameof(ShowPOIsExportDrawingPDF), _showPOIsExportDrawingPDFDefault); }
        set { _showPOIsExportDrawingPDF.SetPreference(nameof(ShowPOIsExportDrawingPDF), value); }
    }

    /// <summary>
    /// Looks up the portrait width and height of the selected sheet. Any value not listed falls
    /// back to A4. In landscape the pair is swapped, so width is always the horizontal edge as the
    /// page is laid out.
    /// </summary>
    public static (float width, float height) GetPaperSizeInMeters()
    {
        (float width, float height) size;

        switch (PaperSize)
        {
            case PdfExportPaperSize.A0:
                size = (0.841f, 1.189f); //A0
                break;
            case PdfExportPaperSize.A1:
                size = (0.594f, 0.841f); //A1
                break;
            case PdfExportPaperSize.A2:
                size = (0.42f, 0.595f); //A2
                break;
            case PdfExportPaperSize.A3:
                size = (0.297f, 0.42f); //A3
                break;
            case PdfExportPaperSize.A4:
                size = (0.21f, 0.297f); //A4
                break;
            case PdfExportPaperSize.A5:
                size = (0.148f, 0.21f); //A5
                break;
            case PdfExportPaperSize.Letter:
                size = (0.216f, 0.279f); //Letter
                break;
            case PdfExportPaperSize.Legal:
                size = (0.216f, 0.356f); //Legal
                break;
            case PdfExportPaperSize.Tabloid:
                size = (0.279f, 0.432f); //Tabloid
                break;
            case PdfExportPaperSize.LargePoster:
                size = (0.6096f, 0.9144f); //Large Poster
                break;
            case PdfExportPaperSize.ANSIC:
                size = (0.432f, 0.559f); //ANSI C
                break;
            case PdfExportPaperSize.ANSID:
                size = (0.559f, 0.864f); //ANSI D
                break;
            case PdfExportPaperSize.ANSIE:
                size = (0.864f, 1.118f); //ANSI E
                break;
            default:
                size = (0.21f, 0.297f);
                break;
        }

        return IsLandscape ? (size.height, size.width) : size;
    }

    /// <summary>
    /// Mirrors GetPaperSizeInMeters for inch-based callers, with the same A4 fallback and the same
    /// landscape swap. Keep both tables in step when a paper size is added.
    /// </summary>
    public static (float width, float height) GetPaperSizeInInches()
    {
        (float width, float height) size;

        switch (PaperSize)
        {
            case PdfExportPaperSize.A0:
                size = (33.11f, 46.81f); //A0
                break;
            case PdfExportPaperSize.A1:
                size = (23.38f, 33.11f); //A1
                break;
            case PdfExportPaperSize.A2:
                size = (16.53f, 23.38f); //A2
                break;
            case PdfExportPaperSize.A3:
                size = (11.69f, 16.54f); //A3
                break;
            case PdfExportPaperSize.A4:
                size = (8.26f, 11.69f); //A4
                break;
            case PdfExportPaperSize.A5:
                size = (5.83f, 8.26f); //A5
                break;
            case PdfExportPaperSize.Letter:
                size = (8.50f, 11.00f); //Letter
                break;
            case PdfExportPaperSize.Legal:
                size = (8.50f, 14.00f); //Legal
                break;
            case PdfExportPaperSize.Tabloid:
                size = (11.00f, 17.00f); //Tabloid
                break;
            case PdfExportPaperSize.LargePoster:
                size = (24.00f, 36.00f); //Large Poster
                break;
            case PdfExportPaperSize.ANSIC:
                size = (17.00f, 22.00f); //ANSI C
                break;
            case PdfExportPaperSize.ANSID:
                size = (22.00f, 34.00f); //ANSI D
                break;
            case PdfExportPaperSize.ANSIE:
                size = (34.00f, 44.00f); //ANSI E
                break;
            default:
                size = (8.26f, 11.69f);
                break;
        }

        return IsLandscape ? (size.height, size.width) : size;
    }
    /// <summary>
    /// Maps a preview page to the layer index passed to the bounds and projection queries. The base
    /// layer is 0, a sub-layer page is its Layer plus 1, and any other page type is -1. Switch arms
    /// are tried in order.
    /// </summary>
    static int GetLayerForPage(PreviewPage page)
    {
        return page switch
        {
            BaseLayerPreviewPage => 0,
            SubLayerPreviewPage p => p.Layer + 1,
            _ => -1
        };
    }
    /// <summary>
    /// Works out the multiplier applied to the Skia drawing, whose coordinates are in meters. A
    /// distance page uses the larger side-view extent between start and finish points with a base
    /// of 1.5. Other pages frame the layer's plan bounds with a 2D camera sized to the paper and
    /// start from the reciprocal of the projected width. Both then scale by drawing width over
    /// paper width and by the fixed scale factor.
    /// </summary>
    public static float GetPdfSkiaScaleAmount(MeasurementResult measurement, PreviewPage page)
    {
        //  Our Skia Drawing coordinates are in meters

        var paperSize = GetPaperSizeInMeters();  //  In meters, since that's what our Skia Drawing coordinates are in

        var scale = 1.0f;
        var cameraWidth = 1.0f;

        // Side view: the orientation's first coordinate is taken as horizontal and the second as
        // vertical, and the longer one sets the width to fit.
        if (page is DistancePreviewPage)
        {
            var orientation = measurement.Result.GetBravodexOrientation(measurement.Result.StartPoint, measurement.Result.FinishPoint, BravodexOrientationView.SideView);
            float yDistance = (float)Math.Abs(orientation.Point2.XYZ[1] - orientation.Point1.XYZ[1]); // Height
            float xDistance = (float)Math.Abs(orientation.Point2.XYZ[0] - orientation.Point1.XYZ[0]); // Width
            float max = MathF.Max(yDistance, xDistance);
            cameraWidth = max;
            scale = 1.5f;
        }
        else
        {
            int layer = GetLayerForPage(page);
            var data = measurement.Result.GetPlanBounds(MeasurementMode.MultiPath, layer);
            var center = data.Center().XYZ();
            // The box has depth 1 only so the camera has a volume to frame; plan views ignore the
            // Z extent.
            var volumeBox = new BoxF(center, new Vector3(data.Width,data.Height,1));
            var camera = new Camera2D();
            camera.SetScreenDimensions(paperSize, MathF.Min(paperSize.width, paperSize.height));
            camera.SetOrientation(center, Vector3.UnitZ);
            camera.LookAt(volumeBox);
            var width = measurement.GetProjectedWidth(layer, camera);
            cameraWidth = data.Width;

            // Projected width is a (min, max) pair in camera space, so Item2 minus Item1 is the
            // span the camera sees.
            scale = 1.0f / (float)(width.Item2 - width.Item1);
        }

        // Fit our drawing to the size of the paper

        var scaleFitMultiplier = cameraWidth / paperSize.width;

        scale *= (float)scaleFitMultiplier;

        var scaleFactorToFit = GetPDFScaleFactor();

        scale *= scaleFactorToFit;

        // Scale-to-fit and the Free3D projection mode throw away the value computed above.
        // Portrait returns 1. Landscape returns usable height over width: on A4 landscape that is
        // (0.21 − 2 × 0.025) / 0.297 ≈ 0.539, so the square drawing spans the full vertical space
        // between the banners.
        if(ScaleToFit || measurement.Result.ProjectionMode == ProjectionModeEnum.Free3D){

            if(IsLandscape){
                var width = paperSize.width;                
                var height = paperSize.height;
                height -= BannerHeightInMeters * 2;  // Account for our top and bottom banners
                scale = height / width;  // Keep it square so we pass through all of our available vertical space
            }else{
                scale = 1;
            }
        }

        return scale;
    }

    /// <summary>
    /// Gives the paper-per-world ratio that makes the measurement fit the page; GetScaleStringValue
    /// shows its reciprocal as 1:N. A distance page uses a fixed fill fraction of 1.5/2.25 ≈ 0.667
    /// over the longer side-view extent. For example, A4 portrait with a 2 m extent gives 0.21 ×
    /// 0.667 / 2 ≈ 0.07, about 1:14.3.
    /// </summary>
    static float GetPdfScaleToFitFactor(MeasurementResult measurement, PreviewPage page)
    {
        var paperSmallEdgeInMeters = GetPaperSizeInMeters();
        int layer = GetLayerForPage(page);

        var width = 1.0f;
        var sizeToFit = 1.0f;
        var paperWidth = paperSmallEdgeInMeters.width;

        if (page is DistancePreviewPage)
        {
            var orientation = measurement.Result.GetBravodexOrientation(measurement.Result.StartPoint, measurement.Result.FinishPoint, BravodexOrientationView.SideView);
            float yDistance = (float)Math.Abs(orientation.Point2.XYZ[1] - orientation.Point1.XYZ[1]); // Height
            float xDistance = (float)Math.Abs(orientation.Point2.XYZ[0] - orientation.Point1.XYZ[0]); // Width
            float max = MathF.Max(yDistance, xDistance);
            sizeToFit = 1.5f/ 2.25f;
            width = max;    
        }
        else
        {
            var data = measurement.Result.GetPlanBounds(MeasurementMode.MultiPath, layer);
            var center = data.Center().XYZ();

            // Unlike GetPdfSkiaScaleAmount, the camera frames the layer's full bounds from
            // GetBounds rather than a box built from the plan bounds. The projected span is used
            // as the fill fraction, while the plan-bounds width is the world size being fitted.
            var camera = new Camera2D();
            camera.SetScreenDimensions(paperSmallEdgeInMeters, MathF.Min(paperSmallEdgeInMeters.width, paperSmallEdgeInMeters.height));
            camera.SetOrientation(center, Vector3.UnitZ);
            var bb = measurement.Result.GetBounds(MeasurementMode.MultiPath, layer);
            camera.LookAt(bb);
            var cameraWidth = measurement.GetProjectedWidth(layer, camera);

            width = data.Width;
            sizeToFit = (float)(cameraWidth.Item2 - cameraWidth.Item1);
        }

        var value = paperWidth * sizeToFit;
        var scale = value / width;

        // Landscape shrinks the fit by usable height over width so the drawing stays clear of the
        // top and bottom banners. This matches the landscape case in GetPdfSkiaScaleAmount.
        if(IsLandscape){
            var paperLong = paperSmallEdgeInMeters.width;
            var paperShort = paperSmallEdgeInMeters.height - BannerHeightInMeters * 2;
            scale *= paperShort / paperLong;  // Account for our top and bottom banners
        }

        return scale;
    }

    /// <summary>
    /// Returns the world length of one grid square in meters. Metric uses 2 cm on paper and
    /// imperial uses one inch (0.0254 m), each times the scale's numeric value. A fixed value of
    /// 100 gives 2 m or 2.54 m.
    /// </summary>
    public static float GetAppropriateGridConfiguration(MeasurementResult measurement, PreviewPage page)
    {
        int scaleValue = (int)Scale != 0 ? (int)Scale : 1;
        // In fit mode the arbitrary fit ratio is snapped to the nearest preset scale, so the grid
        // always lands on a listed scale. Only presets with a non-empty label for the current unit
        // system are candidates. On an equal distance the later enum value wins, because the
        // comparison is strict. An empty candidate list would make Aggregate throw.
        if (ScaleToFit)
        {
            var pdfScaleFactor = (1.0f / GetPdfScaleToFitFactor(measurement, page));
            PdfExportScaleType scaleType = MeasuringUnitsSettings.MetricSelected ? PdfExportScaleType.Metric : PdfExportScaleType.ImperialArch;
            List<PdfExportScale> scales = Enum.GetValues(typeof(PdfExportScale)).Cast<PdfExportScale>().Where(x => !string.IsNullOrEmpty(_enumConverter.Convert(x, scaleType))).ToList();
            scaleValue = (int)scales.Aggregate((x, y) => (Math.Abs((int)x - pdfScaleFactor) < Math.Abs((int)y - pdfScaleFactor)) ? x : y);
        }

        // && binds tighter than ||: metric applies when a fixed scale has the Metric type, or when
        // fitting while metric units are selected. GetScaleMarkerValues repeats this test and must
        // stay the same.
        if (!ScaleToFit && ScaleType == PdfExportScaleType.Metric || ScaleToFit && MeasuringUnitsSettings.MetricSelected)
        {
            return 0.02f * scaleValue;
        }
        else
        {
            return 0.0254f * scaleValue;
        }
    }

    /// <summary>
    /// Builds the scale-bar captions at 0, ½, 1, 2, 3 and 4 grid squares, plus the unit label and
    /// the scale caption. Metric uses meters from half a meter per square up, and otherwise
    /// centimeters (×100). Values are rounded to two decimals with trailing zeros dropped, so 0.5 m
    /// shows as "0.5".
    /// </summary>
    public static (List<string> lineMarkers, string scaleType, string scalePresetStringValue) GetScaleMarkerValues(MeasurementResult measurement, PreviewPage page)
    {
        bool isMetric = !ScaleToFit && ScaleType == PdfExportScaleType.Metric ||
            ScaleToFit && MeasuringUnitsSettings.MetricSelected;

        float scale = GetAppropriateGridConfiguration(measurement, page);
        string scaleType = string.Empty;

        var lineMarkers = new List<float> { 0, scale * .5f, scale * 1, scale * 2, scale * 3, scale * 4 };
        var lineDisplayValues = new List<string>();

        if (isMetric)
        {
            if (scale >= .5f)
            {
                scaleType = "m";
            }
            else
            {
                scaleType = "cm";
                lineMarkers = lineMarkers.Select(x => x * 100).ToList();
            }

            lineDisplayValues.AddRange(lineMarkers.Select(x => Math.Round(x, 2).ToString("0.##")));
        }
        else
        {
            // Half a foot per square is the cut-off between the two imperial units looked up by
            // ID. The larger unit formats through its own Convert, and the first label is then
            // overwritten with "0". The smaller one multiplies meters by 39.3701 to get inches.
            if (scale >= .1524f)//.5 feet
            {
                var linearUnit = Units.FindLinearWithID(5000);

                scaleType = linearUnit.Display;

                lineDisplayValues.AddRange(lineMarkers.Select(x => linearUnit.Convert(x)));
                lineDisplayValues[0] = "0";
            }
            else
            {
                var linearUnit = Units.FindLinearWithID(3100);

                scaleType = linearUnit.Display;

                lineDisplayValues.AddRange(lineMarkers.Select(x => Math.Round(x * 39.3701f, 2).ToString("0.##")));
            }
        }

        var scaleStringValue = GetScaleStringValue(measurement, page);

        return (lineDisplayValues, scaleType, scaleStringValue);
    }

    /// <summary>
    /// Converts a grid square's world length to canvas pixels. The length is scaled onto the paper
    /// with the fit or fixed factor, then multiplied by canvas width over paper width. Target 2 m,
    /// factor 0.01 and a 2100 px wide A4 portrait canvas give 0.02 m × 10000 px/m = 200 px.
    /// </summary>
    public static float GetGridSizeInPixels(float targetGridSize, (float width, float height) canvasPixelSize, MeasurementResult measurement, PreviewPage page)
    {
        float scaleFactorToFit = ScaleToFit ?
            GetPdfScaleToFitFactor(measurement, page) :
            GetPDFScaleFactor();

        float gridSizeInMeters = targetGridSize * scaleFactorToFit;

        var paperSize = GetPaperSizeInMeters();

        float metersToPixels = (canvasPixelSize.width / paperSize.width);

        float gridSizeInPixels = gridSizeInMeters * metersToPixels;

        return gridSizeInPixels;
    }

    /// <summary>
    /// In fit mode the caption is "1:N" followed by the localized fit title, with N the reciprocal
    /// fit ratio rounded to three significant digits; 14.2857 shows as 1:14.3. Otherwise it is the
    /// preset's label for the current scale type.
    /// </summary>
    static string GetScaleStringValue(MeasurementResult measurement, PreviewPage page)
    {
        if (ScaleToFit)
        {
            var scaleFactorToFit = GetPdfScaleToFitFactor(measurement, page);
            var scaleToFitText = Localisation.Export_Measurement_Configure_PDF_Scale_To_Fit_Title;
            var scaleAmount = (1f / scaleFactorToFit);
            var roundedScaleAmount = RoundToSignificantDigits(scaleAmount, 3);
            var scaleStringValue = $"1:{roundedScaleAmount} ({scaleToFitText})";

            return scaleStringValue;
        }

        return _enumStringConverter.Convert(Scale, ScaleType);
    }


    /// <summary>
    /// Sizes paper-space elements such as the banner using the height ratio. A4 portrait on a 2970
    /// px tall canvas gives 10000 px/m, so the 0.025 m banner becomes 250 px.
    /// </summary>
    public static float GetMetricSizeInPixels(float heightInMeters, (float width, float height) canvasPixelSize)
    {
        var paperSize = GetPaperSizeInMeters();

        float metersToPixels = (canvasPixelSize.height / paperSize.height);

        return metersToPixels * heightInMeters;
    }

    /// <summary>
    /// Rounds to a number of significant digits. Zero returns at once because Log10(0) is negative
    /// infinity. For 14.2857 with 3 digits: magnitude is floor(1.15) + 1 = 2, 14.2857 / 100 rounds
    /// to 0.143, times 100 gives 14.3, and since 2 &lt; 3 it is kept to one decimal. 1234.5 gives
    /// 1230 with no decimals.
    /// </summary>
    static double RoundToSignificantDigits(double d, int digits)
    {
        if (d == 0)
        {
            return 0;
        }

        double scale = Math.Floor(Math.Log10(Math.Abs(d))) + 1;
        double scaleDimOne = Math.Pow(10, scale);
        double num = scaleDimOne * Math.Round(d / scaleDimOne, digits, MidpointRounding.AwayFromZero);

        // Once the integer part already holds all the requested digits, further rounding is to
        // whole numbers. Otherwise the leftover digits go after the decimal point.
        return ((int)scale >= digits) ? Math.Round(num, 0, MidpointRounding.AwayFromZero) : Math.Round(num, digits - (int)scale, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Snapshot of every option for analytics, keyed by AnalyticsConstants property names. Enums
    /// are sent as their names or display labels. Scale is reported as "fit" in fit mode, and the
    /// font size label is converted with no scale type.
    /// </summary>
    public static Dictionary<string, object> ToDictionary()
    {
        return new Dictionary<string, object>
        {
            { AnalyticsConstants.Properties.ConfigFontSizeProperty, _enumConverter.Convert(FontPointSize, null)},
            { AnalyticsConstants.Properties.ConfigPaperSizeProperty, PaperSize.ToString()},
            { AnalyticsConstants.Properties.ConfigPaperOrientationProperty, IsLandscape ? "Landscape" : "Portrait"},
            { AnalyticsConstants.Properties.ConfigScaleProperty, ScaleToFit ? "fit" : _enumConverter.Convert(Scale, ScaleType)},
            { AnalyticsConstants.Properties.ConfigScaleTypeProperty, ScaleType.ToString()},
            { AnalyticsConstants.Properties.ConfigCenterOnPageProperty, CenterOnPage},
            { AnalyticsConstants.Properties.ConfigShowLogo, ShowLogo},
            { AnalyticsConstants.Properties.ConfigShowEdgeDimensionsProperty, ShowLabels},
            { AnalyticsConstants.Properties.ConfigShowGridProperty, ShowGrid},
            { AnalyticsConstants.Properties.ConfigShowLayerOnPageProperty, ShowLayersOnSeparatePages},
            { AnalyticsConstants.Properties.ConfigShowBackgroundProperty, ShowBackgroundImage},
            { AnalyticsConstants.Properties.ConfigShowBlackWhiteProperty, ShowInBlackAndWhite},
            { AnalyticsConstants.Properties.ConfigShowPOIsExportDrawingPDFProperty, ShowPOIsExportDrawingPDF},
            { AnalyticsConstants.Properties.ConfigShow3dDrawingProperty, Show3dDrawing},
            { AnalyticsConstants.Properties.ConfigShowContoursProperty, ShowContours},
            { AnalyticsConstants.Properties.ConfigShowSurfaceMeshProperty, ShowSurfaceMesh},
            { AnalyticsConstants.Properties.ConfigShowCutFillReportProperty, ShowCutFillReport},
            { AnalyticsConstants.Properties.ConfigShowAddedDepthProperty, ShowAddedDepth},
            };
    }
}
