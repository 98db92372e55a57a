/*
 * Models one ribbon button whose state (enabled, active, alternate look, icon override and
 * tooltip) is either fixed at construction or recomputed from optional delegates. Refresh pulls
 * fresh values from those delegates, recurses into the child items and reports whether anything
 * changed, so a caller can refresh a whole ribbon tree with one call. Children live in an
 * observable collection whose count changes drive CanExpand notifications. The extension methods
 * configure an item fluently after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolsaVel.Core.Controls;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace SolsaVel.Core.ViewModels.Measurement.Models
{
    public class RibbonItem : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Exposes the item itself so that Refresh can raise one notification on Self, making
        /// bindings to the whole item re-evaluate.
        /// </summary>
        public RibbonItem Self => this;

        // readonly
        public RibbonTypeEnum Item { get; }

        // dynamic
        private bool _enabled;
        public bool Enabled
        {
            get => _enabled;
            private set => SetProperty(ref _enabled, value);
        }

        private bool _active;
        public bool Active
        {
            get => _active;
            private set
            {
                SetProperty(ref _active, value);
                // ShowSelectedBar depends on Active, so it is notified here, even when Active did
                // not actually change.
                RaisePropertyChanged("ShowSelectedBar");
            }
        }

        private bool _alt;
        public bool Alt
        {
            get => _alt;
            private set => SetProperty(ref _alt, value);
        }

        private string _tooltip;
        public string Tooltip
        {
            get => _tooltip;
            internal set => SetProperty(ref _tooltip, value);
        }

        private bool _isExpanded = false;
        public BravodexObservableCollection<RibbonItem> SubItems { get; }

        public IMvxCommand<RibbonItem> SelectSubItemCommand { get => _selectSubItemCommand; internal set => SetProperty(ref _selectSubItemCommand, value); }

        /// <summary>
        /// With a null SubItems the lifted comparison against null yields false.
        /// </summary>
        public bool CanExpand => SubItems?.Count > 0;
        public bool IsExpanded { get => _isExpanded; set => SetProperty(ref _isExpanded, value); }

        private RibbonTypeEnum? _overrideIcon;
        public RibbonTypeEnum? OverrideIcon { get => _overrideIcon; private set => SetProperty(ref _overrideIcon, value); }

        /// <summary>
        /// True only for the listed path and view types while Active; for example, View_3D active
        /// gives true, and any unlisted type gives false whatever Active is.
        /// </summary>
        public bool ShowSelectedBar => (((new[] { 
                RibbonTypeEnum.Paths_Dot2Dot,
                RibbonTypeEnum.Paths_Points, 
                RibbonTypeEnum.Paths_Trace, 
                RibbonTypeEnum.Paths_Arc, 
                RibbonTypeEnum.Paths_Circle,
                RibbonTypeEnum.Paths_Null,
                RibbonTypeEnum.Paths_Wall,
                RibbonTypeEnum.View_Plan,
                RibbonTypeEnum.View_Fit,
                RibbonTypeEnum.View_3D,
                RibbonTypeEnum.View_Surface,
                RibbonTypeEnum.View_Contours}).Contains(Item)) && Active);

        public Func<bool> EnabledFunc { get; }
        public Func<bool> ActiveFunc { get; }
        public Func<bool> AltFunc { get; }
        public Func<RibbonTypeEnum?> OverrideIconFunc { get; }

        private Func<string> _tooltipFunc;
        private IMvxCommand<RibbonItem> _selectSubItemCommand;
        private int _oldCount = 0;

        public Func<string> TooltipFunc { get => _tooltipFunc; set => _tooltipFunc = value; }

        public RibbonItem(RibbonTypeEnum item, bool enabled = true, bool alt = true, RibbonTypeEnum? overrideIcon = null,
            Func<bool> enabledFunc = null, Func<bool> activeFunc = null, Func<bool> altFunc = null, Func<RibbonTypeEnum?> overrideIconFunc = null)
        {
            Item = item;
            Enabled = enabled;
            Alt = alt;
            OverrideIcon = overrideIcon;
            IsExpanded = false;
            EnabledFunc = enabledFunc;
            ActiveFunc = activeFunc;
            AltFunc = altFunc;
            OverrideIconFunc = overrideIconFunc;
            SubItems = new BravodexObservableCollection<RibbonItem>();
            SubItems.CollectionChanged += SubItems_CollectionChanged;

            Refresh();
        }

        private void SubItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // _oldCount holds the last seen count, so CanExpand is raised only on a change into or
            // out of empty: 0 to 1 or 1 to 0 notifies, 2 to 3 does not.
            if (SubItems.Count != _oldCount)
            {
                if(SubItems.Count == 0 || _oldCount == 0)
                    RaisePropertyChanged(nameof(CanExpand));
                _oldCount = SubItems.Count;
            }
        }

        public void SetSubItems(List<RibbonItem> subItems)
        {
            // Replacing the children always leaves the item collapsed.
            SubItems?.ReplaceWith(subItems);
            IsExpanded = false;
        }

        public bool Refresh()
        {
            (bool eo, bool ao, bool al
                , string oos
                , RibbonTypeEnum? oo) = 
                (Enabled, Active, Alt
                , Tooltip
                , OverrideIcon);

            // A property with no delegate keeps the value set in the constructor or by the
            // extension methods.
            if(EnabledFunc != null) Enabled = EnabledFunc.Invoke();
            if(ActiveFunc != null) Active = ActiveFunc.Invoke();
            if(AltFunc != null) Alt = AltFunc.Invoke();
            if(OverrideIconFunc != null) OverrideIcon = OverrideIconFunc.Invoke();
            if (_tooltipFunc != null) Tooltip = _tooltipFunc.Invoke();

            bool subItemsChanged = false;
            if (SubItems != null)
            {
                foreach (var item in SubItems)
                {
                    // The |= operator does not short-circuit, so every child is refreshed even
                    // after one has already reported a change.
                    subItemsChanged |= item.Refresh();
                }
            }

            // Raised on every call, whether or not anything changed.
            RaisePropertyChanged(() => Self);
            // True when any property of this item or any child changed; string.Equals counts two
            // null tooltips as equal.
            return !(eo == Enabled && ao == Active && al == Alt && oo == OverrideIcon && string.Equals(oos, Tooltip)) || subItemsChanged;
        }

        
    }

    public static class RibbonItemExtensions
    {
        public static RibbonItem WithSubItems(this RibbonItem ribbonItem, List<RibbonItem> subItems, IMvxCommand<RibbonItem> selectedCommand = null)
        {
            ribbonItem.SetSubItems(subItems);
            ribbonItem.SelectSubItemCommand = selectedCommand;
            return ribbonItem;
        }

        public static RibbonItem WithExpanded(this RibbonItem ribbonItem,bool expanded)
        {
            ribbonItem.IsExpanded = expanded;
            return ribbonItem;
        }

        public static RibbonItem WithTooltip(this RibbonItem ribbonItem, string tooltip)
        {
            ribbonItem.Tooltip = tooltip;
            return ribbonItem;
        }

        public static RibbonItem WithTooltipFunc(this RibbonItem ribbonItem, Func<string> func)
        {
            ribbonItem.TooltipFunc = func;
            // Sets the tooltip at once so it is correct before the first Refresh.
            ribbonItem.Tooltip = func.Invoke();
            return ribbonItem;
        }
    }
}
