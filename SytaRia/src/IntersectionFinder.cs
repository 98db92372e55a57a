/*
 * Finds points where segments cross, using a left-to-right sweep in the style of Bentley–Ottmann.
 * A constructor turns a point list or a segment list into segments and queues one event for each
 * distinct endpoint location, and each event lists the segments that start or end there.
 * FindIntersections then keeps taking the smallest event, which EventPointComparer defines as
 * lowest X and then lowest Y, and passes it to ProcessEventPoint. That method updates SweepStatus,
 * the set of active segments, and tests segments that have just become neighbours; each new
 * crossing is both queued and added to the result. Both structures live on the instance, and a run
 * empties the queue, so calling FindIntersections a second time returns an empty list.
 */
using System.Numerics;
using DraviTra;

using PointEvent = (System.Numerics.Vector2 point, int edgeIndex);

internal class IntersectionFinder
{
    //  Holds the queue of event points
    public DraviTra<EventPoint> EventQueue = new(new EventPointComparer());
    //  Holds the line Segments for a sweep step
    public DraviTra<LineSegment2> SweepStatus = new(new LineSegmentComparer());

    /// <summary>
    /// Holds the Id of the segment added most recently; both add methods update it.
    /// </summary>
    public int CurrentId = -1;

    /// <summary>
    /// Treats the points as an open polyline: n points give n-1 segments, with Id and Layer both
    /// set to the later point's index. Points A, B, C and D yield segment 1 (A-B), segment 2 (B-C)
    /// and segment 3 (C-D), and no segment joins the last point back to the first.
    /// </summary>
    public IntersectionFinder(List<Vector2> points)
    {
        if (points.Count < 3)
        {
            throw new ArgumentException("Need minimum of three points", nameof(points));
        }

        for (int c = 1; c < points.Count; c++)
        {
            AddSegmentPoints(points[c - 1], points[c], c, c);
        }
    }

    /// <summary>
    /// Handles the points as the same open polyline, but Layer comes from each later point's
    /// edgeIndex, while Id is still the position, which keeps consecutive Ids one apart for
    /// LineSegment2.Intersect.
    /// </summary>
    public IntersectionFinder(List<PointEvent> points)
    {
        if (points.Count < 3)
        {
            throw new ArgumentException("Need minimum of three points", nameof(points));
        }

        for (int c = 1; c < points.Count; c++)
        {
            AddSegmentPoints(points[c - 1].point, points[c].point, points[c].edgeIndex, c);
        }
    }
    
    /// <summary>
    /// Segments keep their own Ids, so the neighbour skip in LineSegment2.Intersect depends on how
    /// the caller numbered them.
    /// </summary>
    public IntersectionFinder(List<LineSegment2> lineSegments)
    {
        if (lineSegments.Count < 3)
        {
            throw new ArgumentException("Need minimum of three lines", nameof(lineSegments));
        }

        foreach (LineSegment2 l in lineSegments)
        {
            AddSegment(l);
        }
    }

    /// <summary>
    /// Each event leaves the queue before it is processed, and crossings found along the way enter
    /// the same queue to be handled in turn. Crossing events carry no starting or ending segments,
    /// so processing one leaves SweepStatus unchanged.
    /// </summary>
    public List<EventPoint> FindIntersections()
    {
        var intersectionPoints = new List<EventPoint>();
        while (EventQueue.Count > 0)
        {
            // Always take the minimum of the event points.
            EventPoint p = EventQueue.Minimum();

            // and remove it at the same time.
            EventQueue.Remove(p);
            ProcessEventPoint(p, intersectionPoints);
        }

        return intersectionPoints; // phew.
    }

    internal void AddSegment(LineSegment2 l)
    {
        CurrentId = l.Id;

        EventPoint? p;
        // An event already queued at the lower endpoint is reused, so segments that share a vertex
        // are gathered on one event.
        EventPoint tempSP = new EventPoint {Location = l.Endpoints[0]};
        p = EventQueue.FindItemLike(tempSP);

        if (p == null)
        {
            p = tempSP;
            EventQueue.Insert(p);
        }

        p.SegmentsStartingHere.Add(l);
        // A segment listed as both starting and ending at one event, such as a zero-length segment
        // whose two endpoints fall on the same event, is dropped from both lists and never enters
        // the sweep. Contains matches by Id through LineSegment2.Equals.
        if (p.SegmentsEndingHere.Contains(l))
        {
            p.SegmentsStartingHere.Remove(l);
            p.SegmentsEndingHere.Remove(l);
        }

        // The upper endpoint goes through the same lookup and the same clean-up, with the roles of
        // the two lists swapped.
        EventPoint endPoint = new EventPoint {Location = l.Endpoints[1]};
        p = EventQueue.FindItemLike(endPoint);

        if (p == null)
        {
            p = endPoint;
            EventQueue.Insert(p);
        }

        p.SegmentsEndingHere.Add(l);
        if (p.SegmentsStartingHere.Contains(l))
        {
            p.SegmentsStartingHere.Remove(l);
            p.SegmentsEndingHere.Remove(l);
        }
    }

