namespace SolsaVel.Core.ViewModels.Export.PDFPages;

/// <summary>
/// One sub-layer drawn alone; Layer indexes the measurement's Layers.
/// </summary>
public class SubLayerPreviewPage(int pageNumber, int layer, bool free3D) : PreviewPage(pageNumber, free3D)
{
    public int Layer { get; } = layer;
}
