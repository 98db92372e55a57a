// The head's photo picker: the core's, turning the photo upright by its EXIF orientation.
using SkiaSharp;

namespace SolsaVel.Droid.Services
{
    public class MediaPickerService : Core.Services.Essentials.MediaPickerService
    {
        protected override int GetImageRotation(string path)
        {
            using var codec = SKCodec.Create(path);
            return codec?.EncodedOrigin switch { SKEncodedOrigin.RightTop => 90, SKEncodedOrigin.BottomRight => 180, SKEncodedOrigin.LeftBottom => 270, _ => 0 };
        }
    }
}
