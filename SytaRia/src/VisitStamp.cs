/// <summary>
/// Tags edges with fresh numbers from one static counter whose first stamp is 1. StampAll tags a
/// whole list, and the two walks retag linked edges through Previous or Next until they reach null
/// or an edge that lacks the given mark.
/// </summary>
internal static class VisitStamp
{
    private static ulong s_mark;
    public static ulong NextStamp => ++s_mark;

    public static void StampAll(List<CoreEdge> edges)
    {
        var mark = NextStamp;
        foreach (var t in edges) t.Segment = mark;
    }

    public static void StampForward(CoreEdge before, ulong mark)
    {
        var mark1 = NextStamp;
        for (var t_e = before; t_e != null && t_e.Segment == mark; t_e = t_e.Previous)
            t_e.Segment = mark1;
    }

    public static void StampBackward(CoreEdge start, ulong mark)
    {
        var mark1 = NextStamp;
        for (var t_e = start; t_e != null && t_e.Segment == mark; t_e = t_e.Next)
            t_e.Segment = mark1;
    }
}
