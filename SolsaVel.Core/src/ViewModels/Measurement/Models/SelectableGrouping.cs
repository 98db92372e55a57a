/*
 * Wraps a database Grouping with a selection flag for list binding and orders instances by
 * grouping name, with null groupings after all named ones. ToString yields the name, or null with
 * no grouping.
 */
using SolsaVel.Core.Database.Models;
using MvvmCross.ViewModels;
using System;

namespace SolsaVel.Core.ViewModels.Measurement.Models
{
    public class SelectableGrouping : MvxNotifyPropertyChanged, IComparable<SelectableGrouping>
    {
        private Grouping _grouping;
        public Grouping Grouping
        {
            get => _grouping;
            set => SetProperty(ref _grouping, value);
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public int CompareTo(SelectableGrouping other)
        {
            // A null other is treated like one with a null Grouping, so any item with a grouping
            // sorts before it.
            if (Grouping != null && other?.Grouping == null)
            {
                return -1;
            }
            else if (Grouping == null && other?.Grouping != null)
            {
                return 1;
            }
            else if (Grouping == null && other?.Grouping == null)
            {
                return 0;
            }

            // Both groupings are non-null here, so their names decide the order using the current
            // culture's string comparison.
            return Grouping.Name.CompareTo(other.Grouping.Name);
        }

        public override string ToString()
        {
            return Grouping?.Name;
        }
    }
}
