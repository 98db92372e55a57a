/// <summary>
/// Sort order is import for the status structure.
///
/// Segments here are compared based on the Y values of their first, then their second Points, finally X values of their first then second points.
/// </summary>
internal class LineSegmentComparer : IComparer<LineSegment2>
{
    /// <summary>
    /// Ties on all coordinates fall back to Id so distinct segments never compare equal.
    /// </summary>
    public int Compare(LineSegment2 l1, LineSegment2 l2)
    {
        if (l1.Endpoints[0].Y < l2.Endpoints[0].Y) { return -1; }
        if (l1.Endpoints[0].Y > l2.Endpoints[0].Y) { return 1; }
        if (l1.Endpoints[1].Y < l2.Endpoints[1].Y) { return -1; }
        if (l1.Endpoints[1].Y > l2.Endpoints[1].Y) { return 1; }
        
        if (l1.Endpoints[0].X < l2.Endpoints[0].X) { return -1; }
        if (l1.Endpoints[0].X > l2.Endpoints[0].X) { return 1; }
        if (l1.Endpoints[1].X < l2.Endpoints[1].X) { return -1; }
        if (l1.Endpoints[1].X > l2.Endpoints[1].X) { return 1; }
        if (l1.Id > l2.Id) { return 1; }
        if (l1.Id < l2.Id) { return -1; }
        return 0;
    }
}
