/*
 * Edits one value as free text under a depth unit label and returns that text as the result.
 * Initialize copies the title and current value from the parameter, and UpdateCommand closes with
 * Value as typed. The unit choice is read from and written to MeasuringUnitsSettings, so it
 * carries beyond this screen. A unit change only updates UnitText; Value is not converted. Whether
 * metric or imperial depth units are offered follows the IsMetric flag of the current linear unit.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using static SolsaVel.Core.Settings.MeasuringUnitsSettings;
using SolsaVel.Core.Converters;
using ZalleVik;

namespace SolsaVel.Core.ViewModels.Measurement;

/// <summary>
/// Caller input: the dialog title and the text to start from.
/// </summary>
public class UnitValueEditParameter
{
    public string Title { get; set; }
    public string CurrentValue { get; set; }
}

public class UnitValueEditViewModel : BaseViewModelReturn<UnitValueEditParameter, string>
{

    private readonly DepthUnitToTextConverter _depthUnitToTextConverter = new DepthUnitToTextConverter();

    private string _title;
    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    private string _value;
    public string Value
    {
        get => _value;
        set => SetProperty(ref _value, value);
    }

    private string _unitText;
    public string UnitText
    {
        get => _unitText;
        set => SetProperty(ref _unitText, value);
    }

    /// <summary>
    /// Looked up on every read, so it follows the current linear unit setting.
    /// </summary>
    public bool UnitsAreMetric => Units.FindLinearWithID(MeasuringUnitsSettings.LinearId).IsMetric;

    private IMvxCommand _updateCommand;
    public IMvxCommand UpdateCommand => _updateCommand ??= new MvxCommand(OnUpdate);

    private IMvxAsyncCommand _legacyUnitSelectionCommand;
    public IMvxAsyncCommand LegacyUnitSelectionCommand => _legacyUnitSelectionCommand ??= new MvxAsyncCommand(OnLegacyUnitSelection);

    public UnitValueEditViewModel(IMvxNavigationService navigationService) : base(navigationService)
    {
        // Runs before Parameter is set, so the label comes only from the stored depth unit of the
        // active system.
        UnitText = UnitsAreMetric ?
            _depthUnitToTextConverter.Convert(MeasuringUnitsSettings.DepthMetricUnitSelection) :
            _depthUnitToTextConverter.Convert(MeasuringUnitsSettings.DepthImperialUnitSelection);
    }
    public override Task Initialize()
    {
        Title = Parameter.Title;
        // The caller's text is kept as given, with no parsing or unit conversion.
        Value = Parameter.CurrentValue;
        return base.Initialize();
    }

    private void OnUpdate()
    {
        // Closes with the text exactly as typed, which may be empty.
        CloseWithResult(Value);
    }


    public void SetMetricUnitSelection(DepthMetricUnits metricUnit)
    {
        // The choice is saved to the shared settings first, and the label is then built from the
        // saved value.
        MeasuringUnitsSettings.DepthMetricUnitSelection = metricUnit;
        UnitText = _depthUnitToTextConverter.Convert(MeasuringUnitsSettings.DepthMetricUnitSelection);
    }

    public void SetImperialUnitSelection(DepthImperialUnits impUnit)
    {
        // Same order as the metric setter: save the imperial choice, then rebuild the label from
        // it.
        MeasuringUnitsSettings.DepthImperialUnitSelection = impUnit;
        UnitText = _depthUnitToTextConverter.Convert(MeasuringUnitsSettings.DepthImperialUnitSelection);
    }

    private async Task OnLegacyUnitSelection()
    {
        var  optionsMetric = new System.Collections.Generic.List<string> { SolsaVel.Core.Strings.Localisation.Millimetres, SolsaVel.Core.Strings.Localisation.Centimeters, SolsaVel.Core.Strings.Localisation.Meters };
        var optionsImperial = new System.Collections.Generic.List<string> { SolsaVel.Core.Strings.Localisation.Inches, SolsaVel.Core.Strings.Localisation.Feet };

        // The option list and the preselected entry both follow UnitsAreMetric; a cancelled or
        // unmatched pick changes nothing.
        var picked =  await DialogService.ShowPicker(SolsaVel.Core.Strings.Localisation.Settings_Title_Measuring_Units, string.Empty, UnitsAreMetric ? optionsMetric : optionsImperial, UnitsAreMetric ? GetSelectedMetricString() : GetSelectedImperialString(), s => s);

        if (picked == SolsaVel.Core.Strings.Localisation.Millimetres)
            SetMetricUnitSelection(DepthMetricUnits.Millimetres);

        else if (picked == SolsaVel.Core.Strings.Localisation.Centimeters)
            SetMetricUnitSelection(DepthMetricUnits.Centimetres);

        else if (picked == SolsaVel.Core.Strings.Localisation.Meters)
            SetMetricUnitSelection(DepthMetricUnits.Metres);

        else if (picked == SolsaVel.Core.Strings.Localisation.Inches)
            SetImperialUnitSelection(DepthImperialUnits.Inches);

        else if (picked == SolsaVel.Core.Strings.Localisation.Feet)
            SetImperialUnitSelection(DepthImperialUnits.Feet);
    }

    /// <summary>
    /// An unknown enum value gives the not-applicable text, which matches none of the picker
    /// options.
    /// </summary>
    private static string GetSelectedMetricString() => MeasuringUnitsSettings.DepthMetricUnitSelection switch
    {
        DepthMetricUnits.Millimetres => SolsaVel.Core.Strings.Localisation.Millimetres,
        DepthMetricUnits.Centimetres => SolsaVel.Core.Strings.Localisation.Centimeters,
        DepthMetricUnits.Metres => SolsaVel.Core.Strings.Localisation.Meters,
        _ => SolsaVel.Core.Strings.Localisation.Common_Not_Applicable_Short,
    };

    /// <summary>
    /// Same mapping for imperial units; values other than Inches and Feet fall back to the
    /// not-applicable text.
    /// </summary>
    private static string GetSelectedImperialString() => MeasuringUnitsSettings.DepthImperialUnitSelection switch
    {
        DepthImperialUnits.Inches => SolsaVel.Core.Strings.Localisation.Inches,
        DepthImperialUnits.Feet => SolsaVel.Core.Strings.Localisation.Feet,
        _ => SolsaVel.Core.Strings.Localisation.Common_Not_Applicable_Short,
    };
}
