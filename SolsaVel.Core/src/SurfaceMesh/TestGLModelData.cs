/*
 * Abstract base for meshes built from a text point list supplied by subclasses. The constructor
 * reads Data as semicolon-separated numbers taken three at a time as X, Y, Z, triangulates them
 * into a surface, sets bounds, size, centre and vertices, and builds the mesh in Normal mode. Each
 * stage's duration is logged, and any failure is stored in Error instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Numerics;
using SolsaVel.Core.Logging;
using BravaFen;
using BravaFen.Delaunay;

namespace SolsaVel.Core.SurfaceMesh
{
    public abstract class TestGLModelData : GLModelData
    {
        protected TestGLModelData()
        {
            try
            {
                var stopWatch = Stopwatch.StartNew();
                // Data is read from the base constructor, so values assigned in a subclass
                // constructor body are not yet set. For example, "1;2;3;4;5;6" becomes the points
                // (1,2,3) and (4,5,6).
                var coordinates = Data.Split(';');
                var bounds = new List<BravodexPoint>();
                for (var x = 0; x < coordinates.Length; x += 3)
                {
                    // An entry that fails to parse becomes 0. A count that is not a multiple of
                    // three runs past the array, and that exception lands in the catch below.
                    double.TryParse(coordinates[x], out var a);
                    double.TryParse(coordinates[x + 1], out var b);
                    double.TryParse(coordinates[x + 2], out var c);
                    bounds.Add(new BravodexPoint(new[] { a, b, c }, BravodexPoint.BravodexPointTypeEnum.Default));
                }

                Logger.Singleton.Info(nameof(TestGLModelData), $"Processed Point data in {stopWatch.ElapsedMilliseconds}ms");
                stopWatch.Restart();
                var points = new BravodexSurface(bounds);
                Logger.Singleton.Info(nameof(TestGLModelData), $"Triangulated Point data in {stopWatch.ElapsedMilliseconds}ms");
                stopWatch.Restart();
                
                Bounds = points.SurfaceBounds.Range;
                // Size is the diagonal of the horizontal extent; a 30 by 40 range gives 50.
                Size = new Vector2(points.SurfaceBounds.Range.X, points.SurfaceBounds.Range.Y).Length();
                Center = points.SurfaceBounds.Center;
                Vertices = points.TrianglePoints.Select(x => x).ToArray();
                Build(SurfaceModel.RenderMode.Normal, new List<BravodexSurface> { points });
                Logger.Singleton.Info(nameof(TestGLModelData), $"Processed Normals in {stopWatch.ElapsedMilliseconds}ms");
                stopWatch.Stop();
            }
            catch (Exception e)
            {
                Error = e;
                Logger.Singleton.Error(nameof(TestGLModelData), "Failed to build model data " + e.Message);
                Logger.Singleton.LogSilentException(e);
            }
        }

        protected abstract string Data { get; }
    }
}
