/*
 * A 2D item with an optional start point and a required end point.
 */
using System.Numerics;

namespace SytaRia.Model.Sortables;

public interface ISortable2
{
    Vector2? StartPoint { get; }
    Vector2 EndPoint { get; }
}
