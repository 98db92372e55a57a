namespace SolsaVel.Core.ViewModels.Export.PDFPages;

public class DistancePreviewPage(int pageNumber) : PreviewPage(pageNumber, free3D: false);
