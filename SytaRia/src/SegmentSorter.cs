/*
 * Arranges 2D segments, each with a nullable start point and a plain end point, into connected
 * order or into groups of touching pieces, matching points through ApproximatelyEquals2D. Both
 * ordering methods first build a map from each segment to its neighbour before and after by
 * comparing every pair of segments, then walk that map from a chosen head. The reversible variants
 * also accept neighbours that touch end-to-end or start-to-start, and flip segments in place as
 * the walk reaches them, so they change the items they return. The grouping methods use the same
 * pairwise neighbour search but merge overlapping neighbourhoods into groups instead of walking. A
 * point where the path splits throws BranchingException, and some inputs with more than one open
 * chain throw MultipleShapesException.
 */
using SytaRia.Exceptions;
using SytaRia.Logging;
using SytaRia.Model.Sortables;
using System.Linq;
using System.Numerics;

internal static class SegmentSorter
{
    /// <summary>
    /// Returns a new list ordered so that each segment's end meets the next one's start, and leaves
    /// the input list's order untouched. When vector is given, the walk starts at the segment whose
    /// start matches it, and in an open chain the part before that segment is appended after the
    /// rest. Every segment is compared with every other one, so the cost grows with the square of
    /// the count.
    /// </summary>
    public static List<T> OrderSegments<T>(this List<T> list, Vector2? vector = null) where T : class, ISortable2
    {
        ArgumentNullException.ThrowIfNull(list, nameof(list));
        // An empty input yields a fresh empty list rather than the input instance.
        if (list.Count == 0)
        {
            return new List<T>();
        }
        // first is the head of an open chain, the one item with no previous neighbour; it stays
        // null when every item has one, as in a closed loop.
        T? first = null;
        // If several starts match vector, the last one in list order wins.
        T? lastOptional = null;
        // Dictionary<item = { previous item, next item }>
        Dictionary<T, (T?, T?)> connectionMap = new Dictionary<T, (T?, T?)> { };
        foreach (T item in list)
        {
            if (item.StartPoint == null)
            {
                throw new InvalidOperationException("Cannot sort if StartPoint is null");
            }
            // This test uses exact equality, while the linking below goes through
            // ApproximatelyEquals2D.
            if (item.StartPoint == item.EndPoint)
            {
                throw new InvalidOperationException("Cannot sort if item is zero-length");
            }
            if (vector != null && VectorExtensions2.ApproximatelyEquals2D(item.StartPoint.Value, vector.Value))
            {
                lastOptional = item;
            }
            T? previous = null;
            T? next = null;
            // Validation is repeated for otherItem, so a bad item anywhere in the list throws
            // during the first outer pass.
            foreach (T otherItem in list)
            {
                if (otherItem.StartPoint == null)
                {
                    throw new InvalidOperationException("Cannot sort if StartPoint is null");
                }
                if (otherItem.StartPoint == otherItem.EndPoint)
                {
                    throw new InvalidOperationException("Cannot sort if item is zero-length");
                }
                if (otherItem == item)
                {
                    continue;
                }
                // isPrevious means the other segment ends where item starts, and
                // isOverlapping2Front means it starts where item ends, which makes it the next
                // piece; the other two flags only feed the overlap test.
                bool isPrevious = VectorExtensions2.ApproximatelyEquals2D(otherItem.EndPoint, item.StartPoint.Value);
                bool isOverlapping1Front = VectorExtensions2.ApproximatelyEquals2D(otherItem.StartPoint.Value, item.StartPoint.Value);
                bool isOverlapping2Front = VectorExtensions2.ApproximatelyEquals2D(otherItem.StartPoint.Value, item.EndPoint);
                bool isOverlappingBack = VectorExtensions2.ApproximatelyEquals2D(otherItem.EndPoint, item.EndPoint);
                // Rejects a pair that shares both endpoints, either running opposite ways (the
                // other is both previous and next) or running the same way (same start and same
                // end).
                if (isPrevious && isOverlapping2Front || isOverlappingBack && isOverlapping1Front)
                {
                    throw new InvalidOperationException("Cannot sort of two or more items overlap completely");
                }
                if (isPrevious)
                {
                    // A second segment ending at the same start point means the path splits there.
                    if (previous != null)
                    {
                        throw new BranchingException();
                    }
                    previous = otherItem;
                }
                if (isOverlapping2Front)
                {
                    if (next != null)
                    {
                        throw new BranchingException();
                    }
                    next = otherItem;
                }
            }
            connectionMap[item] = (previous, next);
            // Only one item may lack a previous neighbour; finding a second one means a second
            // open chain.
            if (previous == null)
            {
                if (first != null)
                {
                    throw new MultipleShapesException();
                }
                first = item;
            }
        }
        // A start matching vector overrides the natural head, so a loop can be entered at any
        // segment.
        if (lastOptional != null)
        {
            first = lastOptional;
        }
        // No head means every item has a previous neighbour, so the walk starts at the list's
        // first item.
        if (first == null)
        {
            first = list.First();
        }
        List<T> sortedList = new List<T> { };
        // Follows next links until an open end (null) is reached or the loop returns to the head.
        for (T? item = first; item != null; item = connectionMap[item].Item2)
        {
            sortedList.Add(item);
            if (connectionMap[item].Item2 == first)
            {
                break;
            }
        }
        // Starting mid-chain stops at the chain's far end with items still missing. Example: for a
        // chain A→B→C→D with vector at C's start, the walk gives C, D; this block then finds A,
        // the only item with no previous, and adds A, B, stopping because B's next is C. The
        // result is C, D, A, B.
        if (vector != null && sortedList.Count < list.Count)
        {
            // Single throws unless exactly one entry has an empty previous slot.
            KeyValuePair<T, (T?, T?)> other = connectionMap.Single(pair => pair.Value.Item1 == null);
            T? last = other.Key;
            for (T? item = last; item != null; item = connectionMap[item].Item2)
            {
                sortedList.Add(item);
                // Stopping at last as well as at first keeps this walk from re-entering the
                // segment it began with.
                if (connectionMap[item].Item2 == first || connectionMap[item].Item2 == last)
                {
                    break;
                }
            }
        }
        return sortedList;
    }

