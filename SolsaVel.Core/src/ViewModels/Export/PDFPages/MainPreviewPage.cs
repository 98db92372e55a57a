namespace SolsaVel.Core.ViewModels.Export.PDFPages;

public class MainPreviewPage(int pageNumber) : PreviewPage(pageNumber, free3D: false);
