/*
 * Draws contour layers with Skia. SetContours stores the raw layers and step size.
 * DoDrawingDataChanged builds sorted SKContourGroup lists on one shared elevation range, updates
 * the decorations with the layer bounds and sets the camera projection to plan view or free 3D.
 * DoRender then draws the behind decorations, contour lines, labels, an error overlay and the
 * in-front decorations, in that order, and passes each drawn edge to the visibility controller.
 * Shared theme paints are changed while drawing and restored afterwards; the pan, rotation and
 * zoom handlers all return false.
 */
using SolsaVel.Core.Geometry;
using SolsaVel.Core.SkiaLib.Camera;
using SolsaVel.Core.SkiaLib.Renderers.PathRenderers.Details;
using SolsaVel.Core.SkiaLib.Renderers.State;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Utilities;
using SolsaVel.Core.ViewModels.Export.PDFPages;
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Core.Converters;
using SolsaVel.Core.Extensions;
using BravaFen;
using BravaFen.Delaunay;
using SolsaVel.Core.GarneRio.Models;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Color = System.Drawing.Color;
using Point = BravaFen.BravodexPoint;

namespace SolsaVel.Core.SkiaLib
{
    public class ContourRenderer : SkiaRenderer, IExportResultProvider, ISkiaCameraRenderer, ISkiaAnimateableRenderer, ISkiaBackgroundRenderer
    {
        /// <summary>
        /// Formats SurfaceArea and SurfaceVolume for GetResultText.
        /// </summary>
        private readonly BravodexResultToTextConverter _textConverter = new BravodexResultToTextConverter();

        /// <summary>
        /// Raw layers from SetContours; they are only turned into drawable groups when
        /// DoDrawingDataChanged runs.
        /// </summary>
        private List<MeasurementContourLayer> _contourData = new List<MeasurementContourLayer>();
        /// <summary>
        /// Rebuilt in DoDrawingDataChanged and also read by the shadow decoration through a lambda,
        /// so the same list instance is cleared and refilled rather than replaced.
        /// </summary>
        private List<SKContourGroup> _skiaContours = new List<SKContourGroup>();

        private ISkiaVisibiltyController _visibiltyController;
        /// <summary>
        /// Set by SetOrientation and read by camera Reset, the projection setup and the background
        /// decoration.
        /// </summary>
        private ViewInformation _savedViewInformation;

        /// <summary>
        /// Contour step passed to every SKContourGroup when the groups are rebuilt.
        /// </summary>
        private float _contourStepSize;
        /// <summary>
        /// Each constructor replaces this instance with a camera whose callback raises
        /// OnAnimationTick.
        /// </summary>
        private SkiaCamera _camera = new SkiaCamera();
        /// <summary>
        /// Rendered in insertion order within each DetailLayer, so the order of the Add calls in
        /// Initialise is the drawing order.
        /// </summary>
        private List<IRendererDecoration> _decorations = new List<IRendererDecoration>();

        public BackgroundImage Background { get; set; }
        public bool ScaledGridSupport { get; set; } = true;
        public bool ShowMeasurementBox { get; set; }

        public Exception Error { get; set; }

        public float? SurfaceArea { get; set; }
        public float? SurfaceVolume { get; set; }

        public SkiaCamera Camera => _camera;
        public bool Is3D { get; set; }
        public EventHandler OnAnimationTick { get; set; }

        public ContourRenderer()
        {
            // Camera animation ticks are forwarded as OnAnimationTick with this renderer as
            // sender.
            _camera = new SkiaCamera(() => { OnAnimationTick?.Invoke(this, EventArgs.Empty); });
            Initialise();
        }

        public ContourRenderer(SkiaTheme theme) : base(theme)
        {
            _camera = new SkiaCamera(() => { OnAnimationTick?.Invoke(this, EventArgs.Empty); });
            Initialise();
        }

        public ContourRenderer(SkiaTheme theme, BackgroundImage bgImage) : base(theme)
        {
            Background = bgImage;
            _camera = new SkiaCamera(() => { OnAnimationTick?.Invoke(this, EventArgs.Empty); });
            Initialise();
        }

