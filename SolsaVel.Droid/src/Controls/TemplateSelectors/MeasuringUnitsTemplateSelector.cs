/*
 * Maps measuring-unit list items to row layouts for an MvvmCross recycler view: GetItemViewType
 * turns each item into a view-type number, and GetItemLayoutId turns that number into a layout
 * resource.
 */
using MvvmCross.DroidX.RecyclerView.ItemTemplates;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using SolsaVel.Core.ViewModels.Settings.Items;
using SolsaVel.Droid.Controls.Holders;

namespace SolsaVel.Droid.Controls.TemplateSelectors
{
    public class MeasuringUnitsTemplateSelector : IMvxTemplateSelector
    {
        private const int SelectableUnitItem = 0;
        private const int SeparatorItem = 1;

        public int ItemTemplateId { get; set; }

        public int GetItemViewType(object item)
        {
            if (item is SeparatorSelectableUnit)
                return SeparatorItem;

            return SelectableUnitItem;
        }

        public int GetItemLayoutId(int viewType)
        {
            switch (viewType)
            {
                case SeparatorItem:
                    return Resource.Layout.item_separator;
                // Any view type other than the separator, including unexpected values, falls back
                // to the unit row layout.
                default:
                    return Resource.Layout.item_measuring_unit;
            }
        }
    }
}
