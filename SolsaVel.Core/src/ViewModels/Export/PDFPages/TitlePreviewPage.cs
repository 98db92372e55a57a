namespace SolsaVel.Core.ViewModels.Export.PDFPages;

/// <summary>
/// Separates the measurements of a multi-measurement preview; it is not drawn by the exporter.
/// </summary>
public class TitlePreviewPage(string title) : PreviewPage(0, free3D: false)
{
    public string Title { get; } = title;
}
