/*
 * Collects the import settings for a CAD file and turns the file's geometry into setting-out
 * targets. Unit, tolerance and relativism choices come either from the Set* methods or from the
 * legacy picker commands. Each Set* method writes the static MeasuringUnitsSettings, refreshes the
 * bound text and records an analytics event. ContinueCommand parses the file on a background task,
 * waiting at least two seconds in total. It then navigates either to the error screen or, with the
 * collected targets, to the create-file screen. The CAD licence must be set in ViewAppearing
 * before ContinueCommand reads the file.
 */
using Microsoft.Maui.Storage;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Converters;
using SolsaVel.Core.Models;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using WW.Cad.IO;
using WW.Cad.Model.Entities;

namespace SolsaVel.Core.ViewModels.Measurement.SettingOut;

/// <summary>
/// The navigation parameter is the picked FileResult; its FileName and FullPath identify the CAD
/// file to read.
/// </summary>
public class ProcessCadViewModel : BaseViewModel<FileResult>
{
    /// <summary>
    /// Tolerance starts at this default for every new instance because it is not read back from
    /// MeasuringUnitsSettings, unlike units and relativism.
    /// </summary>
    private const RadiusSize _radiusDefault = RadiusSize.Medium;

    private string _cadUnitText;
    private string _appUnitText;
    private RadiusSize _radiusValue = _radiusDefault;
    /// <summary>
    /// Stays null until SetRelativism runs, so RelativismString shows the persisted setting until
    /// then.
    /// </summary>
    private string _relativismString;

    private IMvxAsyncCommand? _helpCommand;
    private IMvxCommand? _legacyCadUnitSelectionCommand;
    private IMvxCommand? _legacyAppUnitSelectionCommand;
    private IMvxAsyncCommand? _legacyToleranceSelectionCommand;
    private IMvxAsyncCommand? _legacyRelativismSelectionCommand;
    private IMvxAsyncCommand? _continueCommand;

    private readonly IBrowserService _browserService;
    private readonly IAnalyticsService _analyticsService;

    private bool _processingfile = false;
    private readonly EnumStringConverter _converter = new();

    protected override bool CloseOnRestoreFromProcessDeath => true;

    public string Title => Localisation.Setting_Out_Cad_Import_File_Config_Title;

    public string CadUnitText
    {
        get => _cadUnitText;
        set => SetProperty(ref _cadUnitText, value);
    }

    public string AppUnitText
    {
        get => _appUnitText;
        set => SetProperty(ref _appUnitText, value);
    }

    /// <summary>
    /// RadiusString depends on this value, so it is re-raised, but only when SetProperty reports an
    /// actual change.
    /// </summary>
    public RadiusSize RadiusSize
    {
        get => _radiusValue;
        set
        {
            if (SetProperty(ref _radiusValue, value))
            {
                RaisePropertyChanged(nameof(RadiusString));
            }
        }
    }

    public string RadiusString
    {
        get
        {
            // The radius is converted for the app unit, not the CAD unit. A converted value of 5
            // shows as "5 cm" in metres mode and as 5 followed by an inch mark in feet mode.
            var radius = SettingOutConversionHelper.RadiusSizeToConvertedFloat(RadiusSize, MeasuringUnitsSettings.SettingOutAppUnitSelection).ToString();
            return MeasuringUnitsSettings.SettingOutAppUnitSelection == MeasuringUnitsSettings.SettingOutUnits.Metres ? radius + " cm" : radius + "\"";
        }
    }

    public string RelativismString
    {
        // Falls back to converting the stored setting when no explicit string has been assigned
        // yet.
        get => _relativismString ?? _converter.Convert(MeasuringUnitsSettings.SettingOutPointRelativism, null);
        set => SetProperty(ref _relativismString, value);
    }

    public string FileName => Parameter.FileName;

    public bool ProcessingFile
    {
        get => _processingfile;
        set => SetProperty(ref _processingfile, value);
    }

