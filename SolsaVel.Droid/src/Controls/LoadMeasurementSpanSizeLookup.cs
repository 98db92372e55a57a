/*
 * Tells a RecyclerView GridLayoutManager how many spans each adapter position takes. It looks the
 * item up in Items, gives GroupingLoadItem entries two spans and every other item one. Items can
 * only be set from inside the assembly, and it must be set before layout asks for sizes.
 */
using System.Collections;
using System.Collections.Generic;
using SolsaVel.Core.Services.Models.FileService;
using AndroidX.RecyclerView.Widget;

namespace SolsaVel.Droid.Controls
{
    public class LoadMeasurementSpanSizeLookup : GridLayoutManager.SpanSizeLookup
    {
        public IEnumerable Items { get; internal set; }

        public LoadMeasurementSpanSizeLookup() : base()
        {

        }

        public override int GetSpanSize(int position)
        {
            // With no Items assigned, every position reports 0 spans.
            if (Items == null)
            {
                return 0;
            }

            object item = null;
            if (Items is IList list)
            {
                item = list[position];
            }

            // This path runs when Items is not an IList or when the indexed entry is null. For
            // position 2 the loop calls MoveNext three times, which leaves Current on the third
            // item.
            if (item == null)
            {
                //Since the IEnumerable interface does not have accessors for specific item, we just have
                //to walk to the item using a fresh enumerator.
                var enumerator = Items.GetEnumerator();
                for (int i = 0; i <= position; i++)
                {
                    enumerator.MoveNext();
                }
                item = enumerator.Current;
            }

            // Only the item's type decides the span, never its contents.
            if (item is GroupingLoadItem)
            {
                return 2;
            }
            else
            {
                return 1;
            }
        }
    }
}
