/*
 * Plain data holder for an exported file's title, path and MIME type.
 */
namespace SolsaVel.Core.Services
{
    public class ExportResult
    {
        public string Title { get; set; }
        public string Path { get; set; }
        public string MimeType { get; set; }
    }
}