    /// <summary>
    /// Each command is created on first access and cached in its field, so bindings always get the
    /// same instance.
    /// </summary>
    public IMvxAsyncCommand HelpCommand => _helpCommand ??= new MvxAsyncCommand(OnHelp);
    public IMvxCommand LegacyCadUnitSelectionCommand => _legacyCadUnitSelectionCommand ??= new MvxAsyncCommand(OnLegacyCadUnitSelectionCommand);
    public IMvxCommand LegacyAppUnitSelectionCommand => _legacyAppUnitSelectionCommand ??= new MvxAsyncCommand(OnLegacyAppUnitSelectionCommand);
    public IMvxAsyncCommand LegacyToleranceSelectionCommand => _legacyToleranceSelectionCommand ??= new MvxAsyncCommand(OnLegacyToleranceSelectionCommand);
    public IMvxAsyncCommand LegacyRelativismSelectionCommand => _legacyRelativismSelectionCommand ??= new MvxAsyncCommand(OnLegacyRelativismSelectionCommand);
    public IMvxAsyncCommand ContinueCommand => _continueCommand ??= new MvxAsyncCommand(OnContinue);

    public ProcessCadViewModel(IBrowserService browserService, IMvxNavigationService navigationService, IAnalyticsService analyticsService)
        : base(navigationService)
    {
        _browserService = browserService;
        _analyticsService = analyticsService;
    }

    public override void ViewAppearing()
    {
        base.ViewAppearing();

        // The licence is applied on the main thread each time the view appears, before
        // ContinueCommand can call CadReader.
        InvokeOnMainThread(() => WW.WWLicense.SetLicense("<WW_CAD_LICENSE_KEY>"));

        // Unit labels are rebuilt from the persisted settings, so choices made on an earlier visit
        // show again.
        CadUnitText = MeasuringUnitsSettings.SettingOutCadUnitSelection == MeasuringUnitsSettings.SettingOutUnits.Metres ? Localisation.Meters : Localisation.Feet;
        AppUnitText = MeasuringUnitsSettings.SettingOutAppUnitSelection == MeasuringUnitsSettings.SettingOutUnits.Metres ? Localisation.Meters : Localisation.Feet;
        RaisePropertyChanged(() => ProcessingFile);
    }

    public void SetCadUnitSelection(MeasuringUnitsSettings.SettingOutUnits unit)
    {
        // The setting is stored before the label changes, so CreateTarget sees the new unit on the
        // next parse.
        MeasuringUnitsSettings.SettingOutCadUnitSelection = unit;
        CadUnitText = unit == MeasuringUnitsSettings.SettingOutUnits.Metres ? Localisation.Meters : Localisation.Feet;
        _analyticsService.Track(AnalyticsConstants.UserEvents.CadUnitSelectionChanged, (AnalyticsConstants.Properties.Units, unit.ToString()));
    }

    public void SetAppUnitSelection(MeasuringUnitsSettings.SettingOutUnits unit)
    {
        MeasuringUnitsSettings.SettingOutAppUnitSelection = unit;
        AppUnitText = unit == MeasuringUnitsSettings.SettingOutUnits.Metres ? Localisation.Meters : Localisation.Feet;
        // RadiusString is formatted with the app unit, so it has to be re-raised whenever that
        // unit changes.
        RaisePropertyChanged(() => RadiusString);
        _analyticsService.Track(AnalyticsConstants.UserEvents.AppUnitSelectionChanged, (AnalyticsConstants.Properties.Units, unit.ToString()));
    }

    public void SetRelativism(MeasuringUnitsSettings.SettingOutRelativism origin)
    {
        MeasuringUnitsSettings.SettingOutPointRelativism = origin;
        // Assigning the string replaces the fallback conversion in the RelativismString getter.
        RelativismString = _converter.Convert(origin, null);
        _analyticsService.Track(AnalyticsConstants.UserEvents.RelativeToChanged, (AnalyticsConstants.Properties.RelativeTo, origin.ToString()));
    }

    public void SetTolerance(RadiusSize size)
    {
        // Going through the property rather than the field makes sure RadiusString change
        // notifications fire.
        RadiusSize = size;
        _analyticsService.Track(AnalyticsConstants.UserEvents.ToleranceChanged, (AnalyticsConstants.Properties.Tolerance, size.ToString()));
    }

    private Task OnHelp() => _browserService.OpenBrowser(BrowserService.LayoutModeAboutUrl);

