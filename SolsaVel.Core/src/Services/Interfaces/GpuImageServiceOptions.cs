/*
 * Holds options for GPU image rendering: an optional orientation matrix, a surface render mode
 * defaulting to Normal, and a 1024x1024 output size.
 */
using System.Numerics;
using SolsaVel.Core.SurfaceMesh;

namespace SolsaVel.Core.Services.Interfaces;

public class GpuImageServiceOptions
{
    public Matrix4x4? Orientation { get; set; }
    public SurfaceModel.RenderMode Mode { get; set; } = SurfaceModel.RenderMode.Normal;

    public int Width { get; set; } = 1024;
    public int Height { get; set; } = 1024;
}