    /// <summary>
    /// Works like OrderSegments, but a neighbour may touch in either orientation. Segments that run
    /// against the chain are reversed in place and their map entries are swapped, so the caller's
    /// items change direction.
    /// </summary>
    public static List<T> OrderReversibleSegments<T>(this List<T> list, Vector2? vector = null) where T : class, ISortable2, IReversable
    {
        ArgumentNullException.ThrowIfNull(list, nameof(list));
        if (list.Count == 0)
        {
            return new List<T>();
        }
        T? first = null;
        T? lastOptional = null;
        // Counts null neighbour slots across all items: an open chain has two and a closed loop
        // has none.
        int openEnds = 0;
        // Dictionary<item = { previous item, next item }>
        Dictionary<T, (T?, T?)> connectionMap = new Dictionary<T, (T?, T?)>();
        foreach (T item in list)
        {
            if (item.StartPoint == null)
            {
                throw new InvalidOperationException("Cannot sort if StartPoint is null");
            }
            if (item.StartPoint == item.EndPoint)
            {
                throw new InvalidOperationException("Cannot sort if item is zero-length");
            }
            if (vector != null && VectorExtensions2.ApproximatelyEquals2D(item.StartPoint.Value, vector.Value))
            {
                lastOptional = item;
            }
            T? previous = null;
            T? next = null;
            foreach (T otherItem in list)
            {
                if (otherItem.StartPoint == null)
                {
                    throw new InvalidOperationException("Cannot sort if StartPoint is null");
                }
                if (otherItem.StartPoint == otherItem.EndPoint)
                {
                    throw new InvalidOperationException("Cannot sort if item is zero-length");
                }
                if (otherItem == item)
                {
                    continue;
                }
                bool isPrevious = VectorExtensions2.ApproximatelyEquals2D(otherItem.EndPoint, item.StartPoint.Value);
                bool isOverlapping1Front = VectorExtensions2.ApproximatelyEquals2D(otherItem.StartPoint.Value, item.StartPoint.Value);
                bool isOverlapping2Front = VectorExtensions2.ApproximatelyEquals2D(otherItem.StartPoint.Value, item.EndPoint);
                bool isOverlappingBack = VectorExtensions2.ApproximatelyEquals2D(otherItem.EndPoint, item.EndPoint);
                if (isPrevious && isOverlapping2Front || isOverlappingBack && isOverlapping1Front)
                {
                    throw new InvalidOperationException("Cannot sort of two or more items overlap completely");
                }
                // A neighbour touching item's start with either of its ends goes into the previous
                // slot, and one touching item's end with either end goes into the next slot,
                // whatever its direction.
                if (isPrevious || isOverlapping1Front)
                {
                    if (previous != null)
                    {
                        throw new BranchingException();
                    }
                    previous = otherItem;
                }
                if (isOverlapping2Front || isOverlappingBack)
                {
                    if (next != null)
                    {
                        throw new BranchingException();
                    }
                    next = otherItem;
                }
            }
            connectionMap[item] = (previous, next);
            // The head is a piece with a free end at either side. A single open chain has exactly
            // two free ends, so more than two means more than one shape.
            if (previous == null || next == null)
            {
                openEnds += (previous == null ? 1 : 0) + (next == null ? 1 : 0);
                if (openEnds > 2)
                {
                    throw new MultipleShapesException();
                }
                // first becomes the first item in list order that has a free end.
                first ??= item;
            }
        }
        // A head whose free end is its EndPoint is flipped so the walk can leave from it.
        if (first != null && first != lastOptional && connectionMap[first].Item1 != null)
        {
            // Example: a head with slots (X, null) has its free end at its EndPoint. After Reverse
            // its slots become (null, X), so the walk below leaves through X.
            first.Reverse();
            (T?, T?) headTuple = connectionMap[first];
            connectionMap[first] = (headTuple.Item2, headTuple.Item1);
        }
        if (lastOptional != null)
        {
            first = lastOptional;
        }
        if (first == null)
        {
            first = list.First();
        }
        List<T> sortedList = new List<T>();
        for (T? item = first; item != null; item = connectionMap[item].Item2)
        {
            sortedList.Add(item);
            T? next = connectionMap[item].Item2;
            if (next != null)
            {
                // If item's end does not meet next's start, next touches end-to-end and is flipped
                // before the loop step reads its entry. Example: item ends at P and next runs Q→P,
                // so next's slots (R, item) become (item, R), and the walk then moves on from next
                // to R.
                if (!VectorExtensions2.ApproximatelyEquals2D(item.EndPoint, next.StartPoint!.Value))
                {
                    next.Reverse();
                    (T?, T?) tuple = connectionMap[next];
                    connectionMap[next] = (tuple.Item2, tuple.Item1);
                }
            }
            // In a loop, the segment before the head ends up pointing back to it, which ends the
            // walk.
            if (connectionMap[item].Item2 == first)
            {
                break;
            }
        }
        // This is the same wraparound as in OrderSegments, with the same flipping at each step.
        if (vector != null && sortedList.Count < list.Count)
        {
            // Single throws unless exactly one entry has an empty previous slot.
            KeyValuePair<T, (T?, T?)> other = connectionMap.Single(pair => pair.Value.Item1 == null);
            T? last = other.Key;
            for (T? item = last; item != null; item = connectionMap[item].Item2)
            {
                sortedList.Add(item);
                T? next = connectionMap[item].Item2;
                if (next != null)
                {
                    if (!VectorExtensions2.ApproximatelyEquals2D(item.EndPoint, next.StartPoint!.Value))
                    {
                        next.Reverse();
                        (T?, T?) tuple = connectionMap[next];
                        connectionMap[next] = (tuple.Item2, tuple.Item1);
                    }
                }
                if (connectionMap[item].Item2 == first || connectionMap[item].Item2 == last)
                {
                    break;
                }
            }
        }
        return sortedList;
    }

