/*
 * Holds one path segment between two points, tagged with its layer.
 */
using BravaFen;

namespace SolsaVel.Core.SkiaLib;

public class BravodexEdge
{
    public BravodexPath Path { get; set; }
    public int Layer { get; set; }
    public BravodexPoint Start;
    public BravodexPoint End;
}
