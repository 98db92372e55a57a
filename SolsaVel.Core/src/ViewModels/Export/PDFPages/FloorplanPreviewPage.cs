namespace SolsaVel.Core.ViewModels.Export.PDFPages;

public class FloorplanPreviewPage(int pageNumber) : PreviewPage(pageNumber, free3D: false);
