namespace SolsaVel.Core.ViewModels.Export.PDFPages;

public class Free3DPreviewPage(int pageNumber) : PreviewPage(pageNumber, free3D: true);
