/*
 * Wraps a Tag as a selectable item for binding, with change notification from MvvmCross. IsCustom
 * and IsCustomTagSelected are computed from Tag and IsSelected, so the setters of those two raise
 * change events for them by hand. CompareTo gives the sort order of the list.
 */
using SolsaVel.Core.Database.Models;
using MvvmCross.ViewModels;
using System;

namespace SolsaVel.Core.ViewModels.Measurement.Models
{
    public class SelectableTag:MvxNotifyPropertyChanged,IComparable<SelectableTag>
    {

        private Tag _tag;
        public Tag Tag
        {
            get { return _tag; }
            // Both derived properties read Tag, so bound views must be told they may have changed
            // too.
            set { SetProperty(ref _tag , value);RaisePropertyChanged(() => IsCustomTagSelected); RaisePropertyChanged(() => IsCustom); }
        }

        private string _name;
        public string Name { get { return _name; } set { SetProperty(ref _name, value); } }

        private bool _isSelected;
        public bool IsSelected { get { return _isSelected; } set { SetProperty(ref _isSelected, value);RaisePropertyChanged(() => IsCustomTagSelected); } }

        private bool _isAddTag;
        public bool IsAddTag { get { return _isAddTag; } set { SetProperty(ref _isAddTag, value); } }
        public bool IsCustomTagSelected
        {
            get
            {

                if (IsSelected)
                {
                    return Tag?.IsCustom ?? false;
                }
                else
                {
                    return false;
                }
                
            }
        }

        public bool IsCustom
        { get { return Tag?.IsCustom ?? false; } }

        /// <summary>
        /// Order: the add-tag item first, then items with a Tag before those without, custom tags
        /// before others, then by name using the culture-sensitive string comparison.
        /// </summary>
        public int CompareTo(SelectableTag? other)
        {
            if (IsAddTag != other.IsAddTag)
            {
                return IsAddTag ? -1 : 1;
            }
            if (Tag == null && other?.Tag == null)
            {
                return 0;
            }
            if (Tag == null && other?.Tag != null)
            {
                return 1;
            }
            if (Tag != null && other?.Tag ==null)
            {
                return -1;
            }
            // Both tags are non-null here, since the null cases returned above.
            if (Tag.IsCustom!=other.Tag.IsCustom)
            {
                return Tag.IsCustom ? -1 : 1;
            }
            return Tag.Name.CompareTo(other.Tag.Name);
        }
    }
}
