using SkiaSharp;

namespace SolsaVel.Core.Services.Essentials
{
    /// <summary>
    /// Success is zero, so a default PickerResult reads as Success.
    /// </summary>
    public enum PickerResult
    {
        /// <summary>
        /// The picking succeeded.
        /// </summary>
        Success,
        /// <summary>
        /// The picking was cancelled by the user.
        /// </summary>
        Cancelled,
        /// <summary>
        /// Picking is not supported by the device.
        /// </summary>
        NotSupported,
        /// <summary>
        /// Permission to perform the operation was denied and the user did not grant permission.
        /// </summary>
        PermissionDenied,
        /// <summary>
        /// An unknown error occurred.
        /// </summary>
        Error
    }

    public interface IMediaPickerService
    {
        /// <summary>
        /// The image is nullable, so callers must handle null. Outcomes are reported by calling
        /// onError with a PickerResult.
        /// </summary>
        Task<SKImage?> PickPhoto(string destinationFilePath, Action<PickerResult> onError);
    }
}
