/*
 * Drives the screen that adds or edits one setting-out target's X/Y coordinate, tolerance radius
 * and position number. Prepare copies the incoming Target, unit and position into view-model
 * state. The user then edits the text fields or picks a unit, tolerance or position, and
 * AddCommand writes the values back onto Parameter.Target and closes with an AddCoordinateReturn.
 * CurrentUnit is the state shared by the string getters and setters and by RadiusString, so any
 * change to it must be followed by raising those properties. The legacy picker commands return at
 * once on iOS 14 and later.
 */
using System;
using System.Threading.Tasks;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.Settings;
using static SolsaVel.Core.Settings.MeasuringUnitsSettings;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace SolsaVel.Core.ViewModels.Measurement.SettingOut;

/// <summary>
/// Input for the screen: the target to edit, whether it is new, its unit, its position number and
/// the total count that bounds the position picker.
/// </summary>
public class AddCoordinateParameter
{
    public Target Target;
    public bool IsNewTarget;
    public SettingOutUnits SettingOutUnits;
    public int CurrentTargetNumber;
    public int TotalTargets;
}

/// <summary>
/// Output of the screen: Prepare sets a default with a null Target for new targets, and OnAdd
/// replaces it with the edited target.
/// </summary>
public class AddCoordinateReturn
{
    public Target Target;
    public int CoordinateNumber;
    public SettingOutUnits Unit;
}

/// <summary>
/// X and Y are held as metre-based floats and shown in CurrentUnit. A unit switch keeps the shown
/// numbers and reads them in the new unit, as Target.SetUnit does.
/// </summary>
public class AddCoordinateViewModel : BaseViewModelReturn<AddCoordinateParameter, AddCoordinateReturn>
{
    private string _unitText;

    private int _coordinateNumber;

    private float _xMetricValue;
    private float _yMetricValue;

    private RadiusSize _radiusValue = RadiusSize.Medium;
    private const RadiusSize _radiusDefault = RadiusSize.Medium;

    private string _titleText;

    private string _addButtonText;

    public override bool WaitToFullyClose => true;

    public SettingOutUnits CurrentUnit { get; private set; }



    public string UnitText
    {
        get => _unitText;
        set => SetProperty(ref _unitText, value);
    }

    public int CoordinateNumber
    {
        get => _coordinateNumber;
        set => SetProperty(ref _coordinateNumber, value);
    }

    public float XMetricValue
    {
        get => _xMetricValue;
        set => SetProperty(ref _xMetricValue, value);
    }

    public string XString
    {
        // Formats with at most two decimals, so 12.5 shows as "12.5" and 12 as "12"; in feet mode
        // the stored metres are converted first.
        get => CurrentUnit == SettingOutUnits.Metres ? XMetricValue.ToString("0.##") : SettingOutConversionHelper.MetersToFeet(XMetricValue).ToString("0.##");
        set
        {
            // Text that does not parse is ignored, and the stored value stays as it was.
            if (!float.TryParse(value, out var parsed)) return;
            if (CurrentUnit == SettingOutUnits.Metres)
            {
                XMetricValue = parsed;
            }
            else
            {
                // In feet mode the typed number is read as feet and stored converted to metres.
                XMetricValue = SettingOutConversionHelper.FeetToMeters(parsed);
            }
        }
    }

    public float YMetricValue
    {
        get => _yMetricValue;
        set => SetProperty(ref _yMetricValue, value);
    }

    public string YString
    {
        get => CurrentUnit == SettingOutUnits.Metres ? YMetricValue.ToString("0.##") : SettingOutConversionHelper.MetersToFeet(YMetricValue).ToString("0.##");
        set
        {
            // Same rules as XString: unparseable text is dropped, and feet input is stored as
            // metres.
            if (!float.TryParse(value, out var parsed)) return;
            if (CurrentUnit == SettingOutUnits.Metres)
            {
                YMetricValue = parsed;
            }
            else
            {
                YMetricValue = SettingOutConversionHelper.FeetToMeters(parsed);
            }
        }

    }

    public RadiusSize RadiusSize
    {
        get => _radiusValue;
        set
        {
            // RadiusString is derived from RadiusSize, so it is raised only when the size actually
            // changed.
            if (SetProperty(ref _radiusValue, value))
                RaisePropertyChanged(nameof(RadiusString));
        }
    }

    public string RadiusString
    {
        get
        {
            // The size is converted for CurrentUnit; the suffix is " cm" in metres mode and an
            // inch mark otherwise.
            string f = SettingOutConversionHelper.RadiusSizeToConvertedFloat(RadiusSize, CurrentUnit).ToString();

            return f + (CurrentUnit == SettingOutUnits.Metres ?
                " cm" :
                "\"");
        }
    }

