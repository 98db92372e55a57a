/*
 * Interactive crop editor drawn with SkiaSharp. It rotates a source bitmap by Orientation into a
 * working copy, renders it scaled and panned behind a dimmed crop window with a checkerboard and a
 * grid, and crops the region under the window into ImageResult when a touch ends. Tap, pan, pinch
 * and double-tap handlers move the window or the image, resize corners and change scale. Property
 * changes are intercepted in RaisePropertyChanged to reset panning, rebuild paints and set dirty
 * flags that the next Render resolves. Render must run before gestures are handled, because it
 * records the canvas bounds and seeds the crop window they read.
 */
using SolsaVel.Core.Logging;
using MvvmCross.Commands;
using Newtonsoft.Json;
using SkiaScene;
using SkiaScene.TouchManipulation;
using SkiaSharp;
using System;
using System.Numerics;
using System.Threading.Tasks;
using static System.Math;
using static SkiaSharp.SKColors;
using Vector2 = System.Numerics.Vector2;
using MvvmCross;
using MvvmCross.ViewModels;
using AutoMapper;
using TouchTracking;
using SolsaVel.Core.SkiaLib;

namespace SolsaVel.Core.Controls.ImageEditor
{
    public class SkiaImageEditor : MvxNotifyPropertyChanged, ISKSceneRenderer
    {
        private float _imageTranslationX; //for second to nth render within context of touch events sequence, the collective translation initiated by pans while in the current drag
        private float _imageTranslationY;
        private SKBitmap _workingImage;
        /// <summary>
        /// Multiplier from bitmap pixels to canvas pixels. It stays 0 until the first Render fits
        /// the image to the crop window.
        /// </summary>
        private float _scale = 0f;
        /// <summary>
        /// Corner, or None, that the current touch started on. ProcessPan uses it to choose between
        /// resizing the window and dragging.
        /// </summary>
        private AdjustableRect.RectRegion _activeFingerTarget;
        /// <summary>
        /// Recomputed on every Render from the canvas size and CropMargin. It is the frame that
        /// FixCropWindow fits the user's window back into.
        /// </summary>
        private AdjustableRect _idealCropWindow;
        /// <summary>
        /// The user-adjusted window that gestures edit. It is seeded from the ideal window on the
        /// first Render.
        /// </summary>
        private AdjustableRect _currentCropWindow;
        /// <summary>
        /// Canvas bounds captured by Render. All centering and crop mapping is measured against
        /// them.
        /// </summary>
        private SKRectI _deviceClipBounds;
        private float _currentImageRenderLeft; //render mixes scale and translation, need to de-mix them
        private float _currentImageRenderTop;
        /// <summary>
        /// Set when CropMargin changes and cleared by the next Render after FixCropWindow runs.
        /// </summary>
        private bool _isCropDirty = false;
        private SKPaint _cropWindowPaint;
        private SKPaint _gridPaint;
        private SKPaint _transparencyWhitePaint;
        private SKPaint _transparencyGrayPaint;
        /// <summary>
        /// Converts touch coordinates to canvas pixels. It is 0 until SetContentScalingFactor is
        /// called, which maps every touch to the origin.
        /// </summary>
        private float _contentScalingFactor;
        /// <summary>
        /// Starts true so the first Render with an image fits the scale.
        /// </summary>
        private bool _isScaleDirty = true;

        private SKPath _cropPath = new SKPath { FillType = SKPathFillType.InverseWinding }; //created once, and reset before each use
        private Action _invalidateAction; //homemade event to indicate surface needs redraw


        /// <summary>
        /// Modes combine as bits, so HasFlag checks each one independently of the others.
        /// </summary>
        [Flags]
        public enum InteractionMode
        {
            CanDrag = 1, //bitmask flags
            CanScale = 2,
            CanRotate = 4,
            CanResizeCropWindow = 8
        }
        public InteractionMode AllowedModes { get; set; }
        /// <summary>
        /// Set by ProcessTapStart only when dragging is allowed and an image exists, and cleared by
        /// ProcessTapEnd. ProcessPan does nothing except redraw while it is false.
        /// </summary>
        public bool IsDragging { get; private set; }
        public bool IsScaling { get; private set; }

