/*
 * Computes and applies end cuts for a ring of wall segments. JoinSegmentEnds stores a cut
 * direction on each segment end, and ExtendSegmentEnds then moves each ReverseLine onto the lines
 * those directions define, so it must run after JoinSegmentEnds. Both change the segments in place
 * and return the same list for chaining.
 */
using SytaRia.Model.Core;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

internal static class SegmentExtensions
{
    public static List<WallSegment> JoinSegmentEnds(this List<WallSegment> a)
    {
        for (int i = 0; i < a.Count; i++)
        {
            WallSegment cr1 = CircularListExtensions.WrapItem(a, i);
            WallSegment cr2 = CircularListExtensions.PreviousItem(a, i);

            if (cr1.StartPoint.HasValue)
            {
                if (VectorExtensions2
                    .ApproximatelyEquals2D(cr1.StartPoint!.Value, cr2.EndPoint
                    ))
                {
                    if (cr1.Wall != cr2.Wall)
                    {
                        // A shared end between different walls gets the bisector of both offsets;
                        // for example (0,1) and (1,0) give (0.707,0.707).
                        var P = VectorExtensions2.MidpointDirection(cr2.Offset, cr1.Offset);

                        cr2.EndExtension = P;
                        cr1.StartExtension = P;
                        continue;
                    };
                }
            }

            // Unjoined ends, and joins within one wall, cut along the segment's own offset.
            cr2.EndExtension = cr2.Offset;
            cr1.StartExtension = cr1.Offset;
        }

        return a;
    }

    public static List<WallSegment> ExtendSegmentEnds(this List<WallSegment> a)
    {
        foreach (var x in a)
        {
            var X = x.Line.StartPoint;
            var f = new LinearFunction(X, X + x.StartExtension);

            // When there is no intersection, the current ReverseLine end is kept.
            var P = LineIntersections.Intersect(x.ReverseLine
                , f) ?? x.ReverseLine.StartPoint;

            var Y = x.Line.EndPoint;
            var s = new LinearFunction(Y, Y + x.EndExtension);

            var P2 = LineIntersections.Intersect(x.ReverseLine
                , s) ?? x.ReverseLine.EndPoint;

            x.ReverseLine.SetStartAndEnd(P, P2);
        }

        return a;
    }
}
