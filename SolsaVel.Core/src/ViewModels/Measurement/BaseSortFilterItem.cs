/*
 * Abstract base for a bindable sort or filter entry: subclasses supply Key and set
 * SelectedCommand, callers may attach EnabledFunc, and ReloadData notifies subscribers through
 * DataReloaded.
 */
using System;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace SolsaVel.Core.ViewModels.Measurement
{
    public abstract class BaseSortFilterItem : MvxNotifyPropertyChanged
    {
        IMvxCommand _selectedCommand;

        Func<bool> _enabledFunc;

        public abstract string Key { get; }

        public IMvxCommand SelectedCommand
        {
            get => _selectedCommand;
            protected set => SetProperty(ref _selectedCommand, value);
        }

        public Func<bool> EnabledFunc
        {
            get => _enabledFunc;
            set => _enabledFunc = value;
        }

        /// <summary>
        /// Passes recreateUI unchanged as the event argument, and raises nothing when no handler is
        /// attached.
        /// </summary>
        public virtual void ReloadData(bool recreateUI = true)
        {
            DataReloaded?.Invoke(this, recreateUI);
        }

        public event EventHandler<bool> DataReloaded;
    }
}