    /// <summary>
    /// Splits segments into lists of touching pieces without ordering the pieces within a group.
    /// Each item contributes itself and its direct neighbours as a small set, and that set joins
    /// every existing group it shares a member with. Unlike the ordering methods, this method makes
    /// no zero-length or overlap checks.
    /// </summary>
    public static List<List<T>> GroupConnectedSegments<T>(this List<T> list) where T : class, ISortable2
    {
        ArgumentNullException.ThrowIfNull(list, nameof(list));
        if (list.Count == 0)
        {
            return new List<List<T>>();
        }
        List<List<T>> groupedList = new List<List<T>>();
        foreach (T item in list)
        {
            if (item.StartPoint == null)
            {
                throw new InvalidOperationException("Cannot sort if StartPoint is null");
            }
            T? previous = null;
            T? next = null;
            foreach (T otherItem in list)
            {
                if (otherItem.StartPoint == null)
                {
                    throw new InvalidOperationException("Cannot sort if StartPoint is null");
                }
                if (otherItem == item)
                {
                    continue;
                }
                bool isPrevious = VectorExtensions2.ApproximatelyEquals2D(otherItem.EndPoint, item.StartPoint.Value);
                bool isNext = VectorExtensions2.ApproximatelyEquals2D(otherItem.StartPoint.Value, item.EndPoint);
                if (isPrevious)
                {
                    if (previous != null)
                    {
                        throw new BranchingException();
                    }
                    previous = otherItem;
                }
                if (isNext)
                {
                    if (next != null)
                    {
                        throw new BranchingException();
                    }
                    next = otherItem;
                }
            }
            // The null-forgiving operators only silence nullability warnings. The Where drops
            // missing neighbours, so an end piece yields two entries and an isolated piece yields
            // one.
            IEnumerable<T> enclosingItems = new List<T>() { previous!, item, next! }.Where(entry => entry != null).Cast<T>();
            // Collects every existing group that already holds any of these items.
            List<List<T>> miniList = groupedList.Where(group => group.Intersect(enclosingItems).Any()).ToList();
            if (miniList.Count == 0)
            {
                groupedList.Add(enclosingItems.ToList());
            }
            else if (miniList.Count == 1)
            {
                // With one matching group, the neighbourhood is appended to it and duplicates are
                // removed below.
                miniList.Single().AddRange(enclosingItems);
            }
            else
            {
                // With several matching groups, they are concatenated into one list that replaces
                // them all.
                List<T> combined = miniList.SelectMany(m => m).ToList();
                foreach (List<T> mini in miniList)
                {
                    groupedList.Remove(mini);
                }
                groupedList.Add(combined);
            }
            // Appending and merging can repeat items, so every group is de-duplicated after each
            // item; Distinct keeps first occurrences in their order.
            for (int i = 0; i < groupedList.Count; i++)
            {
                List<T> _list = groupedList[i];
                groupedList[i] = _list.Distinct().ToList();
            }
        }
        return groupedList;
    }

