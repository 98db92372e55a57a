/*
 * Runs an action on each item of a sequence, and uses that to copy a sequence into a new
 * ObservableCollection. The copy is null when the source is null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SolsaVel.Core.Extensions
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> enumeration, Action<T> action)
        {
            // There is no null check here, so a null sequence throws when the foreach starts.
            foreach (var item in enumeration)
            {
                action(item);
            }
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            if (source == null)
                return null;

            var collection = new ObservableCollection<T>();
            // Items are added one at a time in source order.
            source.ForEach(collection.Add);
            return collection;
        }
    }
}
