/*
 * Replaces the grid with one flat square: two triangles spanning the source mesh's Size in X and
 * Y, set a thousandth of that size below Z = 0. The inherited constructor then runs Build on it.
 */
using System.Numerics;

namespace SolsaVel.Core.SurfaceMesh;

public class PlaneModelData : GridModelData
{
    public PlaneModelData(IGLModelData fromMesh) 
        : base(fromMesh, true)
    { }

    protected override void GenerateModel (IGLModelData fromMesh)
    {
        var size = fromMesh.Size;
        
        var halfsize = size / 2;
        
        Vector3 center = Vector3.Zero;
        Center = center;
        Size = (float) System.Math.Sqrt((size * size) + (size * size));
        // Example: Size 60 gives a Z of -0.06. Every vertex then equals MinHeight, so Build gives
        // each one a barycentric W of -1, the bottom end of the height colours.
        var zOffset = -fromMesh.Size / 1000f;
        
        Vertices = new Vector3[]
        {
            new(center.X + halfsize, center.Y - halfsize, zOffset),
            new(center.X - halfsize, center.Y + halfsize, zOffset),
            new(center.X - halfsize, center.Y - halfsize, zOffset),
            new(center.X + halfsize, center.Y + halfsize, zOffset),
            new(center.X - halfsize, center.Y + halfsize, zOffset),
            new(center.X + halfsize, center.Y - halfsize, zOffset),
        };
    }
}
