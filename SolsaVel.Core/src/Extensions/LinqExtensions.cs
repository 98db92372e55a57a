namespace SolsaVel.Core.Extensions;

public static class LinqExtensions
{
    /// <summary>
    /// Returns the second element of a sequence, or a default value if the sequence contains less than two elements.
    /// </summary>
    public static T? Second<T>(this IEnumerable<T> enumerable)
    {
        // Count() walks the whole sequence and Skip walks it again, so a lazy or one-shot sequence
        // is enumerated twice.
        return enumerable.Count() < 2
            ? default
            : enumerable.Skip(1).First();
    }

    /// <summary>
    /// Returns the second element of a sequence, or a default value if the sequence contains less than two elements.
    /// </summary>
    public static T? Second<T>(this List<T> enumerable)
    {
        // List.Count is a stored value, so only the Skip walks the list.
        return enumerable.Count < 2
            ? default
            : enumerable.Skip(1).First();
    }

    /// <summary>
    /// Returns the second element of a sequence that satisfies a condition or a default value.
    /// </summary>
    public static T? Second<T>(this List<T> enumerable, Func<T, bool> predicate)
    {
        // The predicate runs on every element for the count and again until the second match, so
        // it must not have side effects.
        return enumerable.Count(predicate) < 2
            ? default
            : enumerable.Where(predicate).Skip(1).First();
    }

    /// <summary>
    /// Returns the second element of a sequence, or a default value if the sequence contains less than two elements.
    /// </summary>
    public static T? SecondOrDefault<T>(this IEnumerable<T> enumerable)
    {
        // After the count check there is always a second element, so FirstOrDefault behaves like
        // First here.
        return enumerable.Count() < 2
            ? default
            : enumerable.Skip(1).FirstOrDefault();
    }

    /// <summary>
    /// Returns the second element of a sequence, or a default value if the sequence contains less than two elements.
    /// </summary>
    public static T? SecondOrDefault<T>(this List<T> enumerable)
    {
        return enumerable.Count < 2
            ? default
            : enumerable.Skip(1).FirstOrDefault();
    }

    /// <summary>
    /// Returns the second element of a sequence that satisfies a condition or a default value.
    /// </summary>
    public static T? SecondOrDefault<T>(this List<T> enumerable, Func<T, bool> predicate)
    {
        // Same double pass over the predicate as in Second.
        return enumerable.Count(predicate) < 2
            ? default
            : enumerable.Where(predicate).Skip(1).FirstOrDefault();
    }

    /// <summary>
    /// Returns the minimum selected value in a generic sequence, or a default value if the sequence contains no elements.
    /// </summary>
    public static TResult? MinOrDefault<T, TResult>(this List<T> enumerable, Func<T, TResult> selector)
    {
        // For value types the empty result is default, e.g. 0 for int, which cannot be told apart
        // from a real minimum of 0.
        return enumerable.Select(selector).ToList().MinOrDefault();
    }

    /// <summary>
    /// Returns the minimum value in a generic sequence, or a default value if the sequence contains no elements.
    /// </summary>
    public static T? MinOrDefault<T>(this List<T> enumerable)
    {
        // Elements must be comparable, or Min throws.
        return enumerable.Count == 0
            ? default
            : enumerable.Min();
    }

    /// <summary>
    /// Returns the maximum value in a generic sequence, or a default value if the sequence contains no elements.
    /// </summary>
    public static TResult? MaxOrDefault<T, TResult>(this List<T> enumerable, Func<T, TResult> selector)
    {
        return enumerable.Select(selector).ToList().MaxOrDefault();
    }

    /// <summary>
    /// Returns the maximum value in a generic sequence, or a default value if the sequence contains no elements.
    /// </summary>
    public static T? MaxOrDefault<T>(this List<T> enumerable)
    {
        return enumerable.Count == 0
            ? default
            : enumerable.Max();
    }

    /// <summary>
    /// Returns the zero-based index of the first occurrence of a value in the specified sequence whose property matches the specified criteria, or -1 if the value is not found.
    /// </summary>
    public static int IndexOf<T>(this IEnumerable<T> items, Func<T, bool> predicate)
    {
        // Arguments are checked before any item is read.
        if (items == null)
        {
            throw new ArgumentNullException(nameof(items));
        }

        if (predicate == null)
        {
            throw new ArgumentNullException(nameof(predicate));
        }

        var index = 0;
        // Stops at the first match, and an empty sequence gives -1.
        foreach (T item in items)
        {
            if (predicate.Invoke(item))
            {
                return index;
            }

            index++;
        }

        return -1;
    }
}
