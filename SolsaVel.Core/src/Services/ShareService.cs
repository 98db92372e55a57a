using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace SolsaVel.Core.Services
{
    /// <summary>
    /// Hands text and files to the system share sheet; the anchor bounds only matter on tablets
    /// and are not used here.
    /// </summary>
    public class ShareService : IShareService
    {
        public Task ShareText(string title, string subject, string text, Rectangle bounds = default) =>
            Share.RequestAsync(new ShareTextRequest { Title = title, Subject = subject, Text = text });

        public Task ShareFile(string title, string filePath, string contentType, Rectangle bounds = default) =>
            Share.RequestAsync(new ShareFileRequest { Title = title, File = new ShareFile(filePath, contentType) });

        public Task ShareFiles(List<string> filePaths) =>
            Share.RequestAsync(new ShareMultipleFilesRequest { Files = filePaths.Select(x => new ShareFile(x)).ToList() });
    }
}
