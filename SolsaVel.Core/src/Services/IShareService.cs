/*
 * Shares text, one file or several files; bounds defaults to an empty System.Drawing rectangle.
 */
using System.Drawing;

namespace SolsaVel.Core.Services
{
    public interface IShareService
    {
        Task ShareText(string title, string subject, string text, Rectangle bounds = default);

        Task ShareFile(string title, string filePath, string contentType, Rectangle bounds = default);

        Task ShareFiles(List<string> filePaths);
    }
}