    public string TitleText
    {
        get => _titleText;
        set => SetProperty(ref _titleText, value);
    }

    public string AddButtonText
    {
        get => _addButtonText;
        set => SetProperty(ref _addButtonText, value);
    }

    /// <summary>
    /// True only when there is more than one target in total, so TotalTargets of 1 gives false.
    /// </summary>
    public bool IsNotFirstTarget => Parameter.TotalTargets > 1;

    private IMvxAsyncCommand _addCommand;
    /// <summary>
    /// Each command is created on first access and reused afterwards.
    /// </summary>
    public IMvxAsyncCommand AddCommand => _addCommand ??= new MvxAsyncCommand(OnAdd);

    private IMvxAsyncCommand _legacyUnitSelectionCommand;
    public IMvxAsyncCommand LegacyUnitSelectionCommand => _legacyUnitSelectionCommand ??= new MvxAsyncCommand(OnLegacyUnitSelectionCommand);

    private IMvxAsyncCommand _legacyToleranceSelectionCommand;
    public IMvxAsyncCommand LegacyToleranceSelectionCommand => _legacyToleranceSelectionCommand ??= new MvxAsyncCommand(OnLegacyToleranceSelectionCommand);

    private IMvxAsyncCommand _legacyNumberSelectionCommand;
    public IMvxAsyncCommand LegacyNumberSelectionCommand => _legacyNumberSelectionCommand ??= new MvxAsyncCommand(OnLegacyNumberSelectionCommand);

    public AddCoordinateViewModel(IMvxNavigationService navigationService) : base(navigationService)
    {
    }

    public override void Prepare(AddCoordinateParameter parameter)
    {
        base.Prepare(parameter);
        // CurrentUnit is set first because UnitText, the string properties and RadiusString all
        // read it.
        CurrentUnit = Parameter.Target.Unit;
        UnitText = CurrentUnit == SettingOutUnits.Metres ? Strings.Localisation.Meters : Strings.Localisation.Feet;

        Target target = parameter.Target;
        CoordinateNumber = parameter.CurrentTargetNumber;

        XMetricValue = target.X;
        YMetricValue = target.Y;
        // A new target keeps the Medium field default instead of taking the radius carried by the
        // target.
        if (!parameter.IsNewTarget) RadiusSize = target.RadiusSize;

        TitleText = parameter.IsNewTarget ? Strings.Localisation.Setting_Out_Create_Add_Coordinate : Strings.Localisation.Setting_Out_Create_Update_Coordinate;
        AddButtonText = parameter.IsNewTarget ? Strings.Localisation.Setting_Out_Create_Add_Button : Strings.Localisation.Common_Update;

        // This default is in place before any command runs, with the incoming position number and
        // unit.
        this.Result = new AddCoordinateReturn
        {
            Target = Parameter.IsNewTarget ? null : Parameter.Target,   // Result target should be null for new targets.
            CoordinateNumber = CoordinateNumber,
            Unit = CurrentUnit
        };
    }

    public void SetUnitSelection(SettingOutUnits unit)
    {
        // Returning on the same unit stops a second conversion, which would change the numbers on
        // screen.
        if (CurrentUnit == unit) return;
        CurrentUnit = unit;

        // Example: 10 m shows as "10"; after switching to feet the stored value becomes
        // FeetToMeters(10), and XString shows MetersToFeet of that, which is 10 again, now read as
        // feet.
        if (CurrentUnit == SettingOutUnits.Feet)
        {
            UnitText = Strings.Localisation.Feet;
            XMetricValue = SettingOutConversionHelper.FeetToMeters(XMetricValue);
            YMetricValue = SettingOutConversionHelper.FeetToMeters(YMetricValue);
        }
        else
        {
            UnitText = Strings.Localisation.Meters;
            XMetricValue = SettingOutConversionHelper.MetersToFeet(XMetricValue);
            YMetricValue = SettingOutConversionHelper.MetersToFeet(YMetricValue);
        }

        // CurrentUnit has no notifying setter, so every string that reads it is raised here by
        // hand.
        RaisePropertyChanged<string>(() => XString);
        RaisePropertyChanged<string>(() => YString);
        RaisePropertyChanged<string>(() => RadiusString);
    }

