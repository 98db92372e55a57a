using System.Collections.Generic;
using BravaFen.Delaunay;
using SolsaVel.Core.SurfaceMesh;

namespace SolsaVel.Core.ViewModels.Export.PDFPages;

/// <summary>
/// The cut and fill (or added depth) report: the surface cut at CutLevel and its volumes, with a
/// table below the image.
/// </summary>
public class CutFillDepthPreviewPage(int pageNumber, List<BravodexSurface> layers, float surfaceArea, Volume surfaceVolume, float cutLevel, bool isDepth)
    : SurfacePreviewPage(pageNumber, layers, surfaceArea, surfaceVolume, isDepth ? SurfaceModel.RenderMode.Depth : SurfaceModel.RenderMode.CutFill)
{
    public float CutLevel { get; } = cutLevel;
    public bool IsDepth { get; } = isDepth;
    public float CutVolume { get; private set; }
    public float FillVolume { get; private set; }
    public float NetVolume { get; private set; }
    public float DepthVolume { get; private set; }

    protected override float MaxHeightShare => 0.55f;

    public void FetchVolumes()
    {
        SurfaceModel.SetCutLevel(CutLevel);
        CutVolume = SurfaceModel.CutVolume;
        FillVolume = SurfaceModel.FillVolume;
        NetVolume = SurfaceModel.NetVolume;
        DepthVolume = SurfaceModel.DepthVolume;
    }
}
