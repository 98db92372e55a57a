/*
 * Edits the list of targets held in DeveloperSettings. The mode switch writes through to the
 * setting, and every change rebuilds TargetList from DeveloperSettings.Targets. Each row is a
 * SettingsItemTarget sharing the same three commands, and each command edits the stored list, then
 * rebuilds.
 */
using System;
using System.Collections.Generic;
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.Settings;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using SolsaVel.Core.ViewModels.Settings.Items;

namespace SolsaVel.Core.ViewModels.Settings
{
    public class TargetModeSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts from the stored setting, so the view opens in the mode last saved.
        /// </summary>
        private bool _isTargetMode = DeveloperSettings.TargetMode;
        private MvxObservableCollection<BaseSettingsItem> _targetList = new();

        public bool IsTargetMode
        {
            get => _isTargetMode;
            set
            {
                SetProperty(ref _isTargetMode, value);
                // The setting is written before SetupTargets runs because SetupTargets reads
                // DeveloperSettings.TargetMode, not this field.
                DeveloperSettings.TargetMode = value;

                SetupTargets();
            }
        }

        public MvxObservableCollection<BaseSettingsItem> TargetList
        {
            get => _targetList;
            set => SetProperty(ref _targetList, value);
        }    
        
        private IMvxCommand _setTargetCommand;
        /// <summary>
        /// Each command is created on first access and then reused, so every target row holds the
        /// same instance.
        /// </summary>
        public IMvxCommand SetTargetCommand => _setTargetCommand ?? (_setTargetCommand = new MvxCommand<Target>(OnSetTargetCommand));

        private IMvxCommand _removeTargetCommand;
        public IMvxCommand RemoveTargetCommand => _removeTargetCommand ?? (_removeTargetCommand = new MvxCommand<int>(OnRemoveTargetCommand));

        private IMvxCommand _addTargetCommand;
        public IMvxCommand AddTargetCommand => _addTargetCommand ?? (_addTargetCommand = new MvxCommand(OnAddTargetCommand));

        public TargetModeSettingsViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
            SetupTargets();
        }

        private void SetupTargets()
        {
            TargetList.Clear();
            // With the mode off the list stays empty after the clear.
            if (!DeveloperSettings.TargetMode)
                return;

            var targets = new List<SettingsItemTarget>();
            if (DeveloperSettings.Targets == null || DeveloperSettings.Targets.Count == 0)
            {
                // Seeds one target at the origin with radius 1, so an enabled mode always shows at
                // least one row. Removing the last target therefore ends with this default again.
                DeveloperSettings.Targets = new List<Target> { new() { X = 0, Y = 0, Radius = 1 } };
            }

            var index = 0;
            foreach (var target in DeveloperSettings.Targets)
            {
                // Rows are numbered from 1. Two stored targets give rows 1 and 2.
                index++;
                targets.Add(new SettingsItemTarget(SettingsPosition.BottomFull, index, SetTargetCommand, RemoveTargetCommand, AddTargetCommand, DeveloperSettings.TargetMode));
            }

            TargetList.AddRange(targets);

            // On Android the collection change alone is followed by an explicit property-changed
            // notification for TargetList.
            if (OperatingSystem.IsAndroid())
                RaisePropertyChanged(() => TargetList);
        }

        private void OnSetTargetCommand(Target newTarget)
        {
            // Index is one-based, so target 1 replaces element 0. The copy on the next line writes
            // the list back through the DeveloperSettings.Targets setter instead of leaving only
            // the in-place change.
            DeveloperSettings.Targets[newTarget.Index - 1] = newTarget;
            DeveloperSettings.Targets = new List<Target>(DeveloperSettings.Targets);
            SetupTargets();
        }

        private void OnRemoveTargetCommand(int targetNumber)
        {
            // targetNumber is the one-based row number. Removing row 3 deletes element 2, and the
            // rows that follow are renumbered on the rebuild.
            DeveloperSettings.Targets.RemoveAt(targetNumber-1);
            DeveloperSettings.Targets = new List<Target>(DeveloperSettings.Targets);
            SetupTargets();
        }

        private void OnAddTargetCommand()
        {
            // New targets start at the origin with radius 1, the same as the seeded default.
            DeveloperSettings.Targets.Add(new Target { X = 0, Y = 0, Radius = 1 });
            DeveloperSettings.Targets = new List<Target>(DeveloperSettings.Targets);
            SetupTargets();
        }

    }
}
