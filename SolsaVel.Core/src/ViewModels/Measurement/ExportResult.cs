/*
 * Holds the title, file path and MIME type of one exported item.
 */
using MvvmCross.ViewModels;

namespace SolsaVel.Core.ViewModels.Measurement
{
    public class ExportResult
    {
        public string Title { get; set; }
        public string Path { get; set; }
        public string MimeType { get; set; }
    }
}
