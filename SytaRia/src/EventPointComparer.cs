/// <summary>
/// Orders event points by X, then by Y, using exact float equality rather than the tolerance in
/// EventPoint.IsAt, so the sweep meets points left to right and bottom to top; nulls sort before
/// any point and two nulls are equal.
/// </summary>
internal class EventPointComparer : IComparer<EventPoint>
{
    public int Compare(EventPoint? l1, EventPoint? l2)
    {
        if (l1 == null || l2 == null)
        {
            if (l1 == l2)
            {
                return 0;
            }
            
            if (l1 == null)
            {
                return -1;
            }

            if (l2 == null)
            {
                return 1;
            }
        }
        
        if ((l1!.Location.X == l2!.Location.X))
        {
            if (l1.Location.Y == l2.Location.Y)
            {
                return 0;
            }

            return l1.Location.Y < l2.Location.Y ? -1 : 1;
        }
        
        return l1.Location.X < l2.Location.X ? -1 : 1;
    }
}
