/*
 * One row per numbered target, carrying the shared set, remove and add commands. The TargetNumber
 * it holds is one-based.
 */
using MvvmCross.Commands;

namespace SolsaVel.Core.ViewModels.Settings.Items
{
    public class SettingsItemTarget : BaseSettingsItem
    {
        private int _targetNumber;
        private IMvxCommand _setCommand;
        private IMvxCommand _removeCommand;
        private IMvxCommand _addCommand;

        /// <summary>
        /// For example, target 2 gets key "2", so keys follow the row's number and not the target's
        /// values.
        /// </summary>
        public override string Key => TargetNumber.ToString();

        public int TargetNumber
        {
            get => _targetNumber;
            set => SetProperty(ref _targetNumber, value);
        }

        public IMvxCommand SetCommand
        {
            get => _setCommand;
            set => SetProperty(ref _setCommand, value);
        }

        public IMvxCommand RemoveCommand
        {
            get => _removeCommand;
            set => SetProperty(ref _removeCommand, value);
        }

        public IMvxCommand AddCommand
        {
            get => _addCommand;
            set => SetProperty(ref _addCommand, value);
        }

        public SettingsItemTarget(SettingsPosition position, int targetNumber, IMvxCommand setCommand, IMvxCommand removeCommand, IMvxCommand addCommand, bool enabled) : base(position, enabled)
        {
            TargetNumber = targetNumber;
            SetCommand = setCommand;
            RemoveCommand = removeCommand;
            AddCommand = addCommand;
        }

        /// <summary>
        /// Always reports itself unequal to any other item, even one with the same number and
        /// commands.
        /// </summary>
        public override bool IsEqual(BaseSettingsItem other) => false;
    }
}
