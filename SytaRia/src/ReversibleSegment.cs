/*
 * Holds a segment with an optional start and a required end that can be swapped in place, with a
 * flag recording whether it currently runs opposite to how it was built.
 */
using SytaRia.Model.Sortables;
using System.Numerics;

internal class ReversibleSegment : ISortable2, IReversable
{
    public ReversibleSegment(Vector2? startPoint, Vector2 endPoint)
    {
        StartPoint = startPoint;
        EndPoint = endPoint;
    }

    #region IReversable
    /// <summary>
    /// Reverses the segment by switching the start and end points.
    /// </summary>
    public void Reverse()
    {
        (StartPoint, EndPoint) = (EndPoint, StartPoint.GetValueOrDefault());
        // The flag toggles, so reversing twice restores false.
        Reversed = !Reversed;
    }

    #endregion

    #region ISortable2 Properties

    public Vector2? StartPoint { get; private set; }

    public Vector2 EndPoint { get; private set; }
    public bool Reversed { get; private set; }

    #endregion
}
