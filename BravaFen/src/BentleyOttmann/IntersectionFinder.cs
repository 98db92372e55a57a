/*
 * Finds crossing points among the segments that join consecutive input points, using a sweep.
 * Every segment endpoint becomes an event in an ordered queue, and events are taken from the
 * minimum upward. A second ordered structure holds the segments the sweep currently crosses.
 * FindIntersections builds the queue, then hands each event to ProcessSweepPoint, which removes
 * and inserts segments and tests pairs that have just become adjacent. Crossing events go into the
 * same queue so they are swept later, and the same objects are collected in the returned list.
 */
namespace BravaFen.BentleyOttmann
{
  using System;
  using System.Collections.Generic;

  using BravaFen.DraviTra;

  internal class IntersectionFinder
  {
    /// <summary>
    /// Events are ordered by SweepEventComparer, and FindItemLike is used to merge events that fall
    /// on the same point.
    /// </summary>
    private BravaFen.DraviTra.DraviTra<SweepEvent> eventQueue;
    /// <summary>
    /// Holds the segments active at the current event, ordered by SegmentOrderComparer; neighbours
    /// in this order are the only pairs tested for crossings.
    /// </summary>
    private BravaFen.DraviTra.DraviTra<Segment> sweepLine;

    /// <summary>
    /// With fewer than two points no segment is built, the loop below finds no events, and an empty
    /// list is returned.
    /// </summary>
    public List<SweepEvent> FindIntersections(List<BravodexPoint> points)
    {
      List<SweepEvent> intersections = new List<SweepEvent>();
      this.eventQueue = new BravaFen.DraviTra.DraviTra<SweepEvent>(new SweepEventComparer());
      for (int i = 1; i < points.Count; i++)
      {
        // Segment i joins points i-1 and i, so four points give segments 1 to 3, and a shared
        // vertex is one event for both segments meeting there.
        Segment segment = new Segment(points[i - 1].ProjXYZ, points[i].ProjXYZ, i);
        SweepEvent sweepEvent = null;
        // An existing event at the same coordinates is reused rather than duplicated, so all
        // segments touching a vertex are handled together.
        sweepEvent = this.eventQueue.FindItemLike(new SweepEvent { X = segment.Endpoints[0][0], Y = segment.Endpoints[0][1] });
        if (sweepEvent == null)
        {
          sweepEvent = new SweepEvent { X = segment.Endpoints[0][0], Y = segment.Endpoints[0][1] };
          this.eventQueue.Insert(sweepEvent);
        }
        sweepEvent.EndingSegments.Add(segment);
        if (sweepEvent.StartingSegments.Contains(segment))
        {
          sweepEvent.EndingSegments.Remove(segment);
          sweepEvent.StartingSegments.Remove(segment);
        }
        sweepEvent = this.eventQueue.FindItemLike(new SweepEvent { X = segment.Endpoints[1][0], Y = segment.Endpoints[1][1] });
        if (sweepEvent == null)
        {
          sweepEvent = new SweepEvent { X = segment.Endpoints[1][0], Y = segment.Endpoints[1][1] };
          this.eventQueue.Insert(sweepEvent);
        }
        sweepEvent.StartingSegments.Add(segment);
        // When both endpoints resolve to the same event, the segment is dropped from both lists
        // and so never enters the sweep line.
        if (sweepEvent.EndingSegments.Contains(segment))
        {
          sweepEvent.EndingSegments.Remove(segment);
          sweepEvent.StartingSegments.Remove(segment);
        }
      }
      this.sweepLine = new BravaFen.DraviTra.DraviTra<Segment>(new SegmentOrderComparer());
      while (this.eventQueue.Count > 0)
      {
        SweepEvent next = this.eventQueue.Minimum();
        // The event is removed before processing because processing may insert new crossing events
        // into the queue.
        this.eventQueue.Remove(next);
        this.ProcessSweepPoint(next, intersections);
      }
      return intersections;
    }

    /// <summary>
    /// Relies on sweepLine having been created by FindIntersections; removals for StartingSegments
    /// run before insertions for EndingSegments.
    /// </summary>
    internal void ProcessSweepPoint(SweepEvent sweepEvent, List<SweepEvent> intersections)
    {
      foreach (Segment segment in sweepEvent.StartingSegments)
      {
        this.sweepLine.Remove(segment);
        if (this.sweepLine.Count > 0)
        {
          // Once the segment is gone, the two segments that surrounded it become adjacent and are
          // tested against each other.
          Tuple<Segment, Segment> neighbours = sweepLine.GetClosestNeighbours(segment);
          if (neighbours.Item1 == segment || neighbours.Item2 == segment)
          {
            continue;
          }
          double[] crossing = neighbours.Item1.IntersectWith(neighbours.Item2);
          if (crossing != null)
          {
            SweepEvent candidate = new SweepEvent { X = crossing[0], Y = crossing[1] };
            // The result list is searched too, since a crossing already swept is no longer in the
            // queue.
            SweepEvent existing = this.eventQueue.FindItemLike(candidate) ?? intersections.Find(i => i.MatchesPoint(crossing));
            if (existing == null)
            {
              candidate.IntersectingSegments.Add(neighbours.Item1);
              candidate.IntersectingSegments.Add(neighbours.Item2);
              this.eventQueue.Insert(candidate);
              intersections.Add(candidate);
            }
            else
            {
              existing.IntersectingSegments.Add(neighbours.Item1);
              existing.IntersectingSegments.Add(neighbours.Item2);
            }
          }
        }
      }
      foreach (Segment segment in sweepEvent.EndingSegments)
      {
        this.sweepLine.Insert(segment);
        Tuple<Segment, Segment> neighbours = this.sweepLine.GetClosestNeighbours(segment);
        // A neighbour equal to the segment itself means there is nothing on that side.
        if (neighbours.Item1 != segment)
        {
          double[] crossing = neighbours.Item1.IntersectWith(segment);
          if (crossing != null)
          {
            SweepEvent candidate = new SweepEvent { X = crossing[0], Y = crossing[1] };
            // A crossing already queued is reused so that its IntersectingSegments gathers every
            // pair meeting there.
            SweepEvent existing = this.eventQueue.FindItemLike(candidate);
            if (existing == null)
            {
              candidate.IntersectingSegments.Add(neighbours.Item1);
              candidate.IntersectingSegments.Add(segment);
              this.eventQueue.Insert(candidate);
              intersections.Add(candidate);
            }
            else
            {
              existing.IntersectingSegments.Add(neighbours.Item1);
              existing.IntersectingSegments.Add(segment);
            }
          }
        }
        if (neighbours.Item2 != segment)
        {
          double[] crossing = neighbours.Item2.IntersectWith(segment);
          if (crossing != null)
          {
            SweepEvent candidate = new SweepEvent { X = crossing[0], Y = crossing[1] };
            SweepEvent existing = this.eventQueue.FindItemLike(candidate);
            if (existing == null)
            {
              candidate.IntersectingSegments.Add(segment);
              candidate.IntersectingSegments.Add(neighbours.Item2);
              this.eventQueue.Insert(candidate);
              intersections.Add(candidate);
            }
            else
            {
              existing.IntersectingSegments.Add(segment);
              existing.IntersectingSegments.Add(neighbours.Item2);
            }
          }
        }
      }
    }
  }
}
