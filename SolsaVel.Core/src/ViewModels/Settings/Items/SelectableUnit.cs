/*
 * Wraps a Unit as a selectable list row, holding its position and selection state and raising
 * change notifications when any of them is set. Title is computed on each read from the current
 * Unit.
 */
using ZalleVik;
using MvvmCross.ViewModels;

namespace SolsaVel.Core.ViewModels.Settings.Items
{
    public class SelectableUnit : MvxNotifyPropertyChanged
    {
        private Unit _unit;
        private SettingsPosition _settingsPosition;
        private bool _isSelected;

        public Unit Unit
        {
            get => _unit;
            set => SetProperty(ref _unit, value);
        }

        public SettingsPosition Position
        {
            get => _settingsPosition;
            set => SetProperty(ref _settingsPosition, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>
        /// A UnitDynamicLinear unit takes a metric or imperial format string, filled with one less
        /// than its Digits. For example, Digits 3 passes 2. Any other unit shows its UserList text.
        /// </summary>
        public string Title
        {
            get
            {
                if (Unit is UnitDynamicLinear)
                {
                    return string.Format(Unit.IsMetric ? 
                        SolsaVel.Core.Strings.Localisation.Units_Dynamic_Metric_Title : 
                        Strings.Localisation.Units_Dynamic_Imperial_Title, Unit.Digits-1);
                }

                // A null Unit gives a null title.
                return Unit?.UserList;
            }
        }

        public SelectableUnit(Unit unit = null, SettingsPosition settingsPosition = SettingsPosition.None)
        {            
            Unit = unit;
            Position = settingsPosition;
        }
    }

    /// <summary>
    /// Carries no Unit and Position None, so its Title is null.
    /// </summary>
    public class SeparatorSelectableUnit : SelectableUnit
    {
        public SeparatorSelectableUnit() : base() { }
    }
}
