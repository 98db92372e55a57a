/*
 * Models one row of the settings list: an optional selection command and an enabled flag, both
 * raising change notifications, plus an optional fixed position and an abstract Key for each
 * subclass. ReloadData recomputes the enabled state from EnabledFunc when one is set, then raises
 * DataReloaded with the recreateUI flag so the view can refresh the row. Subclasses override
 * ReloadData to refresh their own delegate-driven values around this base step. IsEqual compares
 * rows only by enabled state and by whether a command is present.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;

namespace SolsaVel.Core.ViewModels.Settings.Items
{
    public abstract class BaseSettingsItem: MvxNotifyPropertyChanged
    {
        private IMvxCommand? _selectedCommand;
        public IMvxCommand? SelectedCommand
        {
            get => _selectedCommand;
            protected set => SetProperty(ref _selectedCommand, value);
        }

        private bool _enabled;
        public bool Enabled
        {
            get => _enabled;
            protected set => SetProperty(ref _enabled, value);
        }

        private Func<bool>? _enabledFunc;
        public Func<bool>? EnabledFunc
        {
            get => _enabledFunc;
            set => _enabledFunc = value;
        }

        public BaseSettingsItem(bool enabled = true)
        {
            Enabled = enabled;
        }

        /// <summary>
        /// Position is assigned only through this constructor; rows built with the other
        /// constructor keep the enum's default value.
        /// </summary>
        public BaseSettingsItem(SettingsPosition position, bool enabled = true) : this(enabled) => Position = position;

        public SettingsPosition Position { get; }

        public abstract string Key { get; }

        public void SetSelectedCommand(IMvxCommand command)
        {
            SelectedCommand = command;
        }

        public event EventHandler<bool>? DataReloaded;
        /// <summary>
        /// The recreateUI flag is not used here; it is only handed to DataReloaded handlers, which
        /// decide whether to rebuild the row.
        /// </summary>
        public virtual void ReloadData(bool recreateUI = true)
        {
            if (EnabledFunc != null)
                Enabled = EnabledFunc();

            DataReloaded?.Invoke(this, recreateUI);
        }

        public virtual bool IsEqual(BaseSettingsItem other)
        {
            if (other == null)
                return false;

            if (!(other.Enabled == Enabled))
                return false;

            // This is true only when exactly one side has a command, so two rows holding different
            // non-null command instances still count as equal.
            if (!(other.SelectedCommand == null && SelectedCommand == null) && (other.SelectedCommand == null && SelectedCommand != null || other.SelectedCommand != null && SelectedCommand == null))
                return false;

            return true;
        }
    }
}
