using System.Collections.Generic;
using BravaFen.Delaunay;
using SolsaVel.Core.GarneRio.Models;

namespace SolsaVel.Core.ViewModels.Export.PDFPages;

public class ContourPreviewPage(int pageNumber, List<MeasurementContourLayer> contours, float surfaceArea, Volume surfaceVolume, float contourStepAmount)
    : PreviewPage(pageNumber, free3D: false)
{
    public List<MeasurementContourLayer> Contours { get; } = contours;
    public float SurfaceArea { get; } = surfaceArea;
    public Volume SurfaceVolume { get; } = surfaceVolume;
    public float ContourStepAmount { get; } = contourStepAmount;
}
