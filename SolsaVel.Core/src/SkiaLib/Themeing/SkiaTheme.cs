using System;
using MvvmCross;
using SkiaSharp;
using SolsaVel.Core.Services;

namespace SolsaVel.Core.SkiaLib.Themeing
{
    /// <summary>
    /// Colours, paints, sizes and fonts the renderers read. Sizes are in dp: strokes and radii are
    /// divided by the canvas scale in Scale, text sizes stay in pixels.
    /// </summary>
    public abstract class SkiaTheme : IDisposable
    {
        public static readonly SKColor PrimaryColourLightMode = SKColor.Parse("#00A38A");
        public static readonly SKColor PrimaryColourDarkMode = SKColor.Parse("#0DD7B5");

        private float _deviceDensity, _scale = 1;
        private float? _fontSize;
        private float? _fixedDensity;
        private bool _isDark, _displayMissing;
        private SKBitmap _accountLogo, _bravodexLogo, _targetTick;
        private SKTypeface _fallbackTypeface;

        protected SkiaTheme()
        {
            _isDark = ReadDarkMode();
            OnFontSizesChanged();
            Scale(1);
            ApplyColours();
        }

        // Mode and flags
        public virtual DarkLightMode OverrideDarkLightMode => DarkLightMode.Default;
        public bool IsDarkMode => _isDark;
        public virtual bool ScreenDensityIndependent => false;
        public virtual bool RenderText => true;
        public virtual bool RenderAxis => true;
        public virtual bool DimUnselectedLayers => true;
        public virtual bool HighlightWarnings { get; set; } = true;
        public virtual bool ShowTargetComplete => true;
        public virtual bool RenderBanner => false;
        public virtual bool RenderLogo => false;
        public virtual bool RenderModules => true;
        public virtual bool RenderPDFOverlay => false;
        public virtual bool RenderPageNumber => false;
        public virtual bool CheckEdgeIntersectionsForVisibility => true;
        public virtual bool GreyscaleBitmaps => false;
        public virtual bool RenderGrid { get; set; } = true;
        public virtual bool RenderScaleMarker { get; set; } = true;
        public virtual bool ShowPOILabels { get; set; } = true;
        public virtual bool HighlightLastPoints { get; set; } = true;
        public bool DisplayDrawingMissingText => _displayMissing;

        // Colours
        public virtual SKColor? BackgroundColor => null;
        public virtual SKColor PrimaryColor => _isDark ? PrimaryColourDarkMode : PrimaryColourLightMode;
        public virtual SKColor SkiaColor => _isDark ? SKColors.White : new SKColor(0x21, 0x21, 0x21);
        public virtual SKColor TextColor => _isDark ? SKColors.White : SKColors.Black;
        public SKColor DarkTextColor => SKColors.Black;
        public SKColor LabelColor => TextColor;
        public virtual SKColor GridColor => SkiaColor.WithAlpha(64);
        public SKColor ExportGridColor => SKColors.Gray;
        public virtual SKColor RiseLineColor => SkiaColor;
        public virtual SKColor LastPointColor => SKColor.Parse("#FF8F00");
        public virtual SKColor ErrorColor => SKColor.Parse("#E53935");
        public virtual SKColor WarningColor => SKColor.Parse("#FFB300");
        public virtual SKColor SelectedColor => SKColor.Parse("#1E88E5");
        public virtual SKColor IgnoreColor => SKColor.Parse("#9E9E9E");
        public virtual SKColor AlterPathColor => SKColor.Parse("#8E24AA");
        public SKColor AxisXColor => SKColor.Parse("#E53935");
        public SKColor AxisYColor => SKColor.Parse("#43A047");
        public SKColor AxisZColor => SKColor.Parse("#1E88E5");
        public SKColor AxisXTextColor => AxisXColor;
        public SKColor AxisYTextColor => AxisYColor;
        public SKColor AxisZTextColor => AxisZColor;
        public virtual SKColor[] MultiPathColors => [PrimaryColor, SKColor.Parse("#FF7043"), SKColor.Parse("#7E57C2"), SKColor.Parse("#FDD835"), SKColor.Parse("#26C6DA"), SKColor.Parse("#EC407A")];

