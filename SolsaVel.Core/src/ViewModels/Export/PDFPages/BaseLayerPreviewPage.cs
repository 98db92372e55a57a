/*
 * Preview page that passes its page number and free3D flag straight to PreviewPage.
 */
namespace SolsaVel.Core.ViewModels.Export.PDFPages;

public class BaseLayerPreviewPage(int pageNumber, bool free3D) : PreviewPage(pageNumber, free3D);
