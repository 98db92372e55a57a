// Stands in for Microsoft.Maui.Essentials' FilePicker and MediaPicker: the user's pick is the path the example puts in NextPick.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.Storage
{
    public class FileResult
    {
        public FileResult(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));

        /// <summary>The user's pick: no path means the user cancelled.</summary>
        internal static Task<FileResult> Picked(string path) =>
            Task.FromResult(string.IsNullOrEmpty(path) ? null : new FileResult(Path.GetFullPath(path)));
    }

    public class FilePickerFileType
    {
        /// <summary>The user picks any file here; callers check the extension themselves.</summary>
        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes) { }
    }

    public class PickOptions
    {
        public FilePickerFileType FileTypes { get; set; }
    }

    public static class FilePicker
    {
        /// <summary>The file the user will pick next; used once.</summary>
        public static string NextPick { get; set; }

        public static Task<FileResult> PickAsync(PickOptions options = null)
        {
            string path = NextPick;
            NextPick = null;
            return FileResult.Picked(path);
        }
    }
}

namespace Microsoft.Maui.Media
{
    public static class MediaPicker
    {
        /// <summary>The photo the user will pick next; used once.</summary>
        public static string NextPick { get; set; }

        public static Task<FileResult> PickPhotoAsync()
        {
            string path = NextPick;
            NextPick = null;
            return FileResult.Picked(path);
        }
    }
}