        // Sizes in dp
        public virtual float LineWidth { get; set; } = 3;
        public virtual float PointSize { get; set; } = 5;
        public virtual float SelectedPointSize { get; set; } = 8;
        public float NodeRadius { get; private set; }
        public float NodeSelectedRadius { get; private set; }
        public float LabelTextSize { get; private set; }
        public float ExportGridLineWidth => ScaleByDensity(1);
        public float[] DashedLinePathEffect { get; private set; }
        public float ContourErrorFontSize { get; set; }
        public float MissingMeasurementFontSize { get; set; }

        /// <summary>Label text size in dp before density: the dimension label size setting, Medium 14. PDF pages set their own.</summary>
        protected virtual float LabelFontSize => Settings.MeasurementModeOptionSettings.MMO_Dimension_Label_Size switch
        {
            Settings.MeasurementModeOptionSettings.DimensionLabelXSmall => 10,
            Settings.MeasurementModeOptionSettings.DimensionLabelSmall => 12,
            Settings.MeasurementModeOptionSettings.DimensionLabelLarge => 18,
            _ => 14
        };

        // Strokes
        public SKPaint LinePaint { get; } = Stroke();
        public SKPaint SelectedLinePaint { get; } = Stroke();
        public SKPaint DashedLinePaint { get; } = Stroke();
        public SKPaint DashedLineThinPaint { get; } = Stroke();
        public SKPaint DottedLinePaint { get; } = Stroke();
        public SKPaint DottedLineThickPaint { get; } = Stroke();
        public SKPaint ErrorLinePaint { get; } = Stroke();
        public SKPaint AlterPathLinePaint { get; } = Stroke();
        public SKPaint GridPaint { get; } = Stroke();
        public SKPaint MinorGridPaint { get; } = Stroke();
        public SKPaint BoxLinePaint { get; } = Stroke();
        public SKPaint AxisXPaint { get; } = Stroke();
        public SKPaint AxisYPaint { get; } = Stroke();
        public SKPaint AxisZPaint { get; } = Stroke();
        public SKPaint PrimaryColorStrokePaint { get; } = Stroke();
        public SKPaint TargetCircleStroke { get; } = Stroke();
        public SKPaint ModuleWireframeEdge { get; } = Stroke();
        public SKPaint ModuleLEDLine { get; } = Stroke();

        // Fills
        public SKPaint PointPaint { get; } = Fill();
        public SKPaint SelectedPointPaint { get; } = Fill();
        public SKPaint SecondaryPointPaint { get; } = Fill();
        public SKPaint IgnorePointPaint { get; } = Fill();
        public SKPaint ErrorPointPaint { get; } = Fill();
        public SKPaint AlterPathPointPaint { get; } = Fill();
        public SKPaint LastPointPaint { get; } = Fill();
        public SKPaint CoachPaint { get; } = Fill();
        public SKPaint WarningPointPaint { get; } = Fill();
        public SKPaint CompleteTargetPaint { get; } = Fill();
        public SKPaint BackgroundColorFillPaint { get; } = Fill();
        public SKPaint PrimaryColorFillPaint { get; } = Fill();
        public SKPaint BannerBackgroundPaint { get; } = Fill();
        public SKPaint ScaleMarkerBlackPaint { get; } = Fill();
        public SKPaint ScaleMarkerWhitePaint { get; } = Fill();
        public SKPaint ModuleFaceTop { get; } = Fill();
        public SKPaint ModuleFaceBottom { get; } = Fill();
        public SKPaint ModuleFaceSideA { get; } = Fill();
        public SKPaint ModuleFaceSideB { get; } = Fill();
        public SKPaint ModuleLED { get; } = Fill();
        public SKPaint ModuleWireframeNode { get; } = Fill();
        public SKPaint BitmapPaintHighQuality { get; } = new() { IsAntialias = true, FilterQuality = SKFilterQuality.High };
        public SKPaint BitmapPaintMediumQuality { get; } = new() { IsAntialias = true, FilterQuality = SKFilterQuality.Medium };

