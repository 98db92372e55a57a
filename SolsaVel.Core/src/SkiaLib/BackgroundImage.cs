/*
 * Keeps a background picture as JPEG bytes plus a matrix placing it on the canvas, decoding the
 * bytes into an SKImage only when Image is read. Encode and Reset fit the picture into the
 * camera's canvas and copy the result into EditMatrix, which TransformEdit changes during editing.
 * Keys from older saved files are collected in _additionalData and turned into Matrix and Data by
 * OnDeserialized, which sets IsLegacySpace. FixLegacySpace must then be called to move that matrix
 * into world space.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Runtime.Serialization;
using SolsaVel.Core.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolsaVel.Core.Logging;
using SkiaSharp;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.Utilities;
using SolsaVel.Core.SkiaLib.Camera;
using BravaFen;

namespace SolsaVel.Core.SkiaLib
{
    public class BackgroundImage : IDisposable
    {

        /// <summary>
        /// Encode, Crop and Dispose reset this so the next Image read decodes the current Data.
        /// While Data is null the getter returns null and retries on every read.
        /// </summary>
        private SKImage _image = null;
        [JsonIgnore]
        public SKImage Image { get => _image ?? (_image = Decode()); }


        /// <summary>
        /// Set by OnDeserialized when the legacy rectangle keys are read; FixLegacySpace clears it
        /// after converting, so the conversion runs once.
        /// </summary>
        [JsonIgnore]
        public bool IsLegacySpace { get; set; } = false;

        public SKMatrix Matrix { get; set; } = SKMatrix.Identity;

        public byte[] Data { get; set; } = null;

        /// <summary>
        /// Matrix is rebuilt from scratch, and the rotation is post-concatenated, so it turns the
        /// already centred image about the origin. The passed image is not kept; Image later
        /// decodes the new JPEG bytes.
        /// </summary>
        public void Encode(SKImage image, SkiaCamera camera, float existingRotation)
        {
            _image = null;
            Data = image.Encode(SKEncodedImageFormat.Jpeg, 90)?.ToArray();
            Matrix = StartingMatrix(new SizeF(image.Width, image.Height), camera);
            Matrix = Matrix.PostConcat(SKMatrix.CreateRotation(existingRotation));
            InitialiseEditMode();
        }

        public void Reset(SkiaCamera camera, float existingRotation)
        {
            if (Image == null) return;

            Matrix = StartingMatrix(new SizeF(Image.Width, Image.Height), camera);
            Matrix = Matrix.PostConcat(SKMatrix.CreateRotation(existingRotation));
            InitialiseEditMode();
        }

        public void InitialiseEditMode()
        {
            EditMatrix = SkiaLibUtils.Copy(Matrix);
        }

        public float? Opacity { get; set; } = 1;
        public bool? Visible { get; set; } = true;



        [JsonIgnore]
        public SKMatrix EditMatrix { get; set; } = SKMatrix.Identity;

        [JsonIgnore]
        public SKRect EditClipRegion { get; set; } = SKRect.Empty;

        /// <summary>
        /// Wraps the result of ResizeImage on the decoded bitmap rather than the bitmap itself;
        /// only the Image getter calls this.
        /// </summary>
        private SKImage Decode()
        {
            if (Data == null) return null;

            using (var decodedimage = SKBitmap.Decode(Data))
            {
                return SKImage.FromBitmap(decodedimage.ResizeImage());
            }
        }


        public void Dispose()
        {
            _image?.Dispose();
            _image = null;

            Data = null;
        }

        public void Crop(SKRectI subRect)
        {
            try
            {
                // Skips when subRect is at least as large as the image in both directions. It also
                // skips when nothing is decoded yet, since the fallback then compares subRect with
                // itself. Example: on a 400x300 image, 400x300 is skipped and 400x200 is cropped.
                if (subRect.Width >= (_image?.Width ?? subRect.Width) &&
                    subRect.Height >= (_image?.Height ?? subRect.Height))
                    return;

                using (var newImage = _image?.Subset(subRect))
                {
                    if (newImage == null) return;

                    // Clearing the cache makes the next Image read decode the cropped bytes.
                    // Matrix is left as it is, and a null encode keeps the old Data.
                    _image?.Dispose();
                    _image = null;

                    Data = newImage?.Encode(SKEncodedImageFormat.Jpeg, 90)?.ToArray() ?? Data;
                }

            }
            catch (Exception ex)
            {
                Logger.Singleton.Warn(nameof(BackgroundImage), "Error trying to crop image -> " + ex.Message);
                Logger.Singleton.LogSilentException(ex);
            }
        }

        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            try
            {
                // JValue never has child values, so any scalar BackgroundImageInfo, null included,
                // skips all legacy handling, opacity and visibility too; the finally block still
                // runs.
                if (_additionalData.ContainsKey("BackgroundImageInfo") && _additionalData["BackgroundImageInfo"] is JValue imageInfo && !imageInfo.HasValues) return;

                // An explicit cast throws on an incompatible token; the catch logs it and abandons
                // the remaining keys.
                if (_additionalData.TryGetValue("BackgroundOpacity", out var OpacityToken))
                    Opacity = (float)OpacityToken;

                if (_additionalData.TryGetValue("ShouldRenderBackground", out var visibleToken))
                    Visible = (bool)visibleToken;

                // Legacy Support
                if (_additionalData.TryGetValue("BackgroundImageRectPosition", out var bgBounds) && bgBounds.HasValues)
                {
                    var recpos = bgBounds.ToObject<(float, float, float, float)>();
                    var bgImageRect = new SKRect(recpos.Item1, recpos.Item2, recpos.Item3, recpos.Item4);

                    SKMatrix? measurementCanvas = null;
                    if (_additionalData.TryGetValue("MeasurementCanvasMatrix", out var mToken) && mToken is not null && mToken.HasValues)
                    {
                        // A canvas matrix is used only when Values holds exactly nine numbers.
                        // Otherwise it stays null and ConvertLegacyOrientationData treats it as
                        // identity.
                        var MeasurementCanvasMatrix = mToken["Values"]?.ToObject<float[]>();
                        if (MeasurementCanvasMatrix != null && MeasurementCanvasMatrix.Length == 9)
                            measurementCanvas = new SKMatrix(MeasurementCanvasMatrix);
                    }

                    SKMatrix? backgroundCanvas = null;
                    if (_additionalData.TryGetValue("BackgroundCanvasMatrix", out var bToken) && bToken is not null && bToken.HasValues)
                    {
                        var BackgroundCanvasMatrix = bToken["Values"]?.ToObject<float[]>();
                        if (BackgroundCanvasMatrix != null && BackgroundCanvasMatrix.Length == 9)
                            backgroundCanvas = new SKMatrix(BackgroundCanvasMatrix);
                    }

                    Matrix = ConvertLegacyOrientationData(measurementCanvas, backgroundCanvas, bgImageRect);
                    IsLegacySpace = true;
                }

                if (_additionalData.TryGetValue("BackgroundImageInfo", out var dataToken) && dataToken.HasValues)
                {
                    var BackgroundImageInfo = dataToken.ToObject<(int Width, int Height, byte[] Image)?>();

                    Data = BackgroundImageInfo?.Image;
                    // Must follow the rectangle conversion. Appending the 1/Width, 1/Height scale
                    // makes Matrix take pixel coordinates, so with Width 800, pixel 800 becomes 1
                    // before the unit-square mapping. A missing size scales by 1.
                    Matrix = SKMatrix.Concat(Matrix, SKMatrix.CreateScale(1f / (BackgroundImageInfo?.Width ?? 1), 1f / (BackgroundImageInfo?.Height ?? 1)));
                }
            }
            catch (Exception e)
            {
                Logger.Singleton.Error(nameof(BackgroundImage), "Failed to deserialise " + e.Message);
                Logger.Singleton.LogSilentException(e);
            }
            finally
            {
                // Emptied even after failure, because extension data is written back on
                // serialization and the legacy keys would reappear.
                _additionalData?.Clear();
            }
        }

        /// <summary>
        /// Returns inverse(measurement) × background × translate(left, top) × scale(width, height).
        /// A unit-square point goes to the stored rectangle, then through the background canvas,
        /// then out of measurement-canvas space. Example: rect (10,20,110,70) with identity
        /// canvases sends (1,1) to (110,70). A non-invertible measurement matrix gives identity.
        /// </summary>
        static SKMatrix ConvertLegacyOrientationData(SKMatrix? MeasurementCanvasMatrix,
                                                     SKMatrix? BackgroundCanvasMatrix,
                                                     SKRect BackgroundImageRectPosition)
        {
            var oldMatrix = SKMatrix.Identity;

            var _MeasurementCanvasMatrix = MeasurementCanvasMatrix ?? SKMatrix.Identity;
            var _BackgroundCanvasMatrix = BackgroundCanvasMatrix ?? SKMatrix.Identity;

            if (!_MeasurementCanvasMatrix.TryInvert(out var inverseMeasurementCanvasMatrix)) return oldMatrix;

            var v = SKMatrix.Concat(inverseMeasurementCanvasMatrix, _BackgroundCanvasMatrix);

            oldMatrix = SKMatrix.Concat(oldMatrix, v);

            var rec = BackgroundImageRectPosition;
            var m = SKMatrix.Identity;

            m = m.PreConcat(SKMatrix.CreateTranslation(rec.Left, rec.Top));
            m = m.PreConcat(SKMatrix.CreateScale(rec.Width, rec.Height));

            oldMatrix = SKMatrix.Concat(oldMatrix, m);

            return oldMatrix;
        }

        /// <summary>
        /// Read right to left: pixels scale to 0..1, shift by -0.5 to centre on the origin, then
        /// scale by (x, y). Width is 1 and height is the image aspect mw, unless mw exceeds 95% of
        /// the canvas aspect; then height is capped and width shrinks to keep the aspect. Example:
        /// 100x200 on a 1000x800 canvas gives mw 2 and cw 0.76, so y is 0.76 and x is 0.38.
        /// </summary>
        private static SKMatrix StartingMatrix(SizeF size, SkiaCamera camera)
        {
            float mw = size.Height / size.Width;

            float cw = camera.CanvasBounds.Height * .95f / camera.CanvasBounds.Width;

            float x = 1;
            float y = mw;
            if (mw > cw)
            {
                y = cw;
                x = 1 / mw * y;
            }

            var final = SKMatrix.Identity;

            final = SKMatrix.Concat(final, SKMatrix.CreateScale(x, y));
            final = SKMatrix.Concat(final, SKMatrix.CreateTranslation(-.5f, -.5f));
            final = SKMatrix.Concat(final, SKMatrix.CreateScale(1 / size.Width, 1 / size.Height));

            return final;
        }

        [JsonExtensionData]
        readonly IDictionary<string, JToken> _additionalData = new Dictionary<string, JToken>();


        /// <summary>
        /// Copies the bytes (an empty array becomes null) and both matrices. The clone has no
        /// decoded image and IsLegacySpace false.
        /// </summary>
        public BackgroundImage Clone()
        {
            byte[] copyarray = null;
            if (Data?.Length > 0)
            {
                copyarray = new Byte[Data.Length];
                Array.Copy(Data, copyarray, copyarray.Length);

            }

            return new BackgroundImage
            {
                Matrix = SkiaLibUtils.Copy(Matrix),
                EditMatrix = SkiaLibUtils.Copy(EditMatrix),
                Opacity = Opacity,
                Visible = Visible,
                Data = copyarray
            };
        }

        /// <summary>
        /// Pre-concatenating applies transform before the current edit, in image space;
        /// post-concatenating applies it after, in output space.
        /// </summary>
        public void TransformEdit(SKMatrix transform, bool preConcat = false)
        {
            EditMatrix = preConcat ? EditMatrix.PreConcat(transform) : EditMatrix.PostConcat(transform);
        }
    
        public void FixLegacySpace(SkiaCamera camera, List<SkiaLayerData> layers)
        {

            if (!IsLegacySpace) return;
            if (!layers?.Any() ?? true) return;

            BravodexPoint minX = null;
            BravodexPoint maxX = null;
            BravodexPoint minY = null;
            BravodexPoint maxY = null;

            // Keeps the points with the smallest and largest display X and Y. With no points at
            // all, minX stays null and the method stops.
            foreach (var point in layers.SelectMany(x => x.Points))
            {
                if (minX == null || point.ProjXYZ_Display[0] < minX.ProjXYZ_Display[0]) minX = point;
                if (maxX == null || point.ProjXYZ_Display[0] > maxX.ProjXYZ_Display[0]) maxX = point;

                if (minY == null || point.ProjXYZ_Display[1] < minY.ProjXYZ_Display[1]) minY = point;
                if (maxY == null || point.ProjXYZ_Display[1] > maxY.ProjXYZ_Display[1]) maxY = point;
            }

            if (minX == null) return;

            var left = minX.ProjXYZ_Display.ToVector2().FlipY();
            var right = maxX.ProjXYZ_Display.ToVector2().FlipY();
            var bottom = minY.ProjXYZ_Display.ToVector2().FlipY();
            var top = maxY.ProjXYZ_Display.ToVector2().FlipY();

            // A clone is reset to frame the world bounds, so the live camera is not moved.
            var worldCamera = camera.ActiveCamera.Clone();
            worldCamera.Reset(camera.WorldBounds, 0);
            worldCamera.LookAt(camera.WorldBounds);

            var worldLeft = minX.ToProjVector2(worldCamera);
            var worldRight = maxX.ToProjVector2(worldCamera);
            var worldBottom = minY.ToProjVector2(worldCamera);
            var worldTop = maxY.ToProjVector2(worldCamera);

            var displaySpace = new SKRect(left.X, bottom.Y, right.X, top.Y);
            var worldSpace = new SKRect(worldLeft.X, worldBottom.Y, worldRight.X, worldTop.Y);

            // Maps the display rectangle onto the world one: subtract the display corner, scale by
            // the size ratio, then add the world corner. Example: display X 0..200 onto world
            // 10..60 sends 200 to 200 × 0.25 + 10 = 60.
            var identity = SKMatrix.Identity;
            identity = SKMatrix.Concat(identity, SKMatrix.CreateTranslation(worldSpace.Left, worldSpace.Bottom));
            identity = SKMatrix.Concat(identity, SKMatrix.CreateScale(worldSpace.Width / displaySpace.Width, worldSpace.Height / displaySpace.Height));
            identity = SKMatrix.Concat(identity, SKMatrix.CreateTranslation(-displaySpace.Left, -displaySpace.Bottom));

            // Left-concatenated, so this runs after the existing Matrix. Clearing the flag stops a
            // second call from applying it again.
            Matrix = SKMatrix.Concat(identity, Matrix);
            IsLegacySpace = false;
        }

    }
}
