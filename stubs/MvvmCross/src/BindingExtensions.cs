// Stand-in for MvvmCross.Binding.Extensions: counting and indexing a non-generic item source.
using System.Collections;

namespace MvvmCross.Binding.Extensions
{
    public static class MvxEnumerableExtensions
    {
        public static int Count(this IEnumerable items)
        {
            if (items is ICollection collection) return collection.Count;
            var count = 0;
            foreach (var _ in items) count++;
            return count;
        }

        public static object ElementAt(this IEnumerable items, int position)
        {
            if (items is IList list) return list[position];
            foreach (var item in items)
                if (position-- == 0) return item;
            return null;
        }
    }
}