        // Text
        public SKPaint LabelText { get; } = Text(SKTextAlign.Center);
        public SKPaint LabelLeftText { get; } = Text(SKTextAlign.Left);
        public SKPaint LabelLeftSmallText { get; } = Text(SKTextAlign.Left);
        public SKPaint LabelRightText { get; } = Text(SKTextAlign.Right);
        public SKPaint LabelLargeText { get; } = Text(SKTextAlign.Center);
        public SKPaint BoldLabelText { get; } = Text(SKTextAlign.Center, true);
        public SKPaint BoldDarkLabelText { get; } = Text(SKTextAlign.Center, true);
        public SKPaint SelectedLabelText { get; } = Text(SKTextAlign.Center);
        public SKPaint UnselectedLayerLabelText { get; } = Text(SKTextAlign.Center);
        public SKPaint ErrorLabelText { get; } = Text(SKTextAlign.Center);
        public SKPaint ScaleMarkerText { get; } = Text(SKTextAlign.Center);
        public SKPaint BannerText { get; } = Text(SKTextAlign.Left);
        public SKPaint BannerTitleText { get; } = Text(SKTextAlign.Left, true);
        public SKPaint BannerCreatedText { get; } = Text(SKTextAlign.Left);
        public SKPaint BannerDistanceText { get; } = Text(SKTextAlign.Left);
        public SKPaint PDFEdgePageText { get; } = Text(SKTextAlign.Left);
        public SKPaint PDFEdgePageFooterLargeText { get; } = Text(SKTextAlign.Left, true);
        public SKPaint PDFEdgePageFooterSmallText { get; } = Text(SKTextAlign.Left);
        public SKPaint CutFillTitleText { get; } = Text(SKTextAlign.Left, true);
        public SKPaint CutFillValueText { get; } = Text(SKTextAlign.Left);
        public SKPaint CutFillValueRedText { get; } = Text(SKTextAlign.Left);
        public SKPaint CutFillValueBlueText { get; } = Text(SKTextAlign.Left);

        public SKTypeface CopyTypeface => SKTypeface.Default;
        public SKTypeface FallbackTypeface => _fallbackTypeface ??= SKFontManager.Default.MatchCharacter('\u4E00') ?? SKTypeface.Default;

        // Banner logos, kept until DisposeBitmaps
        public SKRect BannerAccountLogoRect { get; private set; } = SKRect.Empty;
        public SKRect BannerBravodexLogoRect { get; private set; } = SKRect.Empty;
        public SKBitmap GetBannerAccountLogo(IExportBitmapHandler handler) => _accountLogo ??= handler?.GetLogoBitmap();
        public SKBitmap GetBannerBravodexLogo(IExportBitmapHandler handler) => _bravodexLogo ??= handler?.GetBannerExportBitmap();
        public SKBitmap GetTargetTick(IExportBitmapHandler handler) => _targetTick ??= handler?.GetTargetTickBitmap();
        public void ResizeBannerAccountLogo(SKRect rect) => BannerAccountLogoRect = rect;
        public void ResizeBannerBravodexLogo(SKRect rect) => BannerBravodexLogoRect = rect;

        /// <summary>The footer banner is two label lines plus three paddings; 0 when no banner is drawn.</summary>
        public float GetBannerHeight() => RenderBanner ? LabelTextSize * 2 + ScaleByDensity(4) * 3 : 0;

        public float ScaleByDensity(float value) => value * (ScreenDensityIndependent ? 1 : _fixedDensity ?? (_deviceDensity > 0 ? _deviceDensity : 1));

        public void PrepareDensityScale(bool forceRefresh = true)
        {
            if (!forceRefresh && _deviceDensity > 0) return;
            _deviceDensity = Mvx.IoCProvider != null && Mvx.IoCProvider.TryResolve(out IDeviceInfoService info) ? info.ScreenDensity() ?? 1 : 1;
            OnFontSizesChanged();
            Scale(_scale);
        }