    /// <summary>
    /// Builds the segment from two points and registers it the same way AddSegment does; ei becomes
    /// Layer and i becomes Id.
    /// </summary>
    internal void AddSegmentPoints(Vector2 pA, Vector2 pB, int ei, int i)
    {
        var ls = new LineSegment2(pA, pB, ei, i);
        CurrentId = i;
        
        EventPoint? p = null;
        EventPoint tempSP = new EventPoint {Location = ls.Endpoints[0]};
        p = EventQueue.FindItemLike(tempSP);

        if (p == null)
        {
            p = tempSP;
            EventQueue.Insert(p);
        }

        p.SegmentsStartingHere.Add(ls);
        if (p.SegmentsEndingHere.Contains(ls))
        {
            p.SegmentsStartingHere.Remove(ls);
            p.SegmentsEndingHere.Remove(ls);
        }

        EventPoint endPoint = new EventPoint {Location = ls.Endpoints[1]};
        p = EventQueue.FindItemLike(endPoint);

        if (p == null)
        {
            p = endPoint;
            EventQueue.Insert(p);
        }

        p.SegmentsEndingHere.Add(ls);
        if (p.SegmentsStartingHere.Contains(ls))
        {
            p.SegmentsStartingHere.Remove(ls);
            p.SegmentsEndingHere.Remove(ls);
        }
    }

    /// <summary>
    /// Ending segments are handled before starting ones, so a segment that stops here has already
    /// left SweepStatus when new segments look for their neighbours.
    /// </summary>
    internal void ProcessEventPoint(EventPoint p, List<EventPoint> output)
    {
        foreach (LineSegment2 ls in p.SegmentsEndingHere)
        {
            // Delete segments that end at this point.
            SweepStatus.Remove(ls);

            if (SweepStatus.Count > 0)
            {
                Tuple<LineSegment2, LineSegment2> closest =
                    SweepStatus.GetClosestNeighbours(ls);

                // Neighbours are compared by Id, and they are tested against each other only when
                // neither of them is the segment just removed.
                if (closest.Item1 != ls && closest.Item2 != ls)
                {
                    Vector2? intercept = closest.Item1.Intersect(closest.Item2);
                    if (intercept != null)
                    {
                        EventPoint tempP = new EventPoint {Location = intercept.Value};

                        // A crossing already queued, or already passed and reported, receives the
                        // pair rather than a second event.
                        EventPoint? main = EventQueue.FindItemLike(tempP) ?? output.Find(o => o.Location == tempP.Location);
                        if (main == null)
                        {
                            tempP.Intersections.Add(closest.Item1);
                            tempP.Intersections.Add(closest.Item2);

                            // A new crossing goes into both the queue and the output as one shared
                            // object, so pairs attached to it later also appear in the result.
                            EventQueue.Insert(tempP);
                            output.Add(tempP);
                        }
                        else
                        {
                            main.Intersections.Add(closest.Item1);
                            main.Intersections.Add(closest.Item2);
                        }
                    }
                }
            }
        }

        foreach (LineSegment2 ls in p.SegmentsStartingHere)
        {
            // Add segments that start at this point.
            SweepStatus.Insert(ls);

            // Each neighbour whose Id differs from the new segment's Id is tested against it.
            Tuple<LineSegment2, LineSegment2> closest = SweepStatus.GetClosestNeighbours(ls);

            // Because we're dealing with the internal structure of Above/Below of Inserted leaves... we need to check both sides
            if (closest.Item1 != ls)
            {
                Vector2? intercept = closest.Item1.Intersect(ls);
                if (intercept != null)
                {
                    EventPoint tempP = new EventPoint {Location = intercept.Value};

                    // A crossing that matches an event already in the queue, endpoint events
                    // included, has its pair attached to that event, and no new output entry is
                    // made.
                    EventPoint? main = EventQueue.FindItemLike(tempP);
                    if (main == null)
                    {
                        tempP.Intersections.Add(closest.Item1);
                        tempP.Intersections.Add(ls);

                        EventQueue.Insert(tempP);
                        output.Add(tempP);
                    }
                    else
                    {
                        main.Intersections.Add(closest.Item1);
                        main.Intersections.Add(ls);
                    }
                }
            }

            if (closest.Item2 != ls)
            {
                Vector2? intercept = closest.Item2.Intersect(ls);
                if (intercept != null)
                {
                    EventPoint tempP = new EventPoint {Location = intercept.Value};

                    EventPoint? main = EventQueue.FindItemLike(tempP);
                    if (main == null)
                    {
                        tempP.Intersections.Add(ls);
                        tempP.Intersections.Add(closest.Item2);

                        EventQueue.Insert(tempP);
                        output.Add(tempP);
                    }
                    else
                    {
                        main.Intersections.Add(ls);
                        main.Intersections.Add(closest.Item2);
                    }
                }
            }
        }
    }
}
