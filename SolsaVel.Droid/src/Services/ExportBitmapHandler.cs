// Saves and loads the exports' bitmaps with SkiaSharp: exports in the export folder, thumbnails and the account logo in the
// storage folder. The banner, blocked icon and target tick are drawables of the phone build that this build does not have,
// so those are null and the renderers draw without them.
using System;
using System.IO;
using SkiaSharp;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Services;

namespace SolsaVel.Droid.Services
{
    public class ExportBitmapHandler : IExportBitmapHandler
    {
        readonly IFileSystem _fileSystem;
        readonly IUserAccountController _accountController;

        public ExportBitmapHandler(IFileSystem fileSystem, IUserAccountController accountController)
        {
            _fileSystem = fileSystem;
            _accountController = accountController;
        }

        public string ExportAndSaveBitmapToPng(SKBitmap bitmap, string filename) => SaveBitmap(bitmap, Path.Combine(_fileSystem.ExportPath, filename));
        public string ExportAndSaveBitmapToJpg(SKBitmap bitmap, string filename) => SaveBitmap(bitmap, Path.Combine(_fileSystem.ExportPath, filename));
        public string SaveThumbnail(SKBitmap bitmap, string filename) => SaveBitmap(bitmap, Path.Combine(_fileSystem.StoragePath, filename));

        // The file's extension picks the format: JPEG for .jpg/.jpeg, else PNG.
        public string SaveBitmap(SKBitmap bitmap, string path)
        {
            bool jpeg = path.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using var data = bitmap.Encode(jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, jpeg ? 90 : 100);
            using var file = File.Create(path);
            data.SaveTo(file);
            return path;
        }

        public SKBitmap GetBitmap(string source) => File.Exists(source) ? SKBitmap.Decode(source) : null;
        public SKBitmap GetLogoBitmap() => GetBitmap(Path.Combine(_fileSystem.StoragePath, _accountController.LogoName));
        public SKBitmap GetBannerExportBitmap() => null;
        public SKBitmap GetBlockedIconBitmap() => null;
        public SKBitmap GetTargetTickBitmap() => null;
    }
}
