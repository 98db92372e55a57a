namespace SolsaVel.Core.Extensions;

public static class IListExtensions
{
    /// <summary>
    /// Adds the elements of the specified collection to the end of the List.
    /// </summary>
    /// <param name="list">The list</param>
    /// <param name="items">The items to be contained in the list</param>
    /// <typeparam name="T">Any item</typeparam>
    public static void AddRange<T>(this IList<T> list, List<T> items)
    {
        // Items go through IList.Add one at a time in order, so the list's own Add logic runs once
        // per item.
        foreach (var item in items)
        {
            list.Add(item);
        }
    }

    /// <summary>
    /// Adds the elements of the specified collection to the end of the List.
    /// </summary>
    /// <param name="list">The list</param>
    /// <param name="items">The items to be contained in the list</param>
    /// <typeparam name="T">Any item</typeparam>
    public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
    {
        // items is enumerated once, so a lazy query runs only once here. A null items argument
        // throws.
        foreach (var item in items)
        {
            list.Add(item);
        }
    }
}
