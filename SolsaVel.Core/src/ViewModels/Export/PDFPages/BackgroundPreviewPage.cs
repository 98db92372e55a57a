/*
 * Preview page numbered by the caller, with free3D always false.
 */
namespace SolsaVel.Core.ViewModels.Export.PDFPages;

public class BackgroundPreviewPage(int pageNumber) : PreviewPage(pageNumber, free3D: false);
