using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using SolsaVel.Core.Controls;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Settings.Items;
using ZalleVik;

namespace SolsaVel.Core.ViewModels.Settings
{
    /// <summary>
    /// Metric or imperial, and for each unit type the unit shown. A unit chosen here is stored for
    /// the current system only, so switching systems brings back that system's earlier choices.
    /// </summary>
    public class MeasuringUnitsViewModel : BaseViewModel
    {
        private UnitTypes _unitType;
        private IMvxCommand<bool> _setMetricCommand;
        private IMvxCommand<UnitTypes> _selectUnitTypeCommand;
        private IMvxCommand<int> _selectUnitCommand;

        public string Title => Localisation.Settings_Title_Measuring_Units;
        public bool MetricSelected => MeasuringUnitsSettings.MetricSelected;
        public UnitTypes UnitType { get => _unitType; private set => SetProperty(ref _unitType, value); }
        public BravodexObservableCollection<SelectableUnit> SelectableUnits { get; } = new();

        public IMvxCommand<bool> SetMetricCommand => _setMetricCommand ??= new MvxCommand<bool>(OnSetMetric);
        public IMvxCommand<UnitTypes> SelectUnitTypeCommand => _selectUnitTypeCommand ??= new MvxCommand<UnitTypes>(type => { UnitType = type; LoadUnits(); });
        /// <summary>
        /// Takes the unit's Id within the current unit type's list.
        /// </summary>
        public IMvxCommand<int> SelectUnitCommand => _selectUnitCommand ??= new MvxCommand<int>(OnSelectUnit);

        public MeasuringUnitsViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
            LoadUnits();
        }

        private int CurrentId => UnitType switch
        {
            UnitTypes.Angle => MeasuringUnitsSettings.AngleId,
            UnitTypes.Area => MeasuringUnitsSettings.AreaId,
            UnitTypes.Volume => MeasuringUnitsSettings.VolumeId,
            UnitTypes.Gradient => MeasuringUnitsSettings.GradientId,
            UnitTypes.Export => MeasuringUnitsSettings.ExportId,
            _ => MeasuringUnitsSettings.LinearId,
        };

        private IEnumerable<Unit> UnitsOfType => UnitType switch
        {
            UnitTypes.Angle => Units.ListAngleUnits,
            UnitTypes.Area => Units.ListAreaUnits,
            UnitTypes.Volume => Units.ListVolumeUnits,
            UnitTypes.Gradient => Units.ListGradientUnits,
            UnitTypes.Export => Units.ListLinearUnits.Where(u => u.UseForExport),
            _ => Units.ListLinearUnits,
        };

        private void LoadUnits()
        {
            var metric = MeasuringUnitsSettings.MetricSelected;
            var current = CurrentId;
            SelectableUnits.ReplaceWith(UnitsOfType
                .Where(u => u.ListForBothImperialAndMetric || (metric ? u.IsMetric : u.IsImperial))
                .Select(u => new SelectableUnit(u) { IsSelected = u.Id == current }));
        }

        private void OnSetMetric(bool metric)
        {
            MeasuringUnitsSettings.MetricSelected = metric;
            RaisePropertyChanged(nameof(MetricSelected));
            LoadUnits();
            MessengerService.Publish(new MeasuringUnitsChangedMessage(this));
        }

        private void OnSelectUnit(int id)
        {
            // Only an Id listed for this type and system is stored.
            if (!SelectableUnits.Any(x => x.Unit.Id == id)) return;
            var metric = MeasuringUnitsSettings.MetricSelected;
            switch (UnitType)
            {
                case UnitTypes.Linear: if (metric) MeasuringUnitsSettings.LinearMetricId = id; else MeasuringUnitsSettings.LinearImperialId = id; break;
                case UnitTypes.Angle: if (metric) MeasuringUnitsSettings.AngleMetricId = id; else MeasuringUnitsSettings.AngleImperialId = id; break;
                case UnitTypes.Area: if (metric) MeasuringUnitsSettings.AreaMetricId = id; else MeasuringUnitsSettings.AreaImperialId = id; break;
                case UnitTypes.Volume: if (metric) MeasuringUnitsSettings.VolumeMetricId = id; else MeasuringUnitsSettings.VolumeImperialId = id; break;
                case UnitTypes.Gradient: if (metric) MeasuringUnitsSettings.GradientMetricId = id; else MeasuringUnitsSettings.GradientImperialId = id; break;
                case UnitTypes.Export: if (metric) MeasuringUnitsSettings.ExportMetricId = id; else MeasuringUnitsSettings.ExportImperialId = id; break;
            }
            foreach (var item in SelectableUnits) item.IsSelected = item.Unit.Id == id;
            MessengerService.Publish(new MeasuringUnitsChangedMessage(this));
        }
    }
}