        private void Initialise()
        {
            // The lambdas read the clip rectangle and camera when called, not when the controller
            // is created.
            _visibiltyController = new SkiaVisibilityController(() => _localClipRect, () => Camera);

            _decorations.Add(new GridDecoration(() => ScaledGridSupport));
            _decorations.Add(new BackgroundImageDecoration(null, () => CurrentEditMode, () => _savedViewInformation, () => Background));

            _decorations.Add(new ScaleGridDecoration());
            _decorations.Add(new ScaleMarkerDecoration());
            // Shadows apply in 3D or while a camera transition runs; the error and contour list
            // are read through lambdas so later rebuilds are seen.
            _decorations.Add(new ContourShadowDecoration(() => Is3D || Camera.ActiveCamera is CameraTransition, () => Error, () => _skiaContours));
            _decorations.Add(new ClipRegionDecoration(_visibiltyController));
        }

        public override void Dispose()
        {
            _visibiltyController?.Dispose();
            _camera?.Dispose();
            _decorations?.ForEach(x => x.Dispose());
            _decorations?.Clear();
            base.Dispose();
        }

        public string GetResultText()
        {
            // Both values must be set; the result then reads as area followed by volume in
            // brackets, otherwise it is empty.
            if (SurfaceArea != null && SurfaceVolume != null)
                return $"{_textConverter.GetAreaString(SurfaceArea.GetValueOrDefault())} ({_textConverter.GetVolumeString(SurfaceVolume.GetValueOrDefault())})";
            return string.Empty;
        }

        public override void OnImageInfoSet()
        {
            // The camera gets the new canvas size before the base handler runs.
            _camera?.SetCanvasSize(ImageInfo);
            base.OnImageInfoSet();
        }

        public void SetContours(ContourPreviewPage contourPreviewPage) => SetContours(contourPreviewPage.Contours, contourPreviewPage.ContourStepAmount);

        public void SetContours(IEnumerable<MeasurementContourLayer> contours, float stepAmount)
        {
            // Each call replaces earlier data; a null sequence leaves the list empty.
            _contourStepSize = stepAmount;

            _contourData?.Clear();
            if (contours != null)
                _contourData?.AddRange(contours);
        }

        protected override void DoDrawingDataChanged()
        {
            base.DoDrawingDataChanged();

            // With no data the previous groups, decorations and camera setup are kept as they are.
            if (_contourData.Count == 0)
                return;

            // One minimum and maximum elevation across all layers is passed to every group, so all
            // groups share the same range; each falls back to 0 when no value is found.
            float minZ = _contourData.MinOrDefault(x => x.Contours?.MinOrDefault(y => y.Z)) ?? 0;
            float maxZ = _contourData.MaxOrDefault(x => x.Contours?.MaxOrDefault(y => y.Z)) ?? 0;

            _skiaContours.Clear();

            _skiaContours.AddRange(_contourData.Select(x => new SKContourGroup(Theme, x, minZ, maxZ, _contourStepSize)));

            // Sort Contours at the Contour Group Layer
            _skiaContours.ForEach(group => group.Contours.Sort((x, y) => x.Elevation.CompareTo(y.Elevation)));

            // Bounds come from the base Layers, not from the contour data.
            var bounds = Layers.GetBounds();

            _decorations?.ForEach(x => x.OnDataUpdated(bounds));

            _camera.OnDataSet(Layers?.FirstOrDefault()?.Result, MeasurementMode.MultiPath);
            _camera.SetProjection(Is3D ? ProjectionModeEnum.Free3D : ProjectionModeEnum.PlanView, bounds, _savedViewInformation, true);
        }

