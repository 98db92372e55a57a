/*
 * Holds one computed contour result: its contour lines, perimeter edges, surface area and surface
 * volume. The constructor sets all four together through a single tuple assignment, and none of
 * them can be reassigned from outside the class.
 */
using MvvmCross.ViewModels;
using SkiaScene.Extensions;
using SkiaSharp;
using WW;
using WW.Math;
using BravaFen;
using BravaFen.Delaunay;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.Logging;

namespace SolsaVel.Core.GarneRio.Models;

public class MeasurementContourLayer
{
	public List<ContourLine> Contours { get; private set; }
	public List<Edge> Perimeter { get; private set; }
	public float SurfaceArea { get; private set; }
	public float SurfaceVolume { get; private set; }

	public MeasurementContourLayer(List<ContourLine> contours, List<Edge> perimeter, float surfaceArea, float surfaceVolume) => (Contours, Perimeter, SurfaceArea, SurfaceVolume) = (contours, perimeter, surfaceArea, surfaceVolume);
}