        /// <summary>PDF pages: one dp becomes one point of the page, whose pixel width is given.</summary>
        public void SetThemeFixedScaleValues((float width, float height) pagePixels)
        {
            var (paperWidth, _) = Settings.ConfigurePDFSettings.GetPaperSizeInInches();
            _fixedDensity = pagePixels.width / (paperWidth * 72f);
            var points = (float)Settings.ConfigurePDFSettings.FontPointSize;
            _fontSize = points > 0 ? points : 14;
            Scale(_scale);
        }

        public void SetDisplayMissingMeasurement(bool display) => _displayMissing = display;

        /// <summary>Strokes and radii keep their on-screen size on a canvas drawn at this scale.</summary>
        public void Scale(float scale)
        {
            _scale = scale > 0 && float.IsFinite(scale) ? scale : 1;
            float px(float dp) => ScaleByDensity(dp) / _scale;
            var line = px(LineWidth);
            LinePaint.StrokeWidth = PrimaryColorStrokePaint.StrokeWidth = ErrorLinePaint.StrokeWidth = AlterPathLinePaint.StrokeWidth = line;
            SelectedLinePaint.StrokeWidth = DottedLineThickPaint.StrokeWidth = line * 1.5f;
            DashedLinePaint.StrokeWidth = DottedLinePaint.StrokeWidth = TargetCircleStroke.StrokeWidth = line / 2;
            DashedLineThinPaint.StrokeWidth = BoxLinePaint.StrokeWidth = GridPaint.StrokeWidth = ModuleWireframeEdge.StrokeWidth = ModuleLEDLine.StrokeWidth = px(1);
            MinorGridPaint.StrokeWidth = px(0.5f);
            AxisXPaint.StrokeWidth = AxisYPaint.StrokeWidth = AxisZPaint.StrokeWidth = px(2);
            NodeRadius = px(PointSize);
            NodeSelectedRadius = px(SelectedPointSize);
            DashedLinePathEffect = [px(8), px(6)];
            SetEffect(DashedLinePaint, DashedLinePathEffect);
            SetEffect(DashedLineThinPaint, DashedLinePathEffect);
            SetEffect(DottedLinePaint, [px(2), px(4)]);
            SetEffect(DottedLineThickPaint, [px(3), px(5)]);
        }

        public void OnFontSizesChanged()
        {
            LabelTextSize = ScaleByDensity(_fontSize ?? LabelFontSize);
            foreach (var p in new[] { LabelText, LabelLeftText, LabelRightText, BoldLabelText, BoldDarkLabelText, SelectedLabelText, UnselectedLayerLabelText, ErrorLabelText, BannerText, BannerCreatedText, BannerDistanceText, PDFEdgePageText, PDFEdgePageFooterSmallText, CutFillValueText, CutFillValueRedText, CutFillValueBlueText })
                p.TextSize = LabelTextSize;
            LabelLeftSmallText.TextSize = ScaleMarkerText.TextSize = LabelTextSize * 0.8f;
            LabelLargeText.TextSize = LabelTextSize * 1.5f;
            BannerTitleText.TextSize = PDFEdgePageFooterLargeText.TextSize = CutFillTitleText.TextSize = LabelTextSize * 1.2f;
        }

        public void OnDarkModeChanged()
        {
            _isDark = ReadDarkMode();
            ApplyColours();
        }

        /// <summary>Drawing paints fade while something else is selected.</summary>
        public void AlphaForSelectedUI(bool hasSelection)
        {
            if (!DimUnselectedLayers) return;
            LinePaint.Color = LinePaint.Color.AlphaColorForSelectedUI(hasSelection);
            PointPaint.Color = PointPaint.Color.AlphaColorForSelectedUI(hasSelection);
        }

        public void DisposeBitmaps()
        {
            _accountLogo?.Dispose(); _bravodexLogo?.Dispose(); _targetTick?.Dispose();
            _accountLogo = _bravodexLogo = _targetTick = null;
            BannerAccountLogoRect = BannerBravodexLogoRect = SKRect.Empty;
        }

        public virtual void Dispose()
        {
            DisposeBitmaps();
            foreach (var property in typeof(SkiaTheme).GetProperties())
                if (property.PropertyType == typeof(SKPaint)) (property.GetValue(this) as SKPaint)?.Dispose();
        }