        protected override void DoRender(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
        {
            // Prepared before any edge is checked; its visibility result is copied to
            // IsDrawingVisible after all drawing.
            _visibiltyController.PrerenderSetup();

            RenderPreLayersDecorations(canvas);

            RenderContours(canvas);
            RenderLabels(canvas);
            RenderError(canvas);

            RenderPostLayersDecorations(canvas);

            IsDrawingVisible = _visibiltyController.IsDrawingVisible;
        }

        private void RenderPreLayersDecorations(SKCanvas canvas)
        {
            foreach (var decoration in _decorations.Where(x => x.RenderAt == DetailLayer.Behind))
                decoration.Render(Theme, canvas, _camera);
        }

        private void RenderPostLayersDecorations(SKCanvas canvas)
        {
            foreach (var decoration in _decorations.Where(x => x.RenderAt == DetailLayer.InFront))
                decoration.Render(Theme, canvas, _camera);
        }

        /// <summary>
        /// Draws a generic error message centred on the canvas whenever Error is set, using the
        /// large label paint, whose size and typeface are restored afterwards.
        /// </summary>
        private void RenderError(SKCanvas canvas)
        {
            if (Error == null)
                return;

            var centerX = ImageInfo.Width / 2;
            var centerY = ImageInfo.Height / 2;

            var oldSize = Theme.LabelLargeText.TextSize;
            var oldTypeface = Theme.LabelLargeText.Typeface;

            Theme.LabelLargeText.Typeface = Theme.CopyTypeface;

            if (Theme.ContourErrorFontSize > 0.0f)
            {
                Theme.LabelLargeText.TextSize = Theme.ContourErrorFontSize;
            }
            else
            {
                // The fitted size is computed once and cached in the theme. Example: height 1000
                // gives 1000 / 25 = 40 by integer division, then the size shrinks by 10% per step
                // until the text is no wider than 85% of the canvas width.
                Theme.LabelLargeText.TextSize = ImageInfo.Height / 25;

                while (Theme.LabelLargeText.MeasureText(Localisation.Contour_Generic_Error_Text) > ImageInfo.Width * 0.85f)
                {
                    Theme.LabelLargeText.TextSize *= 0.9f;
                }

                Theme.ContourErrorFontSize = Theme.LabelLargeText.TextSize;
            }

            SkiaText.RenderTextAsOverlay(Localisation.Contour_Generic_Error_Text, centerX, centerY, canvas, Theme, Theme.LabelLargeText);

            Theme.LabelLargeText.Typeface = oldTypeface;
            Theme.LabelLargeText.TextSize = oldSize;

            IsDrawingVisible = true;
        }

        /// <summary>
        /// Draws each contour as straight segments between consecutive projected points, in the
        /// groups' elevation order.
        /// </summary>
        private void RenderContours(SKCanvas canvas)
        {
            if (Error != null)
                return;

            var normalPaint = Theme.LinePaint;
            var normalColor = normalPaint.Color;
            var normalThickness = normalPaint.StrokeWidth;

            var perimeterPaint = Theme.DashedLinePaint;
            var perimeterColor = perimeterPaint.Color;
            var perimeterThickness = perimeterPaint.StrokeWidth;

            foreach (var group in _skiaContours)
            {
                foreach (var contour in group.Contours)
                {
                    // A perimeter contour is styled differently only when its group has other
                    // contours; a lone contour is drawn with the normal paint.
                    var isPerimeter = contour.IsPerimeter && group.Contours.Count > 1;

                    var paint = isPerimeter ? perimeterPaint : normalPaint;
                    // Perimeter lines use the dashed paint at a quarter of its width and half
                    // alpha (128).
                    paint.StrokeWidth = isPerimeter ? perimeterThickness / 4 : normalThickness;
                    paint.Color = isPerimeter ? contour.Colour.WithAlpha(128) : contour.Colour;

                    // The first point only seeds the segment start, so a contour with fewer than
                    // two points draws nothing.
                    Vector2? start = null;

                    foreach (var projectedPoint in contour.Points.Select(x => x.ToProjVector2(_camera)))
                    {
                        if (start == null)
                        {
                            start = projectedPoint;
                            continue;
                        }

                        var x1 = start.Value.X;
                        var y1 = start.Value.Y;

                        var x2 = projectedPoint.X;
                        var y2 = projectedPoint.Y;

                        canvas.DrawLine(x1, y1, x2, y2, paint);
                        _visibiltyController.CheckEdgeAndPoints(start.Value, projectedPoint);

                        start = projectedPoint;
                    }
                }
            }

            // Restores the shared theme paints changed inside the loop.
            normalPaint.Color = normalColor;
            normalPaint.StrokeWidth = normalThickness;

            perimeterPaint.Color = perimeterColor;
            perimeterPaint.StrokeWidth = perimeterThickness;
        }

        private void RenderLabels(SKCanvas canvas)
        {
            if (Error != null)
                return;

            var oldTextSize = Theme.LabelText.TextSize;
            // Text size follows the zoom. Example: size 12, original scale 2, current scale 3
            // gives 12 / 2 * 3 = 18.
            if (OriginalScale.HasValue)
            {
                Theme.LabelText.TextSize /= OriginalScale.Value;
                Theme.LabelText.TextSize *= _currentScale;
            }

            var oldTextColor = Theme.LabelText.Color;
            var oldBkgColor = Theme.BackgroundColorFillPaint.Color;

            // With a background image in a 2D camera, pass 0 first draws the label backgrounds at
            // alpha 192 with transparent text, then pass 1 draws the text; otherwise only pass 1
            // runs.
            var firstPass = (Background?.Data != null && Camera.ActiveCamera is Camera2D) ? 1 : 0;

            for (var pass = firstPass; pass < 2; pass++)
            {
                switch (pass)
                {
                    case 0:
                        Theme.LabelText.Color = SKColors.Transparent;
                        Theme.BackgroundColorFillPaint.Color = oldBkgColor.WithAlpha(192);
                        break;
                    case 1:
                        Theme.LabelText.Color = oldTextColor;
                        break;
                }

                foreach (var group in _skiaContours)
                {
                    // Minimum contour spacing converted to canvas units so it can be compared with
                    // the text size.
                    var minSpacing = group.MinimumSpacing * _camera.UnitLength * _currentScale;
                    var tooSmall = Theme.LabelText.TextSize < minSpacing;

                    // Indexes follow the elevation order from DoDrawingDataChanged, so skipping
                    // odd ones drops every second contour's label.
                    for (var i = 0; i < group.Contours.Count; i++)
                    {
                        //skip odd labels if they can overlap at the current scale
                        if (i % 2 != 0 && !tooSmall)
                            continue;

                        var contour = group.Contours[i];

                        // Labels of perimeter contours are skipped under the same rule as their
                        // special line style.
                        if (contour.IsPerimeter && group.Contours.Count > 1)
                            continue;

                        // Label endpoints are projected like the contour points and then flipped
                        // on Y before text placement.
                        var start = contour.LabelStart.ToProjVector2(_camera).FlipY();
                        var end = contour.LabelEnd.ToProjVector2(_camera).FlipY();

                        SkiaText.RenderTextOnEdge(contour.Label, start, end, canvas, Theme, Theme.LabelText, true, false, true, null, false, false, ShowEdgeSideLabels, pass == 0 ? Theme.BackgroundColorFillPaint : null);
                    }
                }
            }

            Theme.BackgroundColorFillPaint.Color = oldBkgColor;
            Theme.LabelText.TextSize = oldTextSize;
        }

        /// <summary>
        /// Stores the orientation and resets the camera so it takes effect at once.
        /// </summary>
        public void SetOrientation(ViewInformation viewInformation)
        {
            _savedViewInformation = viewInformation;
            Reset();
        }

        public void SaveToBundle(IDictionary<string, object> bundle)
        {
            Camera?.SaveToBundle(bundle);
        }

        public void RestoreFromBundle(IDictionary<string, object> bundle)
        {
            Camera?.RestoreFromBundle(bundle);
        }

        public void Reset()
        {
            // Falls back to an empty box when there are no layers.
            _camera.Reset(Layers?.GetBounds() ?? BoxF.Empty, _savedViewInformation);
        }

        /// <summary>
        /// Returning false from all three handlers leaves pan, rotation and zoom gestures
        /// unconsumed by this renderer.
        /// </summary>
        public bool DidHandlePan(SKPoint canvasPoint, Vector2 vector) => false;

        public bool DidHandleRotation(Vector2 pivot, float radians) => false;

        public bool DidHandleZoom(Vector2 pivot, float scale) => false;
    }
}
