/*
 * Builds a model from another mesh: each surface's triangle points are copied with colour (0,1,1),
 * then six vertices are written for every perimeter edge, with Center reset to zero and Size set
 * to the diagonal of a square whose side is the source Size. A source with no vertices gives an
 * empty model instead. GenerateModel fills Vertices and Colours, and Build runs only after it.
 */
using BravaFen;
using ZalleVik;
using System.Numerics;

namespace SolsaVel.Core.SurfaceMesh;
public class DepthModelData : GLModelData
{
    public DepthModelData(IGLModelData fromMesh)
    {
        if (fromMesh is null || fromMesh.Vertices is null || !fromMesh.Vertices.Any())
        {
            BuildEmptyModel();
        }
        else
        {
            GenerateModel(fromMesh);

            Build();
        }
    }

    /// <summary>
    /// Runs from the constructor, so an override executes before any derived constructor body. If
    /// Surfaces is null or yields no perimeters or no triangle arrays, it returns before Vertices
    /// and Colours are allocated.
    /// </summary>
    protected virtual void GenerateModel(IGLModelData fromMesh)
    {
        float sizeX = fromMesh.Size;
        float sizeY = sizeX;

        Center = Vector3.Zero; // Reset center to overwrite the center of the provided mesh data.
        // Diagonal of a square of side Size: a source Size of 10 gives about 14.14.
        Size = (float)Math.Sqrt((sizeX * sizeX) + (sizeY * sizeY));

        var perimeters = fromMesh
            ?.Surfaces
            ?.Select(x => x.GetPerimeter())
            .Where(x => x is not null)
            .ToList();

        if (perimeters is null || !perimeters.Any())
            return;

        var triangles = fromMesh
            ?.Surfaces
            ?.Select(x => x.TrianglePoints)
            .Where(x => x != null)
            .ToList();

        if (triangles is null || !triangles.Any())
            return;

        int vertexCount = 0;
        int nVertices = triangles.Sum(x => x.Length);
        int nPerimeterVertices = perimeters.Sum(x => x.Count);

        // Each perimeter edge writes six vertices. Example: triangle arrays of 3 and 6 points plus
        // one 4-edge perimeter give 9 + 24 = 33 slots.
        Vertices = new Vector3[nVertices + (nPerimeterVertices * 2 * 3)];
        Colours = new Vector3[Vertices.Length];

        foreach (var triangle in triangles)
            ProcessTriangles(triangle, ref vertexCount);

        foreach (var perimeter in perimeters)
            ProcessPerimeter(perimeter, ref vertexCount);
    }

    private void ProcessTriangles(Vector3[] triangles, ref int vertexCount)
    {
        foreach (var triangle in triangles)
        {
            Colours[vertexCount] = new Vector3(0, 1, 1);
            Vertices[vertexCount++] = new Vector3(triangle.X, triangle.Y, triangle.Z);
        }
    }

    private void ProcessPerimeter(List<BravaFen.Delaunay.Edge> perimeter, ref int vertexCount)
    {
        foreach (var edge in perimeter)
        {
            Vertices[vertexCount++] = new Vector3(edge.Vector1.X, edge.Vector1.Y, edge.Vector1.Z);
            Vertices[vertexCount++] = new Vector3(edge.Vector2.X, edge.Vector2.Y, edge.Vector2.Z);

            // The colour is set before the increment, so it lands on the next vertex. Of each
            // edge's six slots, only the middle three get (0,1,0); the rest keep the zero colour
            // from allocation.
            Colours[vertexCount] = new Vector3(0, 1, 0);
            Vertices[vertexCount++] = new Vector3(edge.Vector2.X, edge.Vector2.Y, edge.Vector2.Z);
            Colours[vertexCount] = new Vector3(0, 1, 0);
            Vertices[vertexCount++] = new Vector3(edge.Vector2.X, edge.Vector2.Y, edge.Vector2.Z);

            Colours[vertexCount] = new Vector3(0, 1, 0);
            Vertices[vertexCount++] = new Vector3(edge.Vector1.X, edge.Vector1.Y, edge.Vector1.Z);

            Vertices[vertexCount++] = new Vector3(edge.Vector1.X, edge.Vector1.Y, edge.Vector1.Z);
        }
    }
}
