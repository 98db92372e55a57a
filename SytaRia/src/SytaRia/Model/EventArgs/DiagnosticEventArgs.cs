/*
 * Carries lists of points, edges, normals and directions for diagnostics. The constructor stores
 * the lists it is given, so later changes to them show through this object.
 */
using System.Collections.Generic;
using System.Numerics;
using SytaRia.Model.Outputs;

namespace SytaRia.Model.EventArgs;

public class DiagnosticEventArgs : System.EventArgs
{
    public DiagnosticEventArgs
    (
        List<Vector2> points,
        List<Edge> edges,
        List<Edge> normals,
        List<Edge> directions
    )
    {
        Points = points;
        Edges = edges;
        Normals = normals;
        Directions = directions;
    }

    public List<Vector2> Points { get; init; }

    public List<Edge> Edges { get; init; }

    public List<Edge> Normals { get; init; }

    public List<Edge> Directions { get; init; }
}
