/*
 * Builds vertical wall meshes along the outline of each surface in a source mesh. A cut mesh drops
 * a wall from every perimeter edge down to a fixed bottom, and a fill mesh raises one up to a
 * fixed top. Each edge becomes two triangles. The two kinds list the edge's endpoints in opposite
 * order, so their walls have opposite winding. A source without vertices yields an empty model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using BravaFen;
using BravaFen.Delaunay;

namespace SolsaVel.Core.SurfaceMesh
{
    public class VolumeModelData : GLModelData
    {
        /// <summary>
        /// Stays false for empty models, because it is only assigned on the non-empty path.
        /// </summary>
        bool IsCutVolume { get; }

        public VolumeModelData(IGLModelData fromMesh, bool isCutVolume)
        {
            if (fromMesh?.Vertices is null || fromMesh.Vertices.Any() == false)
            {
                BuildEmptyModel();
            }
            else
            {
                IsCutVolume = isCutVolume;
                GenerateModel(fromMesh);
                Build();
            }
        }

        protected virtual void GenerateModel(IGLModelData fromMesh)
        {
            // Size is the source's size times √2; a source size of 10 gives about 14.14. The walls
            // span half the source size above and below zero.
            var size       = fromMesh.Size;
            var halfSize   = size / 2f;
            Center         = Vector3.Zero;
            Size           =
                (float) (Math.Sqrt((size * size) + (size * size)));
            
            var boundaries = fromMesh.Surfaces?.Select(x => x.GetPerimeter())
                .Where(x => x != null)
                .ToList();

            // With no perimeters, Vertices is left unassigned before the constructor calls Build.
            if (boundaries == null || !boundaries.Any())
                return;

            int vertexCount = 0;
            int totalPoints = boundaries.Sum(x => x.Count);

            // Six vertices per perimeter edge: two triangles of three. The sum of the list counts
            // is the number of edges.
            Vertices = new Vector3[totalPoints * 2 * 3];

            foreach (var perimeter in boundaries)
                ProcessPerimeter(perimeter, halfSize, ref vertexCount);
        }

        /// <summary>
        /// vertexCount is shared across all perimeters so each one continues where the previous
        /// stopped. Since Center is zero, a source size of 10 puts top at 5 and bottom at −5.
        /// </summary>
        void ProcessPerimeter(List<Edge> perimeter, float bounds, ref int vertexCount)
        {
            float top    = Center.Z + bounds;
            float bottom = Center.Z - bounds;

            foreach (var edge in perimeter)
            {
                if (IsCutVolume)
                {
                    Vertices[vertexCount++] = new Vector3(edge.Vector1.X, edge.Vector1.Y, edge.Vector1.Z);
                    Vertices[vertexCount++] = new Vector3(edge.Vector2.X, edge.Vector2.Y, edge.Vector2.Z);
                    Vertices[vertexCount++] = new Vector3(edge.Vector2.X, edge.Vector2.Y, bottom);
                    Vertices[vertexCount++] = new Vector3(edge.Vector2.X, edge.Vector2.Y, bottom);
                    Vertices[vertexCount++] = new Vector3(edge.Vector1.X, edge.Vector1.Y, bottom);
                    Vertices[vertexCount++] = new Vector3(edge.Vector1.X, edge.Vector1.Y, edge.Vector1.Z);
                }
                else
                {
                    Vertices[vertexCount++] = new Vector3(edge.Vector2.X, edge.Vector2.Y, edge.Vector2.Z);
                    Vertices[vertexCount++] = new Vector3(edge.Vector1.X, edge.Vector1.Y, edge.Vector1.Z);
                    Vertices[vertexCount++] = new Vector3(edge.Vector1.X, edge.Vector1.Y, top);
                    Vertices[vertexCount++] = new Vector3(edge.Vector1.X, edge.Vector1.Y, top);
                    Vertices[vertexCount++] = new Vector3(edge.Vector2.X, edge.Vector2.Y, top);
                    Vertices[vertexCount++] = new Vector3(edge.Vector2.X, edge.Vector2.Y, edge.Vector2.Z);
                }
            }
        }
    }
}
