using System;
using System.Collections.Generic;
using System.Numerics;
using BravaFen.Delaunay;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SurfaceMesh;

namespace SolsaVel.Core.ViewModels.Export.PDFPages;

/// <summary>
/// A page showing the surface image. The image keeps the aspect of the surface bitmap and fills
/// at most 90% of the page width and MaxHeightShare of its height.
/// </summary>
public class SurfacePreviewPage(int pageNumber, List<BravodexSurface> layers, float surfaceArea, Volume surfaceVolume, SurfaceModel.RenderMode mode)
    : PreviewPage(pageNumber, free3D: false)
{
    private SurfaceModel _surfaceModel;

    public float SurfaceArea { get; } = surfaceArea;
    public Volume SurfaceVolume { get; } = surfaceVolume;
    public SurfaceModel SurfaceModel => _surfaceModel ??= new SurfaceModel(BravodexResultGLModelData.Create(mode, layers));
    public float WidthPercentage { get; private set; }
    public float HeightPercentage { get; private set; }

    protected virtual float MaxHeightShare => 0.8f;

    public void SetOrientation(Matrix4x4? orientation)
    {
        SurfaceModel.SetOrientation(orientation);
        var (imageWidth, imageHeight) = ConfigurePDFSettings.MaxSurfacePortraitImageSizeInMeters;
        var (pageWidth, pageHeight) = ConfigurePDFSettings.GetPaperSizeInInches();
        // Image height over page height when the image spans the full page width.
        var heightAtFullWidth = imageHeight / imageWidth * pageWidth / pageHeight;
        WidthPercentage = Math.Min(0.9f, MaxHeightShare / heightAtFullWidth);
        HeightPercentage = WidthPercentage * heightAtFullWidth;
    }
}
