using SytaRia.Model;
using System.Linq;

static class CircularListExtensions
{
    /// <summary>
    /// Get the predecessor of an element e at a certain index
    /// </summary>
    /// <param name="e">Enumerable list</param>
    /// <param name="index">Index of e from where to get the predecessor</param>
    /// <returns>Predecessor of e[index]</returns>
    internal static T PreviousItem<T>(this IEnumerable<T> e, int index)
    {
        // Only one wrap is applied, so index must lie between minus Count and twice Count minus
        // one; an empty sequence fails in ElementAt.
        if (index < 0)
        {
            // Count is evaluated repeatedly, so a lazily built sequence is enumerated several
            // times per call.
            index += e.Count();
        }
        else if (index >= e.Count())
        {
            index -= e.Count();
        }

        var tmp = index - 1;
        // Index 0 wraps to the last element.
        if (tmp < 0){
            tmp += e.Count();
        }

        return e.ElementAt(tmp);
    }

    /// <summary>
    /// Get element e at a certain index
    /// </summary>
    /// <param name="e">Enumerable list</param>
    /// <param name="index">Index of element e</param>
    /// <returns>Element e[index]</returns>
    internal static T WrapItem<T>(this IEnumerable<T> e, int index)
    {
        if (index < 0)
        {
            index += e.Count();
        }
        else if (index >= e.Count())
        {
            index -= e.Count();
        }

        return e.ElementAt(index);
    }

    /// <summary>
    /// Get successor of an element e at a certain index
    /// </summary>
    /// <param name="e">Enumerable list</param>
    /// <param name="index">Index of e from where to get the successor</param>
    /// <returns>Successor of e[index]</returns>
    internal static T NextItem<T>(this IEnumerable<T> e, int index)
    {
        if (index < 0)
        {
            index += e.Count();
        }
        else if (index >= e.Count())
        {
            index -= e.Count();
        }

        var tmp = index + 1;
        // The last index wraps to the first element.
        if (tmp >= e.Count()){
            tmp -= e.Count();
        }

        return e.ElementAt(tmp);
    }

    /// <summary>
    /// Get predecessor of, element at and successor of a certain index
    /// </summary>
    /// <param name="e">Enumerable list</param>
    /// <param name="index">Index of element e</param>
    /// <returns>Predecessor of, element, succesor of element e[index]</returns>
    internal static (T pred, T act, T succ) PrevCurrentNext<T>(this IEnumerable<T> e, int index)
    {
        var pred = CircularListExtensions.PreviousItem(e, index);
        var self = CircularListExtensions.WrapItem(e, index);
        var succ = CircularListExtensions.NextItem(e, index);

        return (pred, self, succ);
    }

    /// <summary>
    /// Get two predecessors, element e and two successors at a certain index
    /// </summary>
    /// <param name="e">Enumerable list</param>
    /// <param name="index">Index of element e</param>
    /// <returns>Predecessors, element and succesors of element e[index]</returns>
    internal static (T pred2Act, T pred1Act, T act, T succ1Act, T succ2Act) GetFiveAround<T>(this IEnumerable<T> e, int index)
    {
        var pred2Act = CircularListExtensions.PreviousItem(e, index - 1);
        var pred1Act = CircularListExtensions.PreviousItem(e, index);
        var act = CircularListExtensions.WrapItem(e, index);
        var succ1Act = CircularListExtensions.NextItem(e, index);
        var succ2Act = CircularListExtensions.NextItem(e, index + 1);

        return (pred2Act, pred1Act, act, succ1Act, succ2Act);
    }

    internal static IGrouping<TKey, TElement> ToGrouping<TKey, TElement>(this IEnumerable<TElement> source, TKey key)
    {
        return new Grouping<TKey, TElement>(key, source);
    }
}