    private async Task OnContinue()
    {
        ProcessingFile = true;
        await RaisePropertyChanged(Title);

        List<Target>? targets = new List<Target>();

        // The delay and the parse run together, so the wait lasts as long as the slower one. A 300
        // ms parse still waits 2 s; a 5 s parse waits 5 s.
        Task minWait = Task.Delay(2000);
        // Parsing runs on the thread pool so the UI can show the processing state while it works.
        Task processFile = Task.Run(async () =>
        {
            try
            {
                await using (Stream _ = await Parameter.OpenReadAsync())
                {
                    // The model is read from FullPath and disposed when the using block ends.
                    using (WW.Cad.Model.DxfModel cadFile = CadReader.Read(Parameter.FullPath))
                    {
                        foreach (DxfEntity? entity in cadFile.Entities)
                        {
                            // A line gives two targets (start and end), a point gives one, and a
                            // lightweight polyline gives one per vertex. Other entity types are
                            // skipped, Z is dropped, and doubles are narrowed to float.
                            if (entity is DxfLine line)
                            {
                                Target targetStart = CreateTarget((float)line.Start.X, (float)line.Start.Y);
                                targets.Add(targetStart);

                                Target targetEnd = CreateTarget((float)line.End.X, (float)line.End.Y);
                                targets.Add(targetEnd);
                            }
                            else if (entity is DxfPoint point)
                            {
                                Target target = CreateTarget((float)point.Position.X, (float)point.Position.Y);
                                targets.Add(target);
                            }
                            else if (entity is DxfLwPolyline polyline)
                            {
                                foreach (DxfLwPolyline.Vertex? vertice in polyline.Vertices)
                                {
                                    Target target = CreateTarget((float)vertice.Position.X, (float)vertice.Position.Y);
                                    targets.Add(target);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and tracked, and the list is cleared. Targets added
                // before the failure are therefore discarded, and the code takes the error path.
                Logger.Singleton.Error("ProcessCadViewModel", "Error parsing Cad file, " + ex.Message);
                Logger.Singleton.LogSilentException(ex);
                _analyticsService.Track(AnalyticsConstants.UserEvents.LayoutCadErrorGeneral);
                targets?.Clear();
            }
        });

        // Both tasks must finish before navigating, which enforces the two-second minimum.
        await Task.WhenAll(minWait, processFile);

        _processingfile = false;

        // An empty list means either that parsing failed or that the file had no supported
        // entities; both lead to the CAD error screen.
        if (targets == null || !targets.Any())
        {
            await NavigationService.Navigate<SettingOutErrorViewModel, SettingOutErrorParameter>(new CadErrorParameter());
        }
        else
        {
            SettingOutCreateFileParameter createParam = new SettingOutCreateFileParameter
            {
                FileName = Parameter.FileName,
                Targets = targets,
                Origin = SettingOutModel.CreationPath.Import
            };

            // The CAD unit is reported as its localised label text, not as the enum name.
            _analyticsService.Track(AnalyticsConstants.UserEvents.ConfirmedCadDataFormat, (AnalyticsConstants.Properties.Units, CadUnitText));

            await NavigationService.Navigate<SettingOutCreateFileViewModel, SettingOutCreateFileParameter>(createParam);
        }
    }

    /// <summary>
    /// When the CAD unit is feet, both coordinates pass through FeetToMeters before storage. Unit
    /// records the app unit and RadiusSize the tolerance current at parse time.
    /// </summary>
    private Target CreateTarget(float x, float y)
    {
        if (MeasuringUnitsSettings.SettingOutCadUnitSelection == MeasuringUnitsSettings.SettingOutUnits.Feet)
        {
            x = SettingOutConversionHelper.FeetToMeters(x);
            y = SettingOutConversionHelper.FeetToMeters(y);
        }

        Target target = new()
        {
            Unit = MeasuringUnitsSettings.SettingOutAppUnitSelection,
            X = x,
            Y = y,
            RadiusSize = RadiusSize
        };

        return target;
    }

    private async Task OnLegacyCadUnitSelectionCommand()
    {
        // On iOS 14 or later this returns at once. IsIOSVersionAtLeast is false on other
        // platforms, so the picker does run there.
        if (OperatingSystem.IsIOSVersionAtLeast(14,0)) return;
        // The picker opens with the current unit preselected. Only a result equal to one of the
        // two localised labels changes the setting; any other returned value leaves it as it was.
        string picked = await DialogService.ShowPicker(Localisation.Common_Unit, string.Empty, [Localisation.Meters, Localisation.Feet], MeasuringUnitsSettings.SettingOutCadUnitSelection == MeasuringUnitsSettings.SettingOutUnits.Metres ? Localisation.Meters : Localisation.Feet, s => s);

        if (picked == Localisation.Meters)
        {
            SetCadUnitSelection(MeasuringUnitsSettings.SettingOutUnits.Metres);
        }
        else if (picked == Localisation.Feet)
        {
            SetCadUnitSelection(MeasuringUnitsSettings.SettingOutUnits.Feet);
        }
    }

    private async Task OnLegacyToleranceSelectionCommand()
    {
        if (OperatingSystem.IsIOSVersionAtLeast(14,0)) return;
        // The labels follow the CAD unit. Positions 0, 1 and 2 stand for Small, Medium and Large,
        // and the switch below uses them to preselect the current size.
        List<string> options = MeasuringUnitsSettings.SettingOutCadUnitSelection == MeasuringUnitsSettings.SettingOutUnits.Metres
            ? [Localisation.Setting_Out_Create_Tolerance_Menu_2_5_cm, Localisation.Setting_Out_Create_Tolerance_Menu_5_cm, Localisation.Setting_Out_Create_Tolerance_Menu_10_cm]
            : [Localisation.Setting_Out_Create_Tolerance_Menu_1_inch, Localisation.Setting_Out_Create_Tolerance_Menu_2_inch, Localisation.Setting_Out_Create_Tolerance_Menu_4_inch];

        // The default arm maps Large, or any other size value, to the third option.
        string picked = await DialogService.ShowPicker(Localisation.Setting_Out_Create_Tolerance, string.Empty, options, RadiusSize switch
        {
            RadiusSize.Small => options[0],
            RadiusSize.Medium => options[1],
            _ => options[2],
        }, s => s);

        // Each branch accepts the matching label from either list, so the result maps to a size
        // whichever list was shown.
        if (picked == Localisation.Setting_Out_Create_Tolerance_Menu_2_5_cm || picked == Localisation.Setting_Out_Create_Tolerance_Menu_1_inch)
        {
            SetTolerance(RadiusSize.Small);
        }
        else if (picked == Localisation.Setting_Out_Create_Tolerance_Menu_5_cm || picked == Localisation.Setting_Out_Create_Tolerance_Menu_2_inch)
        {
            SetTolerance(RadiusSize.Medium);
        }
        else if (picked == Localisation.Setting_Out_Create_Tolerance_Menu_10_cm || picked == Localisation.Setting_Out_Create_Tolerance_Menu_4_inch)
        {
            SetTolerance(RadiusSize.Large);
        }
    }

    private async Task OnLegacyAppUnitSelectionCommand()
    {
        if (OperatingSystem.IsIOSVersionAtLeast(14,0)) return;
        // Same flow as the CAD unit picker, but it reads and writes the app unit, which also
        // refreshes RadiusString.
        string picked = await DialogService.ShowPicker(Localisation.Common_Unit, string.Empty, [Localisation.Meters, Localisation.Feet], MeasuringUnitsSettings.SettingOutAppUnitSelection == MeasuringUnitsSettings.SettingOutUnits.Metres ? Localisation.Meters : Localisation.Feet, s => s);

        if (picked == Localisation.Meters)
        {
            SetAppUnitSelection(MeasuringUnitsSettings.SettingOutUnits.Metres);
        }
        else if (picked == Localisation.Feet)
        {
            SetAppUnitSelection(MeasuringUnitsSettings.SettingOutUnits.Feet);
        }
    }

    private async Task OnLegacyRelativismSelectionCommand()
    {
        if (OperatingSystem.IsIOSVersionAtLeast(14,0)) return;
        // The relativism choice is preselected from the persisted setting, and the picked label
        // maps back to Origin or Relative.
        string picked = await DialogService.ShowPicker<string>(Localisation.Setting_Out_Create_Show_Numbers, string.Empty, [Localisation.Setting_Out_ViewMode_Origin, Localisation.Setting_Out_ViewMode_Relative], MeasuringUnitsSettings.SettingOutPointRelativism == MeasuringUnitsSettings.SettingOutRelativism.Origin ? Localisation.Setting_Out_ViewMode_Origin : Localisation.Setting_Out_ViewMode_Relative, s => s);

        if (picked == Localisation.Setting_Out_ViewMode_Origin)
        {
            SetRelativism(MeasuringUnitsSettings.SettingOutRelativism.Origin);
        }
        else if (picked == Localisation.Setting_Out_ViewMode_Relative)
        {
            SetRelativism(MeasuringUnitsSettings.SettingOutRelativism.Relative);
        }
    }
}
