/*
 * Saves SkiaSharp bitmaps as PNG, JPG, thumbnails or to a path, each returning a string. It also
 * supplies the banner, blocked icon, logo, target tick and source-named bitmaps.
 */
using SkiaSharp;

namespace SolsaVel.Core.Services;

public interface IExportBitmapHandler
{
    string ExportAndSaveBitmapToPng(SKBitmap bitmap, string filename);
    string ExportAndSaveBitmapToJpg(SKBitmap bitmap, string filename);
    string SaveThumbnail(SKBitmap bitmap, string filename);
    string SaveBitmap(SKBitmap bitmap, string path);
    SKBitmap GetBannerExportBitmap();
    SKBitmap GetBlockedIconBitmap();
    SKBitmap GetBitmap(string source);
    SKBitmap GetLogoBitmap();
    SKBitmap GetTargetTickBitmap();
}