        private bool ReadDarkMode() => OverrideDarkLightMode switch
        {
            DarkLightMode.Light => false,
            DarkLightMode.Dark => true,
            _ => Mvx.IoCProvider != null && Mvx.IoCProvider.TryResolve(out IThemeService themeService) && themeService.IsDarkMode
        };

        private void ApplyColours()
        {
            var background = BackgroundColor ?? (_isDark ? SKColors.Black : SKColors.White);
            LinePaint.Color = PointPaint.Color = PrimaryColorStrokePaint.Color = PrimaryColorFillPaint.Color = TargetCircleStroke.Color = CompleteTargetPaint.Color = PrimaryColor;
            SelectedLinePaint.Color = SelectedPointPaint.Color = SelectedLabelText.Color = SelectedColor;
            DashedLinePaint.Color = DashedLineThinPaint.Color = SecondaryPointPaint.Color = BoxLinePaint.Color = ModuleWireframeEdge.Color = ModuleWireframeNode.Color = SkiaColor;
            DottedLinePaint.Color = DottedLineThickPaint.Color = RiseLineColor;
            ErrorLinePaint.Color = ErrorPointPaint.Color = ErrorLabelText.Color = CutFillValueRedText.Color = ErrorColor;
            AlterPathLinePaint.Color = AlterPathPointPaint.Color = AlterPathColor;
            IgnorePointPaint.Color = IgnoreColor;
            LastPointPaint.Color = LastPointColor;
            CoachPaint.Color = WarningPointPaint.Color = WarningColor;
            GridPaint.Color = GridColor;
            MinorGridPaint.Color = GridColor.WithAlpha((byte)(GridColor.Alpha / 2));
            AxisXPaint.Color = AxisXColor; AxisYPaint.Color = AxisYColor; AxisZPaint.Color = AxisZColor;
            BackgroundColorFillPaint.Color = background;
            BannerBackgroundPaint.Color = new SKColor(0xF2, 0xF2, 0xF2);
            ScaleMarkerBlackPaint.Color = SKColors.Black;
            ScaleMarkerWhitePaint.Color = SKColors.White;
            ModuleFaceTop.Color = new SKColor(0x61, 0x61, 0x61);
            ModuleFaceBottom.Color = new SKColor(0x42, 0x42, 0x42);
            ModuleFaceSideA.Color = new SKColor(0x75, 0x75, 0x75);
            ModuleFaceSideB.Color = new SKColor(0x9E, 0x9E, 0x9E);
            ModuleLED.Color = ModuleLEDLine.Color = SKColor.Parse("#00E676");
            LabelText.Color = LabelLeftText.Color = LabelLeftSmallText.Color = LabelRightText.Color = LabelLargeText.Color = BoldLabelText.Color = ScaleMarkerText.Color = TextColor;
            UnselectedLayerLabelText.Color = TextColor.WithAlpha(SKPaintExtensions.AlphaUnselected);
            BoldDarkLabelText.Color = BannerText.Color = BannerTitleText.Color = BannerCreatedText.Color = BannerDistanceText.Color = DarkTextColor;
            PDFEdgePageText.Color = PDFEdgePageFooterLargeText.Color = PDFEdgePageFooterSmallText.Color = CutFillTitleText.Color = CutFillValueText.Color = DarkTextColor;
            CutFillValueBlueText.Color = SKColor.Parse("#1E88E5");
        }

        private static void SetEffect(SKPaint paint, float[] intervals)
        {
            paint.PathEffect?.Dispose();
            paint.PathEffect = SKPathEffect.CreateDash(intervals, 0);
        }

        private static SKPaint Stroke() => new() { IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round };
        private static SKPaint Fill() => new() { IsAntialias = true, Style = SKPaintStyle.Fill };
        private static SKPaint Text(SKTextAlign align, bool bold = false) => new()
        {
            IsAntialias = true, Style = SKPaintStyle.Fill, TextAlign = align,
            Typeface = bold ? SKTypeface.FromFamilyName(null, SKFontStyle.Bold) : null
        };
    }
}
