namespace SolsaVel.Core.ViewModels.Export.PDFPages;

/// <summary>
/// The drawing with the labelled points shown.
/// </summary>
public class POIPreviewPage(int pageNumber) : PreviewPage(pageNumber, free3D: false);
