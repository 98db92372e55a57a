// The file types the head's file picker offers for setting-out imports, as Android MIME types.
using System.Collections.Generic;
using Microsoft.Maui.Devices;
using SolsaVel.Core.Services.Essentials;

namespace SolsaVel.Droid.Services
{
    public class FileTypeProvider : IFileTypeProvider
    {
        public Dictionary<DevicePlatform, IEnumerable<string>> GetCADFileTypes() => new() { { DevicePlatform.Android, new[] { "application/dxf", "image/vnd.dxf", "application/octet-stream" } } };
        public Dictionary<DevicePlatform, IEnumerable<string>> GetCSVFileTypes() => new() { { DevicePlatform.Android, new[] { "text/csv", "text/comma-separated-values", "text/plain" } } };
    }
}