    protected Task OnAdd()
    {
        Target targetToAdd = Parameter.Target;
        // The edited values overwrite the fields of Parameter.Target, and that target is returned,
        // so a new target comes back non-null here.
        targetToAdd.X = XMetricValue;
        targetToAdd.Y = YMetricValue;
        targetToAdd.RadiusSize = RadiusSize;
        targetToAdd.Unit = CurrentUnit;
        return CloseWithResult(new AddCoordinateReturn
        {
            Target = targetToAdd,
            CoordinateNumber = CoordinateNumber,
            Unit = CurrentUnit
        });
    }

    private async Task OnLegacyUnitSelectionCommand()
    {
        // On iOS 14 or later this returns at once; on other platforms and on older iOS the picker
        // dialog is shown.
        if (OperatingSystem.IsIOSVersionAtLeast(14))
            return;

        var options = new System.Collections.Generic.List<string> { Strings.Localisation.Meters, Strings.Localisation.Feet };

        // The preselected entry comes from the app-wide setting-out unit rather than CurrentUnit;
        // a pick that matches neither label leaves the unit unchanged.
        var picked = await DialogService.ShowPicker(Strings.Localisation.Common_Unit,
            string.Empty,
            options,
            MeasuringUnitsSettings.SettingOutAppUnitSelection == SettingOutUnits.Metres ?
                Strings.Localisation.Meters :
                Strings.Localisation.Feet,
            s => s);

        if (picked == Strings.Localisation.Meters)
            SetUnitSelection(SettingOutUnits.Metres);

        else if (picked == Strings.Localisation.Feet)
            SetUnitSelection(SettingOutUnits.Feet);
    }

    private async Task OnLegacyToleranceSelectionCommand()
    {
        // Does nothing on iOS 14 or later, as in the unit picker.
        if (OperatingSystem.IsIOSVersionAtLeast(14))
            return;

        // Both lists are ordered small, medium, large, and the preselection switch below depends
        // on that order.
        var options = CurrentUnit != SettingOutUnits.Metres ?
                new System.Collections.Generic.List<string> { Strings.Localisation.Setting_Out_Create_Tolerance_Menu_1_inch, Strings.Localisation.Setting_Out_Create_Tolerance_Menu_2_inch, Strings.Localisation.Setting_Out_Create_Tolerance_Menu_4_inch }
                :
                new System.Collections.Generic.List<string> { Strings.Localisation.Setting_Out_Create_Tolerance_Menu_2_5_cm, Strings.Localisation.Setting_Out_Create_Tolerance_Menu_5_cm, Strings.Localisation.Setting_Out_Create_Tolerance_Menu_10_cm };

        // Small preselects the first entry, Medium the second, and any other size the third.
        var picked = await DialogService.ShowPicker(Strings.Localisation.Setting_Out_Create_Tolerance,
                                                    string.Empty,
                                                    options,
                                                    RadiusSize switch {
                                                        RadiusSize.Small => options[0],
                                                        RadiusSize.Medium => options[1],
                                                        _ => options[2],
                                                    },
                                                    s => s);

        // The cm and inch labels for each size map to the same RadiusSize, so the match works
        // whichever list was shown.
        if (picked == Strings.Localisation.Setting_Out_Create_Tolerance_Menu_2_5_cm || picked == Strings.Localisation.Setting_Out_Create_Tolerance_Menu_1_inch)
            RadiusSize = RadiusSize.Small;

        else if (picked == Strings.Localisation.Setting_Out_Create_Tolerance_Menu_5_cm || picked == Strings.Localisation.Setting_Out_Create_Tolerance_Menu_2_inch)
            RadiusSize = RadiusSize.Medium;

        else if (picked == Strings.Localisation.Setting_Out_Create_Tolerance_Menu_10_cm || picked == Strings.Localisation.Setting_Out_Create_Tolerance_Menu_4_inch)
            RadiusSize = RadiusSize.Large;
    }

    private async Task OnLegacyNumberSelectionCommand()
    {
        // Does nothing on iOS 14 or later, as in the other legacy pickers.
        if (OperatingSystem.IsIOSVersionAtLeast(14))
            return;

        var options = new System.Collections.Generic.List<string>();
        // Offers 1 to TotalTargets, so 3 targets give "1", "2" and "3"; zero or fewer targets give
        // an empty list.
        for (int i = 1; i < Parameter.TotalTargets + 1; i++) options.Add(i.ToString());

        var picked = await DialogService.ShowPicker(
            Strings.Localisation.Setting_Out_Create_Position, string.Empty, options, CoordinateNumber.ToString(), s => s);

        // If the pick does not parse as a number, CoordinateNumber stays as it was.
        if (int.TryParse(picked, out var result))
            CoordinateNumber = result;
    }
}
