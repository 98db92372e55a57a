/*
 * Empties a collection, then refills it with another collection's items in their enumeration
 * order.
 */
namespace SolsaVel.Core.Extensions;

public static class ICollectionExtensions
{
    public static void ReplaceWith<T>(this ICollection<T> collection, ICollection<T> newColl)
    {
        collection.Clear();
        foreach (var item in newColl)
        {
            collection.Add(item);
        }
    }
}
