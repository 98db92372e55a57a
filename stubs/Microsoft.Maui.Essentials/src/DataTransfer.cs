// Stands in for Microsoft.Maui.Essentials' Share: shows no share sheet, keeps the last request.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Maui.ApplicationModel.DataTransfer
{
    public class ShareFile
    {
        public ShareFile(string fullPath, string contentType = null)
        {
            FullPath = fullPath;
            ContentType = contentType;
        }
        public string FullPath { get; }
        public string ContentType { get; }
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public class ShareMultipleFilesRequest
    {
        public string Title { get; set; }
        public List<ShareFile> Files { get; set; } = new List<ShareFile>();
    }

    public static class Share
    {
        /// <summary>The last ShareTextRequest, ShareFileRequest or ShareMultipleFilesRequest.</summary>
        public static object LastRequest { get; private set; }

        public static Task RequestAsync(ShareTextRequest request) => Keep(request);
        public static Task RequestAsync(ShareFileRequest request) => Keep(request);
        public static Task RequestAsync(ShareMultipleFilesRequest request) => Keep(request);

        static Task Keep(object request)
        {
            LastRequest = request;
            return Task.CompletedTask;
        }
    }
}