        /// <summary>
        /// A new bitmap resets panning and is rotated into the working copy by the
        /// RaisePropertyChanged override.
        /// </summary>
        public SKBitmap Image
        {
            get { return _image; }
            set { SetProperty(ref _image, value); }
        }
        /// <summary>
        /// Fractions of the canvas size inset from each side. With 0.15 and 0.1 on a 1000×2000
        /// canvas, the window spans x 150 to 850 and y 200 to 1800 before AdjustableRect applies
        /// its limits.
        /// </summary>
        public SKRect CropMargin
        {
            get { return _cropMargin; }
            set { SetProperty(ref _cropMargin, value); }
        }
        /// <summary>
        /// Extra slack, as a multiple of the crop window's size, that a drag may move past the
        /// image edge. It is applied only when IgnoreDragExtendedScalar is false.
        /// </summary>
        public float DragExtendedScalar
        {
            get { return _dragExtendedScalar; }
            set { SetProperty(ref _dragExtendedScalar, value); }
        }
        public bool IgnoreDragExtendedScalar
        {
            get { return _ignoreDragExtendedScalar; }
            set { SetProperty(ref _ignoreDragExtendedScalar, value); }
        }
        /// <summary>
        /// Passed with MaxAspectRatio into AdjustableRect whenever the ideal window is built.
        /// </summary>
        public float MinAspectRatio
        {
            get { return _minAspectRatio; }
            set { SetProperty(ref _minAspectRatio, value); }
        }
        public float MaxAspectRatio
        {
            get { return _maxAspectRatio; }
            set { SetProperty(ref _maxAspectRatio, value); }
        }
        /// <summary>
        /// Allocated at the output size on the first update and redrawn in place afterwards.
        /// </summary>
        public SKBitmap ImageResult
        {
            get { return _imageResult; }
            set { SetProperty(ref _imageResult, value); }
        }
        /// <summary>
        /// Interior grid lines stepped across the window's width. DrawGrid always adds the two edge
        /// lines.
        /// </summary>
        public int HorizontalBarCount
        {
            get { return _horizontalBarCount; }
            set { SetProperty(ref _horizontalBarCount, value); }
        }
        public int VerticalBarCount
        {
            get { return _VerticalBarCount; }
            set { SetProperty(ref _VerticalBarCount, value); }
        }
        /// <summary>
        /// Distance in canvas pixels within which a touch start selects a corner instead of
        /// starting a drag.
        /// </summary>
        public float FingerTolerance
        {
            get { return _fingerTolerance; }
            set { SetProperty(ref _fingerTolerance, value); }
        }
        public float MaskAlpha
        {
            get { return _maskAlpha; } //between 0 and 1
            set { SetProperty(ref _maskAlpha, value); }
        }
        public bool CanEdit
        {
            get { return _canEdit; }
            set { SetProperty(ref _canEdit, value); }
        }
        /// <summary>
        /// Quarter turns applied by RotateImage, taken modulo 4, so 5 behaves like 1.
        /// </summary>
        public int Orientation
        {
            get { return _orientation; }
            set { SetProperty(ref _orientation, value); }
        }
        public int CanResizeCropRegion
        {
            get { return _canResizeCropRegion; }
            set { SetProperty(ref _canResizeCropRegion, value); }
        }
        /// <summary>
        /// Minimum window size, passed to AdjustableRect when windows are built, fitted and
        /// resized.
        /// </summary>
        public float MinCropWidth
        {
            get { return _minCropWidth; }
            set { SetProperty(ref _minCropWidth, value); }
        }
        public float MinCropHeight
        {
            get { return _minCropHeight; }
            set { SetProperty(ref _minCropHeight, value); }
        }
        /// <summary>
        /// When true, dragging pans the image under a stationary window. When false, dragging moves
        /// the window over the image.
        /// </summary>
        public bool IsCropWindowFixed
        {
            get { return _isCropWindowFixed; }
            set { SetProperty(ref _isCropWindowFixed, value); }
        }
        /// <summary>
        /// Changing the color rebuilds the grid paint. That paint captures GridLineThickness at
        /// that moment, so a later thickness change has no effect until the color changes again.
        /// </summary>
        public SKColor GridLineColor
        {
            get { return _gridLineColor; }
            set { SetProperty(ref _gridLineColor, value); }
        }
        public float GridLineThickness
        {
            get { return _gridLineThickness; }
            set { SetProperty(ref _gridLineThickness, value); }
        }
        /// <summary>
        /// Output size of ImageResult. The cropped region is stretched to fill it regardless of the
        /// window's aspect.
        /// </summary>
        public int OutputImageWidth
        {
            get { return _outputImageWidth; }
            set { SetProperty(ref _outputImageWidth, value); }
        }
        public int OutputImageHeight
        {
            get { return _outputImageHeight; }
            set { SetProperty(ref _outputImageHeight, value); }
        }