    /// <summary>
    /// Groups segments the same way as GroupConnectedSegments, but neighbours count in either
    /// orientation and fully overlapping pairs throw. No segment is reversed.
    /// </summary>
    public static List<List<T>> GroupConnectedReversibleSegments<T>(this List<T> list) where T : class, ISortable2, IReversable
    {
        ArgumentNullException.ThrowIfNull(list, nameof(list));
        if (list.Count == 0)
        {
            return new List<List<T>>();
        }
        List<List<T>> groupedList = new List<List<T>>();
        foreach (T item in list)
        {
            if (item.StartPoint == null)
            {
                throw new InvalidOperationException("Cannot sort if StartPoint is null");
            }
            T? previous = null;
            T? next = null;
            foreach (T otherItem in list)
            {
                if (otherItem.StartPoint == null)
                {
                    throw new InvalidOperationException("Cannot sort if StartPoint is null");
                }
                if (otherItem == item)
                {
                    continue;
                }
                bool isPreviousFront = VectorExtensions2.ApproximatelyEquals2D(otherItem.EndPoint, item.StartPoint.Value);
                bool isPreviousBack = VectorExtensions2.ApproximatelyEquals2D(otherItem.StartPoint.Value, item.StartPoint.Value);
                bool isNextFront = VectorExtensions2.ApproximatelyEquals2D(otherItem.StartPoint.Value, item.EndPoint);
                bool isNextBack = VectorExtensions2.ApproximatelyEquals2D(otherItem.EndPoint, item.EndPoint);
                if (isPreviousFront && isNextFront || isNextBack && isPreviousBack)
                {
                    throw new InvalidOperationException("Cannot sort of two or more items overlap completely");
                }
                // As in OrderReversibleSegments, either end of otherItem may touch, and the slot
                // does not record which end it was.
                if (isPreviousFront || isPreviousBack)
                {
                    if (previous != null)
                    {
                        throw new BranchingException();
                    }
                    previous = otherItem;
                }
                if (isNextFront || isNextBack)
                {
                    if (next != null)
                    {
                        throw new BranchingException();
                    }
                    next = otherItem;
                }
            }
            IEnumerable<T> enclosingItems = new List<T>() { previous!, item, next! }.Where(entry => entry != null).Cast<T>();
            List<List<T>> miniList = groupedList.Where(group => group.Intersect(enclosingItems).Any()).ToList();
            if (miniList.Count == 0)
            {
                groupedList.Add(enclosingItems.ToList());
            }
            else if (miniList.Count == 1)
            {
                miniList.Single().AddRange(enclosingItems);
            }
            else
            {
                List<T> combined = miniList.SelectMany(m => m).ToList();
                foreach (List<T> mini in miniList)
                {
                    groupedList.Remove(mini);
                }
                groupedList.Add(combined);
            }
            for (int i = 0; i < groupedList.Count; i++)
            {
                List<T> _list = groupedList[i];
                groupedList[i] = _list.Distinct().ToList();
            }
        }
        return groupedList;
    }

