/*
 * Title, file path and MIME type describing one exported file.
 */
namespace SolsaVel.Core.Exporters.Models
{
    public class ExportResult
    {
        public string Title { get; set; }
        public string Path { get; set; }
        public string MimeType { get; set; }
    }
}
