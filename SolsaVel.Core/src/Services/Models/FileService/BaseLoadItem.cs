/*
 * Abstract load-list entry that exposes a name and dates, with two comparison helpers for sorting.
 * Both helpers place GroupingLoadItem entries ahead of every other entry, whichever direction is
 * asked for. Remaining entries are ordered by date or by ordinal name.
 */
using System;

namespace SolsaVel.Core.Services.Models.FileService
{
    public abstract class BaseLoadItem
    {
        public abstract string Name { get; }

        public abstract DateTime? Date { get; protected set; }

        public abstract DateTime? CreatedAt { get; }

        public abstract DateTime? LastModified { get; }

        /// <summary>
        /// A missing Date counts as DateTime.MinValue, so undated items sort first when ascending
        /// and last when descending. A null other returns -1, which places this item before it.
        /// </summary>
        public int CompareByDate(BaseLoadItem other, bool ascending)
        {
            if (other == null)
            {
                return -1;
            }

            if (this is GroupingLoadItem && !(other is GroupingLoadItem))
            {
                return -1;
            }

            if (!(this is GroupingLoadItem) && other is GroupingLoadItem)
            {
                return 1;
            }

            if (ascending)
            {
                return Date.GetValueOrDefault().CompareTo(other.Date.GetValueOrDefault());
            }

            return other.Date.GetValueOrDefault().CompareTo(Date.GetValueOrDefault());
        }

        public int CompareByName(BaseLoadItem other, bool ascending)
        {
            // A null name on either side returns -1 without comparing, so two nameless items each
            // report being the smaller one.
            if (other == null || other.Name == null || Name == null)
            {
                return -1;
            }

            if (this is GroupingLoadItem && !(other is GroupingLoadItem))
            {
                return -1;
            }

            if (!(this is GroupingLoadItem) && other is GroupingLoadItem)
            {
                return 1;
            }

            if (ascending)
            {
                // Ordinal comparison is case-sensitive and uses code points, so "Zeta" sorts
                // before "alpha".
                return string.Compare(Name, other.Name, StringComparison.Ordinal);
            }

            return string.Compare(other.Name, Name, StringComparison.Ordinal);
        }
    }
}
