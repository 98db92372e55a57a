/*
 * Lets the user pick a photo, copies it to a given file path, and returns it as a SkiaSharp image
 * that has been resized and turned upright. PickPhoto calls the overridable DoPickPhotoAsync,
 * copies the picked stream to disk in LoadPhotoAsync, then decodes that file in LoadSKImage. The
 * rotation comes from the platform subclass through GetImageRotation. Every failure returns null
 * and reports a PickerResult through the optional onError callback.
 */
using SkiaSharp;

using System;
using System.IO;
using System.Threading.Tasks;

using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace SolsaVel.Core.Services.Essentials
{
    public abstract class MediaPickerService : IMediaPickerService
    {
        /// <summary>
        /// Returns null for cancellation and for every caught exception. onError receives
        /// Cancelled, NotSupported, PermissionDenied or Error so the caller can choose a message.
        /// </summary>
        public async Task<SKImage> PickPhoto(string destinationFilePath, Action<PickerResult> onError)
        {
            try
            {
                FileResult photo = await DoPickPhotoAsync();

                bool success = await LoadPhotoAsync(destinationFilePath, photo);

                // LoadPhotoAsync returns false only when no photo was picked, which is reported as
                // a cancellation.
                if (!success)
                    onError?.Invoke(PickerResult.Cancelled);
                else
                    return LoadSKImage(destinationFilePath);
            }
            catch (FeatureNotSupportedException)
            {
                Logger.Singleton.Error(nameof(MediaPickerService), "Feature not supported");
                onError?.Invoke(PickerResult.NotSupported);
            }
            catch (PermissionException)
            {
                Logger.Singleton.Error(nameof(MediaPickerService), "Permission Denied");
                onError?.Invoke(PickerResult.PermissionDenied);
            }
            catch (Exception ex)
            {
                Logger.Singleton.Error(nameof(MediaPickerService), $"Error picking photo, {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
                onError?.Invoke(PickerResult.Error);
            }

            return null;
        }

        /// <summary>
        /// Virtual so a subclass can supply a different picking source.
        /// </summary>
        protected virtual Task<FileResult> DoPickPhotoAsync() => MediaPicker.PickPhotoAsync();

        private async Task<bool> LoadPhotoAsync(string outputPath, FileResult photo)
        {
            if (photo == null)
                return false;

            // File.Create overwrites any existing file at outputPath, so each pick replaces the
            // previous copy.
            using (var stream = await photo.OpenReadAsync())
            using (var newStream = File.Create(outputPath))
                await stream.CopyToAsync(newStream);

            return true;
        }

        /// <summary>
        /// Reads back the file just written, decodes it, shrinks it with the ResizeImage extension,
        /// and then applies the rotation reported for that file.
        /// </summary>
        private SKImage LoadSKImage(string path)
        {
            using (var stream = File.Open(path, FileMode.Open))
            using (var decoded = SKBitmap.Decode(stream))
            using (var bitmap = decoded?.ResizeImage())
            {
                var rotation = GetImageRotation(path);
                if (rotation != 0)
                {
                    // A quarter turn swaps the sides: rotation 90 on a 1000x800 bitmap needs an
                    // 800x1000 canvas, while 180 keeps 1000x800.
                    var flipped = rotation % 180 != 0;
                    var newWidth = flipped ? bitmap.Height : bitmap.Width;
                    var newHeight = flipped ? bitmap.Width : bitmap.Height;

                    using (var rotated = new SKBitmap(newWidth, newHeight, false))
                    {
                        using (var context = new SKCanvas(rotated))
                        using (var paint = new SKPaint { FilterQuality = SKFilterQuality.Medium, IsAntialias = true })
                        {
                            context.Clear();
                            // Moves the origin to the canvas centre, rotates about it, then
                            // offsets by half the source size so both centres coincide. For 90
                            // degrees on 1000x800: translate (400,500), rotate, translate
                            // (-500,-400).
                            context.Translate(newWidth / 2f, newHeight / 2f);
                            context.RotateDegrees(rotation);
                            context.Translate(-bitmap.Width / 2f, -bitmap.Height / 2f);

                            context.DrawBitmap(bitmap, SKPoint.Empty, paint);
                        }

                        return SKImage.FromBitmap(rotated);
                    }
                }

                return SKImage.FromBitmap(bitmap);
            }
        }

        /// <summary>
        /// Degrees for the file at path, passed straight to RotateDegrees. A value of 0 skips the
        /// rotation path.
        /// </summary>
        protected abstract int GetImageRotation(string path);
    }
}
