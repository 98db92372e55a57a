/*
 * Contract for mesh data laid out for GL drawing. It holds vertex, normal, colour and barycentric
 * arrays, the source model, centre, size and bounds, and a stored error. It also holds the render
 * mode, surface area and height range. Refresh takes a render mode. Volume can be computed at a
 * level either synchronously or asynchronously with cancellation, or as a net zero volume.
 */
using SolsaVel.Core.Geometry;
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using BravaFen.Delaunay;

namespace SolsaVel.Core.SurfaceMesh;

public interface IGLModelData
{
    Model ModelData { get; }

    Vector3[] Vertices { get; }
    Vector3[] Normals { get; }
    Vector3[] Colours { get; }
    Vector4[] BarycentricCoords { get; }
    
    Vector3 Center { get; }
    float Size { get; }
    /// <summary>
    /// Bounds is the only settable member of this interface.
    /// </summary>
    Vector3 Bounds { get; set; }

    Exception Error { get; }

    SurfaceModel.RenderMode RenderMode { get; }

    float SurfaceArea { get; }
    float MinHeight { get; }
    float MaxHeight { get; }

    void Refresh(SurfaceModel.RenderMode mode);

    List<BravodexSurface> Surfaces { get; }

    Task<Volume> CalculateVolumeAsync(float level, CancellationToken token);
    Volume CalculateVolume(float level);

    Task<Volume> CalculageNetZeroVolume(CancellationToken token);
}
