/*
 * Generates a nullable SKBitmap surface from a SurfaceModel; the options and the cancellation
 * token are both optional.
 */
using System.Numerics;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.SurfaceMesh;
using SkiaSharp;

namespace SolsaVel.Core.Services.Interfaces
{
    public interface IGpuImageService
    {
        Task<SKBitmap?> GenerateSurface(
            SurfaceModel model,
            GpuImageServiceOptions? settings = null,
            CancellationToken token = default);
    }
}
