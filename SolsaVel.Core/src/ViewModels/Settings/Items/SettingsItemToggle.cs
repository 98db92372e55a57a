/*
 * A toggle row whose On state is read from a supplied function, once at construction and again on
 * each ReloadData. Title and On can be set only from within the class or subclasses.
 */
using System;
using MvvmCross.Commands;

namespace SolsaVel.Core.ViewModels.Settings.Items
{
    public class SettingsItemToggle : BaseSettingsItem
    {
        private string _title;

        public string Title
        {
            get => _title;
            protected set => SetProperty(ref _title, value);
        }

        private bool _on;
        public bool On
        {
            get => _on;
            protected set => SetProperty(ref _on, value);
        }

        private Func<bool> _isOnFunc;
        public Func<bool> IsOnFunc
        {
            get => _isOnFunc;
            set => SetProperty(ref _isOnFunc, value);
        }

        public override string Key => Title;

        public SettingsItemToggle(SettingsPosition position, string title, Func<bool> isOnFunc, IMvxCommand command, bool isEnabled = true) : base(position, isEnabled)
        {
            Title = title;
            SelectedCommand = command;
            IsOnFunc = isOnFunc;
            // isOnFunc is invoked directly here, so it must be non-null when the row is built.
            On = isOnFunc.Invoke();            
        }
        public override void ReloadData(bool recreateUI = true)
        {
            // IsOnFunc has a public setter and may be cleared later, so it is checked before use.
            // When it is null, On keeps its last value.
            if (IsOnFunc != null)
                On = IsOnFunc.Invoke();

            base.ReloadData(recreateUI);
        }
    }
}