    /// <summary>
    /// Removes in place every segment whose start approximately equals its end, and returns the
    /// same list instance. Segments with a null start are kept.
    /// </summary>
    public static List<T> RemoveZeroLengthSegments<T>(this List<T> list) where T : class, ISortable2
    {
        // Removals are collected first, because removing from a list while a foreach enumerates it
        // throws.
        List<T> toRemove = new List<T>();
        foreach (T item in list)
        {
            if (item.StartPoint != null)
            {
                if (VectorExtensions2.ApproximatelyEquals2D(item.StartPoint.Value, item.EndPoint))
                {
                    toRemove.Add(item);
                }
            }
        }
        Diagnostics.LogDetailed($"Removing {toRemove.Count} zero-length items");
        foreach (T item in toRemove)
        {
            // Each Remove call takes out the first matching occurrence, so a segment listed twice
            // is collected twice and removed twice.
            list.Remove(item);
        }
        return list;
    }

    /// <summary>
    /// Uses exact equality to check that each item starts where the item paired with it by the two
    /// circular helpers ends. An empty list gives true, since All over no entries is true. A null
    /// StartPoint compares unequal and gives false.
    /// </summary>
    public static bool IsClosedLoop<T>(this List<T> list) where T : class, ISortable2
    {
        Dictionary<T, bool> valuePair = new Dictionary<T, bool> { };
        for (int i = 0; i < list.Count; i++)
        {
            T item0 = CircularListExtensions.PreviousItem(list, i);
            T item1 = CircularListExtensions.WrapItem(list, i);
            // The map is keyed by item, so a segment that appears twice keeps only the result from
            // its last index.
            valuePair[item1] = item0.EndPoint == item1.StartPoint;
        }
        return valuePair.All(item => item.Value);
    }
}