        private SKBitmap _image;
        private SKRect _cropMargin;
        private float _dragExtendedScalar;
        private bool _ignoreDragExtendedScalar;
        private float _minAspectRatio;
        private float _maxAspectRatio;
        private SKBitmap _imageResult;
        private int _horizontalBarCount;
        private int _VerticalBarCount;
        private float _fingerTolerance;
        private float _maskAlpha;
        private bool _canEdit;
        private int _orientation;
        private int _canResizeCropRegion;
        private float _minCropWidth;
        private float _minCropHeight;
        private bool _isCropWindowFixed;
        private SKColor _gridLineColor;
        private float _gridLineThickness;
        private int _outputImageWidth;
        private int _outputImageHeight;



        /// <summary>
        /// The action is invoked directly here, so it must be non-null. Later redraws go through
        /// the null-conditional InvalidateSurface.
        /// </summary>
        public SkiaImageEditor(Action invalidateAction)
        {
            _invalidateAction = invalidateAction;
            _invalidateAction();

            AllowedModes = InteractionMode.CanDrag | InteractionMode.CanScale | InteractionMode.CanResizeCropWindow;
            HorizontalBarCount = 0;
            VerticalBarCount = 0;
            MaxAspectRatio = 1.5f;
            // 1 / 1.5 ≈ 0.667, so the window can range from 2:3 to 3:2.
            MinAspectRatio = 1 / MaxAspectRatio;
            CropMargin = new SKRect() { Left = 0.15f, Top = 0.1f, Right = 0.15f, Bottom = 0.1f };
            FingerTolerance = 55; //55 device pixel
            MinCropWidth = 130;
            MinCropHeight = 130;
            DragExtendedScalar = 1;
            IgnoreDragExtendedScalar = true;
            // Thickness is assigned before GridLineColor because the color assignment builds the
            // grid paint from the current thickness.
            GridLineThickness = 4;
            GridLineColor = White;
            OutputImageWidth = 1024;
            OutputImageHeight = 1024;
            // Routed through RaisePropertyChanged, which turns 0.4 into mask alpha 102 and builds
            // the crop mask paint.
            MaskAlpha = 0.4f;

            // Checkerboard cells use blurred 192-alpha white and dark gray so that transparent
            // parts of the image stay visible.
            _transparencyWhitePaint = new SKPaint()
            {
                Color = White.WithAlpha(192),
                Style = SKPaintStyle.Fill,
                MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 4)
            };
            _transparencyGrayPaint = new SKPaint()
            {
                Color = DarkGray.WithAlpha(192),
                Style = SKPaintStyle.Fill,
                MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 4)
            };
        }


        /// <summary>
        /// Only the canvas is used. The angle, center and scale arguments do not affect drawing.
        /// Steps run in order: capture bounds, clear, rebuild the ideal window, resolve dirty
        /// scale, then dirty crop, then draw.
        /// </summary>
        public void Render(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
        {
            // With no clip bounds, nothing is drawn, not even the clear.
            if (!canvas.GetDeviceClipBounds(out _deviceClipBounds))
                return;

            canvas.Clear();
            if (_workingImage == null)
                return;

            // Rebuilt every frame so that a resized canvas or a changed margin is reflected.
            _idealCropWindow = GetCropWindow(_deviceClipBounds.Size, MinAspectRatio, MaxAspectRatio);
            _currentCropWindow ??= _idealCropWindow;
            //fix mainly for first time when current is null and needs seed value that was ideal

            if (_isScaleDirty)
            {
                _scale = ScaleToFit(_currentCropWindow.Size);//if ideal changes, then invalidate scale to recalculate scale
                _isScaleDirty = false;
            }

            // Runs after the scale is resolved, because FixCropWindow rescales from the current
            // _scale.
            if (_isCropDirty)
            {
                FixCropWindow();
                _isCropDirty = false;
            }

            if (_workingImage != null)
            {
                // The checkerboard goes under the bitmap so transparent pixels show it.
                DrawTransparencyGrid(canvas);
                DrawBitmap(canvas);
            }

            // The mask and grid appear only while editing. Otherwise just the image is shown.
            if (CanEdit)
            {
                DrawCropWindow(canvas, _currentCropWindow.ActualRect);
                DrawGrid(canvas);
            }
        }

        /// <summary>
        /// Fits the user's window back into the ideal window, keeping its aspect, and scales and
        /// pans the image by the same factor so the same pixels stay framed. Example: a window 200
        /// wide fitted to 400 gives an adjustment of 2, so a scale of 0.5 becomes 1.0. An image
        /// edge 50 px left of the window becomes 100 px left of the fitted window.
        /// </summary>
        private void FixCropWindow()
        {
            // The old scale is kept because the image's current on-screen position must be
            // computed before the scale changes.
            float originalScalar = _scale;

            // AspectFit centers a rect of the window's aspect inside the ideal window and makes it
            // as large as fits.
            SKRect fixedWindow = _idealCropWindow.ActualRect.AspectFit(_currentCropWindow.ActualRect.Size);
            float idealWidth = _currentCropWindow.Width;
            float currentWidth = fixedWindow.Width;
            // Ratio of the fitted width to the current width, applied to both axes because the
            // aspect is preserved.
            float scaleAdjustment = currentWidth / idealWidth;

            _scale *= scaleAdjustment;

            float renderWidth = _workingImage.Width * originalScalar;
            // Same formula DrawBitmap uses: canvas center minus half the rendered size plus
            // translation.
            _currentImageRenderLeft = _deviceClipBounds.Width / 2f - renderWidth / 2 + _imageTranslationX;
            float imageOffsetX = (_currentImageRenderLeft - _currentCropWindow.Left) * scaleAdjustment;
            // Inverts that formula, so the image's left edge lands at the fitted window's left
            // plus the scaled offset.
            _imageTranslationX = _workingImage.Width * _scale / 2 + imageOffsetX + fixedWindow.Left - _deviceClipBounds.Width / 2f;

            float renderHeight = _workingImage.Height * originalScalar;
            _currentImageRenderTop = _deviceClipBounds.Height / 2f - renderHeight / 2 + _imageTranslationY;
            float imageOffsetY = (_currentImageRenderTop - _currentCropWindow.Top) * scaleAdjustment;
            _imageTranslationY = _workingImage.Height * _scale / 2 + imageOffsetY + fixedWindow.Top - _deviceClipBounds.Height / 2f;

            // Replaced last, because the offsets above read the window's old Left and Top.
            _currentCropWindow.SetActualRect(fixedWindow, MinCropWidth, MinCropHeight);
        }

        /// <summary>
        /// Insets the canvas by CropMargin, then shifts the resulting rect so its center matches
        /// the canvas center.
        /// </summary>
        private AdjustableRect GetCropWindow(SKSizeI size, float minAspectRatio, float maxAspectRatio)
        {
            AdjustableRect window = new AdjustableRect(left: size.Width * (float)CropMargin.Left,
                                                          top: size.Height * (float)CropMargin.Top,
                                                          right: size.Width * (1 - (float)CropMargin.Right),
                                                          bottom: size.Height * (1 - (float)CropMargin.Bottom),
                                                          minAspectRatio, maxAspectRatio,
                                                          MinCropWidth, MinCropHeight);


            // Integer halves, so on a 1001-pixel-wide canvas centerX is 500. A window centered at
            // 500.5 then shifts by -0.5.
            int centerX = size.Width / 2;
            int centerY = size.Height / 2;
            float deltaX = centerX - window.CenterX;
            float deltaY = centerY - window.CenterY;

            window.Translate(deltaX, deltaY);
            return window;
        }
        /// <summary>
        /// Only flags the work. The scale is recomputed on the next Render, not here.
        /// </summary>
        private void InvalidateScale()
        {
            _isScaleDirty = true;
            InvalidateSurface();
        }
        private void InvalidateCrop()
        {
            _isCropDirty = true;
            InvalidateSurface();
        }
        /// <summary>
        /// Uses the smaller ratio so the whole image fits. A 600×400 area and a 1200×1200 image
        /// give min(0.5, 0.333) = 0.333. Float division by a zero size yields infinity rather than
        /// throwing. The catch logs other exceptions, such as a null working image, and returns 0.
        /// </summary>
        private float ScaleToFit(SKSize size)
        {
            try
            {
                float scaleX = (float)size.Width / _workingImage.Width;
                float scaleY = (float)size.Height / _workingImage.Height;
                return Math.Min(scaleX, scaleY);
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error("SkiaImageEditor", $"Error calculating ScaleToFit scale {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
                return 0;
            }
        }
        /// <summary>
        /// Draws grid lines and corner handles over the crop window using the grid paint.
        /// </summary>
        private void DrawGrid(SKCanvas canvas)
        {
            // With HorizontalBarCount 2 there are 4 lines, spaced at a third of the width. With 0,
            // only the two edges are drawn.
            int hBars = HorizontalBarCount + 2; //2 edge bars
            int vBars = VerticalBarCount + 2;
            float left = _currentCropWindow.Left;
            float top = _currentCropWindow.Top;
            float right = _currentCropWindow.Right;
            float bottom = _currentCropWindow.Bottom;
            float gapX = (right - left) / (hBars - 1);
            float gapY = (bottom - top) / (vBars - 1);

            for (int i = 0; i < hBars; i++)
                canvas.DrawLine(
                (float)left + (i * gapX),
                (float)top,
                (float)left + (i * gapX),
                (float)bottom,
                _gridPaint);
            for (int i = 0; i < vBars; i++)
                canvas.DrawLine(
                (float)left,
                (float)top + (i * gapY),
                (float)right,
                (float)top + (i * gapY),
                _gridPaint);

            // Radius-15 circles mark the four corners that ProcessTapStart can hit-test.
            canvas.DrawCircle(left, top, 15, _gridPaint);
            canvas.DrawCircle(right, top, 15, _gridPaint);
            canvas.DrawCircle(left, bottom, 15, _gridPaint);
            canvas.DrawCircle(right, bottom, 15, _gridPaint);
        }

        /// <summary>
        /// Dims everything outside the crop rect with the mask paint. InverseWinding fills the area
        /// outside the path rather than inside it.
        /// </summary>
        private void DrawCropWindow(SKCanvas canvas, SKRect cropRect)
        {
            // The path is reused to avoid reallocating it each frame. Reset also restores the
            // default fill type, so the fill type is set again.
            _cropPath.Reset();
            _cropPath.FillType = SKPathFillType.InverseWinding;
            _cropPath.AddRect(cropRect, SKPathDirection.CounterClockwise);
            canvas.DrawPath(_cropPath, _cropWindowPaint);
        }

        /// <summary>
        /// 6×6 checkerboard over the crop window. Cells alternate by the parity of i + j, so the
        /// top-left cell is white.
        /// </summary>
        private void DrawTransparencyGrid(SKCanvas canvas)
        {
            SKRect r = _currentCropWindow.ActualRect;
            float cellWidth = r.Width / 6;
            float cellHeight = r.Height / 6;
            for (int i = 0; i < 6; i++)
                for (int j = 0; j < 6; j++)
                    canvas.DrawRect(r.Left + i * cellWidth, r.Top + j * cellHeight, cellWidth, cellHeight, (i + j) % 2 == 0 ? _transparencyWhitePaint : _transparencyGrayPaint);
        }

        /// <summary>
        /// Draws the image centered on the canvas center plus the pan offset. SKAutoCanvasRestore
        /// undoes the translation afterwards.
        /// </summary>
        private void DrawBitmap(SKCanvas canvas)
        {
            using (new SKAutoCanvasRestore(canvas))
            {
                float width = _workingImage.Width * _scale;
                float height = _workingImage.Height * _scale;
                // The image is drawn around the origin after this translation, so scaling happens
                // about the image's own center.
                canvas.Translate(_deviceClipBounds.Width / 2 + _imageTranslationX, _deviceClipBounds.Height / 2 + _imageTranslationY);
                canvas.DrawBitmap(_workingImage, new SKRect(-width / 2, -height / 2, width / 2, height / 2));
            }
        }

        /// <summary>
        /// Copies the region under the crop window from the working image into ImageResult and
        /// stretches it to the output size. A 2:3 region is therefore distorted into the default
        /// square output.
        /// </summary>
        private void UpdateImageResult()
        {
            // Created only once, so later changes to OutputImageWidth or OutputImageHeight are not
            // applied to an existing result.
            if (ImageResult == null)
                ImageResult = new SKBitmap(OutputImageWidth, OutputImageHeight);

            SKRect cropRegion = MapCropRegionToBitmap();

            using (SKCanvas canvas = new SKCanvas(ImageResult))
            {
                canvas.Clear();
                canvas.DrawBitmap(_workingImage, cropRegion, new SKRect(0, 0, OutputImageWidth, OutputImageHeight));
            }

            // The bitmap was changed in place rather than reassigned, so listeners are notified
            // explicitly.
            RaisePropertyChanged(() => ImageResult);
        }
        /// <summary>
        /// Returns a new bitmap rotated by (orientation % 4) × 90 degrees. Orientation 1 turns a
        /// 400×300 image into a 300×400 bitmap.
        /// </summary>
        private SKBitmap RotateImage(SKBitmap image, int orientation)
        {
            int angle = (orientation % 4) * 90;
            int width = angle % 180 == 0 ? image.Width : image.Height;
            int height = angle % 180 == 0 ? image.Height : image.Width;
            SKBitmap rotatedImage = new SKBitmap(width, height);
            using SKCanvas canvas = new SKCanvas(rotatedImage);
            canvas.Clear();
            // Moving to the new center, rotating, and then offsetting by half the source size
            // rotates the image about its own center.
            canvas.Translate(width / 2f, height / 2f);
            canvas.RotateDegrees(angle);
            canvas.Translate(-image.Width / 2f, -image.Height / 2f);
            canvas.DrawBitmap(image, SKPoint.Empty);
            return rotatedImage;
        }
        private SKRect MapCropRegionToBitmap() //aspect should still be maintained between selectedRect & mappedRect, otherwise result will have both a scale and a skew.
        {
            // Example: a 1000-wide canvas, a 2000-wide image and scale 0.25 render it 500 wide
            // from x = 250. A window starting at x = 300 and 400 wide maps to bitmap x = 200 and
            // width 1600.
            float width = _workingImage.Width * _scale;
            float height = _workingImage.Height * _scale;
            float left = _deviceClipBounds.Width / 2 - width / 2 + _imageTranslationX; //need to see where crop align on the canvas
            float top = _deviceClipBounds.Height / 2 - height / 2 + _imageTranslationY;
            float dragOffsetX = _currentCropWindow.Left - left;
            float xInBitmapPixelSpace = dragOffsetX / _scale;// divide canvas space by bitmap-to-canvas scale to map to bitmap space
            float dragOffsetY = _currentCropWindow.Top - top;
            float yInBitmapPixelSpace = dragOffsetY / _scale;
            return new SKRect(xInBitmapPixelSpace, yInBitmapPixelSpace, xInBitmapPixelSpace + _currentCropWindow.Width / _scale, yInBitmapPixelSpace + _currentCropWindow.Height / _scale);
        }

        #region BaseClass Overrides
        /// <summary>
        /// Reacts to each editor property before the base notification, so listeners see updated
        /// internal state.
        /// </summary>
        public override Task RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (propertyName == nameof(Image))
            {
                // Panning is reset because the old offsets refer to the previous image's size.
                _imageTranslationX = 0;
                _imageTranslationY = 0;
                if (Image != null)
                    _workingImage = RotateImage(Image, Orientation);
                InvalidateScale();
            }
            else if (propertyName == nameof(CropMargin))
            {
                InvalidateCrop();
            }
            else if (propertyName == nameof(HorizontalBarCount))
            {
                InvalidateSurface();
            }
            else if (propertyName == nameof(VerticalBarCount))
            {
                InvalidateSurface();
            }
            else if (propertyName == nameof(MaskAlpha))
            {
                // MaskAlpha 0.4 gives 102. Values above 1 are clamped to 255, and negatives are
                // made positive by Abs.
                byte alpha = (byte)Min(255d, Abs(MaskAlpha * 255d));
                _cropWindowPaint = new SKPaint()
                {
                    Style = SKPaintStyle.Fill,
                    Color = Black.WithAlpha(alpha)
                };
                InvalidateSurface();
            }
            else if (propertyName == nameof(CanEdit))
            {
                // Switching edit mode shows the unrotated source image.
                _workingImage = Image;
                if (!CanEdit)
                {
                    _imageTranslationX = 0;
                    _imageTranslationY = 0;
                    // When the value changes, this re-enters the override through the Orientation
                    // branch, which rebuilds the working copy at 0 turns.
                    Orientation = 0;
                }
                InvalidateSurface();
            }
            else if (propertyName == nameof(Orientation))
            {
                // Each orientation change starts a fresh unpanned view of a newly rotated copy.
                _imageTranslationX = 0;
                _imageTranslationY = 0;
                if (Image != null)
                    _workingImage = RotateImage(Image, Orientation);
                // Reads the crop window and working image, so it runs only once there is an image
                // and at least one render.
                if (_workingImage != null && _currentCropWindow != null)
                    UpdateImageResult(); //puts rotated image on display
                InvalidateSurface();
            }
            else if (propertyName == nameof(GridLineColor))
            {
                // Rebuilt on each color change, using the thickness set at that moment.
                _gridPaint = new SKPaint()
                {
                    Style = SKPaintStyle.Fill,
                    Color = GridLineColor,
                    IsAntialias = true,
                    StrokeWidth = GridLineThickness
                };
            }

            // The base notification runs after the internal updates above.
            return base.RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Null-safe request to the host to redraw. The actual drawing happens in Render.
        /// </summary>
        private void InvalidateSurface()
        {
            _invalidateAction?.Invoke();
        }

        #endregion

        #region GestureHandlers
        /// <summary>
        /// Accepts bounds in either order. Clamp(20, 10, -10) gives 10 and Clamp(5, 10, -10) gives
        /// 5, which is why callers can pass the bottom bound first.
        /// </summary>
        private float Clamp(float val, float a, float b) => Math.Max(Math.Min(a, b), Min(val, Math.Max(a, b)));

        /// <summary>
        /// Handles one movement step of a drag. It pans the image or window, or moves a grabbed
        /// corner to the finger, depending on the target chosen at touch start.
        /// </summary>
        public void ProcessPan(PanEventArgs args)
        {
            // Touch positions are converted to canvas pixels before any comparison with the crop
            // window.
            float newPointX = args.NewPoint.X * _contentScalingFactor;
            float newPointY = args.NewPoint.Y * _contentScalingFactor;
            float xPrevPoint = args.PreviousPoint.X * _contentScalingFactor;
            float yPrevPoint = args.PreviousPoint.Y * _contentScalingFactor;
            if (IsDragging)
            {
                switch (_activeFingerTarget)
                {
                    case AdjustableRect.RectRegion.None:
                        if (AllowedModes.HasFlag(InteractionMode.CanDrag))
                        {
                            float horizontalDelta = newPointX - xPrevPoint;
                            float verticalDelta = newPointY - yPrevPoint;
                            // Recomputes the image's on-screen top-left from the scale and
                            // translation, matching DrawBitmap.
                            _currentImageRenderLeft = _deviceClipBounds.Width / 2 - _workingImage.Width * _scale / 2 + _imageTranslationX;
                            _currentImageRenderTop = _deviceClipBounds.Height / 2 - _workingImage.Height * _scale / 2 + _imageTranslationY;
                            // Slack allowed past each image edge, proportional to the window's
                            // size.
                            float xScale = _currentCropWindow.Width * DragExtendedScalar;
                            float yScale = _currentCropWindow.Height * DragExtendedScalar;

                            if (!IsCropWindowFixed)
                            {
                                if (!IgnoreDragExtendedScalar)
                                {
                                    // Bounds keep the moved window inside the rendered image plus
                                    // slack. With the image's left edge at 100, the window's left
                                    // at 300 and no slack, the window may move at most 200 px
                                    // left.
                                    float leftX = _currentImageRenderLeft - _currentCropWindow.Left - xScale;
                                    float rightX = _currentImageRenderLeft + _workingImage.Width * _scale - _currentCropWindow.Right + xScale;
                                    horizontalDelta = Clamp(horizontalDelta, leftX, rightX);
                                    float topY = _currentImageRenderTop - _currentCropWindow.Top - yScale;
                                    float bottomY = _currentImageRenderTop + _workingImage.Height * _scale - _currentCropWindow.Bottom + yScale;
                                    verticalDelta = Clamp(verticalDelta, bottomY, topY);
                                }
                                _currentCropWindow.Translate(horizontalDelta, verticalDelta);
                            }
                            else
                            {
                                if (!IgnoreDragExtendedScalar)
                                {
                                    // Mirrored bounds for moving the image: it may shift only
                                    // until its edge, plus slack, meets the window's opposite
                                    // edge.
                                    float leftX = _currentCropWindow.Right - (_currentImageRenderLeft + _workingImage.Width * _scale) - xScale;
                                    float rightX = _currentCropWindow.Left - _currentImageRenderLeft + xScale;
                                    horizontalDelta = Clamp(horizontalDelta, leftX, rightX);
                                    float topY = _currentCropWindow.Bottom - (_currentImageRenderTop + _workingImage.Height * _scale) - yScale;
                                    float bottomY = _currentCropWindow.Top - _currentImageRenderTop + yScale;
                                    verticalDelta = Clamp(verticalDelta, bottomY, topY);
                                }
                                // Accumulates into the translation that DrawBitmap and the crop
                                // mapping read.
                                _imageTranslationX += horizontalDelta;
                                _imageTranslationY += verticalDelta;
                            }
                        }
                        break;
                    case AdjustableRect.RectRegion.TopLeft:
                        // The grabbed corner follows the finger, subject to the minimum crop size.
                        if (AllowedModes.HasFlag(InteractionMode.CanResizeCropWindow))
                            _currentCropWindow.SetRegion(AdjustableRect.RectRegion.TopLeft, newPointX, newPointY, _minCropWidth, _minCropHeight);
                        break;
                    case AdjustableRect.RectRegion.TopRight:
                        if (AllowedModes.HasFlag(InteractionMode.CanResizeCropWindow))
                            _currentCropWindow.SetRegion(AdjustableRect.RectRegion.TopRight, newPointX, newPointY, _minCropWidth, _minCropHeight);
                        break;
                    case AdjustableRect.RectRegion.BottomLeft:
                        if (AllowedModes.HasFlag(InteractionMode.CanResizeCropWindow))
                            _currentCropWindow.SetRegion(AdjustableRect.RectRegion.BottomLeft, newPointX, newPointY, _minCropWidth, _minCropHeight);
                        break;
                    case AdjustableRect.RectRegion.BottomRight:
                        if (AllowedModes.HasFlag(InteractionMode.CanResizeCropWindow))
                            _currentCropWindow.SetRegion(AdjustableRect.RectRegion.BottomRight, newPointX, newPointY, _minCropWidth, _minCropHeight);
                        break;
                }
            }
            // A redraw is requested on every pan event, whether or not anything moved.
            _invalidateAction();
        }

        /// <summary>
        /// Multiplies the scale by the ratio of the new to the previous finger distance from the
        /// pivot. Moving from 100 px to 120 px gives ×1.2. Being a ratio, the result does not
        /// depend on units, so the content scaling factor is not applied. The zoom centers on the
        /// image's render center, not the pivot.
        /// </summary>
        public void ProcessPinch(PinchEventArgs args)
        {
            // Only movement events change the scale. Start and end events are ignored.
            if (args.TouchActionType != TouchActionType.Moved)
                return;

            Vector2 prevPinch = args.PreviousPoint.ToVector2();
            Vector2 newPinch = args.NewPoint.ToVector2();
            Vector2 pivot = args.PivotPoint.ToVector2();
            Vector2 prevPinchOriginSpace = prevPinch - pivot;
            Vector2 newPintOriginSpace = newPinch - pivot;
            // Once set, IsScaling stays true until ProcessTapEnd, and it blocks new drags from
            // starting.
            IsScaling |= AllowedModes.HasFlag(InteractionMode.CanScale) && _workingImage != null;
            if (IsScaling)
            {
                // oldPinchScaled has the previous distance, so the following line works out to new
                // distance divided by previous distance.
                float oldToNew = prevPinchOriginSpace.Length() / newPintOriginSpace.Length();
                Vector2 oldPinchScaled = new Vector2((oldToNew * newPintOriginSpace.X), (oldToNew * newPintOriginSpace.Y));
                float newPinchScalar = newPintOriginSpace.Length() / oldPinchScaled.Length();
                _scale *= newPinchScalar;
                _invalidateAction();
            }
        }

        public void SetContentScalingFactor(float contentScalingFactor)
        {
            _contentScalingFactor = contentScalingFactor;
        }

        /// <summary>
        /// Resets panning and fits the scale to the current window, then refits the window into the
        /// ideal frame.
        /// </summary>
        public void ProcessDoubleTap(TapEventArgs args)
        {
            _activeFingerTarget = AdjustableRect.RectRegion.None;
            _imageTranslationX = 0;
            _imageTranslationY = 0;
            if (_workingImage == null || _currentCropWindow == null)
                return;
            _scale = ScaleToFit(_currentCropWindow.Size);
            // Marks the scale dirty so the next Render refits it to the window as resized by
            // FixCropWindow.
            _isScaleDirty = true;
            FixCropWindow();
        }

        public void ProcessTapStart(TapEventArgs args)
        {
            // A second finger during a drag or pinch does not restart the gesture.
            if (IsDragging || IsScaling)
                return;

            // Corner resizing also requires CanDrag, because the target is chosen only when
            // dragging starts.
            IsDragging = AllowedModes.HasFlag(InteractionMode.CanDrag) && _workingImage != null;
            if (IsDragging)
                _activeFingerTarget = _currentCropWindow.GetTarget(args.ViewPoint.X * _contentScalingFactor, args.ViewPoint.Y * _contentScalingFactor, FingerTolerance);
        }

        /// <summary>
        /// Ends every gesture and commits the crop. It does nothing when there is no working image,
        /// so the flags stay set.
        /// </summary>
        public void ProcessTapEnd(TapEventArgs args)
        {
            if (_workingImage != null)
            {
                IsDragging = false;
                IsScaling = false;
                _activeFingerTarget = AdjustableRect.RectRegion.None;
                // The window is refitted before the output is built, so ImageResult reflects the
                // final framing.
                FixCropWindow();
                UpdateImageResult();
            }
        }
        #endregion
    }
}
