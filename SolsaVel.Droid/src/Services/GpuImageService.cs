// Renders a surface model to a bitmap, as the head's off-screen GL view does, with SkiaSharp on the CPU: the surface's
// triangles (and the cut/fill or depth meshes in those modes) in their vertex colours, lit by their normals, seen through
// the orientation (else the model's own), fitted to the image and drawn back to front.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.SurfaceMesh;

namespace SolsaVel.Droid.Services
{
    public class GpuImageService : IGpuImageService
    {
        public Task<SKBitmap> GenerateSurface(SurfaceModel model, GpuImageServiceOptions settings = null, CancellationToken token = default) => Task.Run(() =>
        {
            settings ??= new GpuImageServiceOptions();
            var meshes = new List<IGLModelData> { model.Model, model.StockPileBaseMesh };
            if (settings.Mode.HasFlag(SurfaceModel.RenderMode.CutFill)) meshes.AddRange(new[] { model.CutMesh, model.FillMesh });
            if (settings.Mode.HasFlag(SurfaceModel.RenderMode.Depth)) meshes.Add(model.DepthMesh);
            var view = settings.Orientation ?? model.GetOrienationMatrix() ?? Matrix4x4.Identity;
            var light = Vector3.Normalize(new Vector3(0.3f, -0.4f, 1f));
            var triangles = meshes.Where(m => m?.Vertices?.Length >= 3 && m.Colours?.Length == m.Vertices.Length).SelectMany(m => Enumerable.Range(0, m.Vertices.Length / 3).Select(t =>
            {
                var points = Enumerable.Range(t * 3, 3).Select(i => Vector3.Transform(m.Vertices[i], view)).ToArray();
                var shade = m.Normals?.Length == m.Vertices.Length ? 0.5f + 0.5f * Math.Abs(Vector3.Dot(Vector3.Normalize(Vector3.TransformNormal(m.Normals[t * 3], view)), light)) : 1f;
                var colours = Enumerable.Range(t * 3, 3).Select(i => new SKColor((byte)(255 * Math.Clamp(m.Colours[i].X * shade, 0, 1)), (byte)(255 * Math.Clamp(m.Colours[i].Y * shade, 0, 1)), (byte)(255 * Math.Clamp(m.Colours[i].Z * shade, 0, 1)))).ToArray();
                return (points, colours);
            })).OrderBy(t => t.points.Average(p => p.Z)).ToList();
            var bitmap = new SKBitmap(settings.Width, settings.Height);
            using var canvas = new SKCanvas(bitmap);
            canvas.Clear(SKColors.Transparent);
            if (triangles.Count == 0) return bitmap;
            var all = triangles.SelectMany(t => t.points).ToList();
            float minX = all.Min(p => p.X), maxX = all.Max(p => p.X), minY = all.Min(p => p.Y), maxY = all.Max(p => p.Y);
            float scale = 0.9f * Math.Min(settings.Width / Math.Max(maxX - minX, 1e-6f), settings.Height / Math.Max(maxY - minY, 1e-6f));
            SKPoint ToImage(Vector3 p) => new(settings.Width / 2f + (p.X - (minX + maxX) / 2) * scale, settings.Height / 2f - (p.Y - (minY + maxY) / 2) * scale);
            using var paint = new SKPaint { IsAntialias = true };
            foreach (var (points, colours) in triangles)
            {
                token.ThrowIfCancellationRequested();
                canvas.DrawVertices(SKVertexMode.Triangles, points.Select(ToImage).ToArray(), colours, paint);
            }
            return bitmap;
        }, token);
    }
}
