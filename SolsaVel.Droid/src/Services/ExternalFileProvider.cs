// Reads the files other apps hand over (content or file URIs) through the content resolver; a zip is first copied into the
// zip cache, and CleanUp removes that copy.
using System.IO;
using System.Threading.Tasks;
using Android.App;
using SolsaVel.Core.DeepLink.Handlers.ExternalFile;
using SolsaVel.Core.Services;

namespace SolsaVel.Droid.Services
{
    public class ExternalFileProvider : IExternalFileProvider, IExternalZipProvider
    {
        readonly IFileSystem _fileSystem;
        string _copy;

        public ExternalFileProvider(IFileSystem fileSystem) => _fileSystem = fileSystem;

        static Stream Open(string path) => Application.Context.ContentResolver.OpenInputStream(Android.Net.Uri.Parse(path));

        public byte[] GetData(string absolutePath)
        {
            using var stream = Open(absolutePath);
            using var memory = new MemoryStream();
            stream.CopyTo(memory);
            return memory.ToArray();
        }

        async Task<string> IExternalZipProvider.GetData(string absolutePath)
        {
            Directory.CreateDirectory(_fileSystem.ZIPCachePath);
            _copy = Path.Combine(_fileSystem.ZIPCachePath, Path.GetFileName(Android.Net.Uri.Parse(absolutePath).Path));
            using (var stream = Open(absolutePath))
            using (var file = File.Create(_copy))
                await stream.CopyToAsync(file);
            return _copy;
        }

        public void CleanUp()
        {
            if (_copy != null) File.Delete(_copy);
            _copy = null;
        }
    }
}
