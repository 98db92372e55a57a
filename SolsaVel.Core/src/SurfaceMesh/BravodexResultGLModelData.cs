/*
 * Turns measurement surfaces into renderable model data. The result-based Create takes the
 * surfaces from a MeasurementResult, uses an empty list when none come back, and passes them to
 * the list-based Create, which runs the inherited Build and times it. A build failure is not
 * thrown: it is stored in Error and logged, so callers must check Error on the returned instance.
 */
using System;
using System.Collections.Generic;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using BravaFen.Delaunay;
using System.Numerics;
using System.Diagnostics;

namespace SolsaVel.Core.SurfaceMesh;

public class BravodexResultGLModelData : GLModelData
{
    /// <summary>
    /// Error-only instance with the same Size and Bounds defaults as BuildEmptyModel, but no Build
    /// runs, so Colours and BarycentricCoords stay null.
    /// </summary>
    public static BravodexResultGLModelData Create(Exception ex) => new() {Error = ex, Vertices = [], Normals = [], Bounds = Vector3.One, Size = 1f, Center = System.Numerics.Vector3.Zero};
    
    public static BravodexResultGLModelData Create(SurfaceModel.RenderMode mode, MeasurementResult result, bool perimeterOnly = false)
    {
        var renderMode = mode;
        var surfaces = result?.GetSurfaces(perimeterOnly);
        if (surfaces == null)
        {
            surfaces = new List<BravodexSurface>();
        }
        return Create(renderMode, surfaces);
    }
    
    public static BravodexResultGLModelData Create(SurfaceModel.RenderMode mode, List<BravodexSurface> surfaces)
    {
        var result = new BravodexResultGLModelData();
        
        try
        {
            var diag = Stopwatch.StartNew();
            
            result.Build(mode, surfaces);
            
            Logger.Singleton.Info(nameof(BravodexResultGLModelData), $"Processed model data in {diag.ElapsedMilliseconds}ms");
            
            diag.Stop();
        }
        catch (Exception ex)
        {
            result.Error = ex;
            Logger.Singleton.Error(nameof(BravodexResultGLModelData), $"Failed builds model data {ex.Message}");
            Logger.Singleton.LogSilentException(ex);
        }

        return result;
    }
}
