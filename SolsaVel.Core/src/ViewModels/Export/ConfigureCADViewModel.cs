/*
 * Shows CAD export options for a list of measurements and, on confirmation, combines the chosen
 * settings into one ExportFormat value and publishes it for another view model to run the export.
 * Initialize builds one SettingsItemList per option. Each item reads its current value from the
 * static ConfigureCADSettings and opens a SettingsListViewModel picker when tapped. Before
 * building the list, Initialize rewrites stored choices that the current measurements cannot use.
 * A picker's result comes back through OnResultReturned, which writes the value into
 * ConfigureCADSettings through SetEnumValue and reloads the items so their values and enabled
 * states refresh.
 */
using SolsaVel.Core.Controls;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.Messages;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Core.ViewModels.Settings;
using SolsaVel.Core.ViewModels.Settings.Items;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters.Hints;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolsaVel.Core.Settings;

namespace SolsaVel.Core.ViewModels.Export;

/// <summary>
/// Of the parameter tuple, only the measurement list (Item2) is read here; the format element is
/// never used.
/// </summary>
public class ConfigureCADViewModel : BaseViewModel<(ExportFormat format, List<ExportParameters> measurements)>
{
    // Services
    private readonly IMvxMessenger _messengerService;

    // Commands
    private IMvxAsyncCommand? _mainButtonCommand;

    // Settings
    private SettingsItemList? _fileType;
    /// <summary>
    /// Kept as fields so the enabled functions and the conditional list building in Initialize can
    /// refer to the same items after construction.
    /// </summary>
    private SettingsItemList? _viewType;
    private SettingsItemList? _ignorePointsToggle;
    private SettingsItemList? _labelledPointsToggle;
    private SettingsItemList? _floorplanWallFormat;
    private SettingsItemList? _floorplanRoomColors;

    // Properties
    private string? _title;
    /// <summary>
    /// Filled once by Initialize through AddRange; ReloadSettings walks this collection when no
    /// single item is given.
    /// </summary>
    private BravodexObservableCollection<BaseSettingsItem> _settings = [];

    protected override bool CloseOnRestoreFromProcessDeath => true;

    public string? Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    public BravodexObservableCollection<BaseSettingsItem> Settings
    {
        get => _settings;
        set => SetProperty(ref _settings, value);
    }

    // Commands
    public IMvxAsyncCommand MainButtonCommand => _mainButtonCommand ??= new MvxAsyncCommand(OnExport);

    /// <summary>
    /// The messenger is kept only for OnExport, which publishes the start message through it.
    /// </summary>
    public ConfigureCADViewModel(IMvxNavigationService navigationService, IMvxMessenger messengerService) : base(navigationService)
    {
        _messengerService = messengerService;
    }

    public override async Task Initialize()
    {
        Title = Localisation.Export_Measurement_Configure_CAD_Title;

        #region Settings
        // File type
        _fileType = new SettingsItemList(Localisation.Export_Measurement_Configure_CAD_File_Type_Title,
            () => ConfigureCADSettings.CadFileType,
            title =>
            {
                // Listening is switched on just before navigating so the picker's result reaches
                // OnResultReturned, which switches it off again once a matching result arrives;
                // every picker lambda below follows the same order.
                StartListeningForReturnResults();
                var parameters = new ListParameters(Localisation.Settings_List_Select_Title + " " + title, typeof(CadFileType));
                // Disables the legacy DXF entry whenever any measurement is a floorplan; the check
                // after this item's construction also moves an already stored legacy choice to
                // DXF, so the disabled value cannot stay selected.
                parameters.WithIsEnabled((Enum enumVal) =>
                    enumVal switch
                    {
                        CadFileType.DXF_Legacy => !IsFloorplanSelected(),
                        _ => true
                    });
                return NavigationService.Navigate<SettingsListViewModel, ListParameters>(parameters);
            });

        // If DXF Legacy is selected but a Floorplan is exported then force to use DXF New instead
        if (IsFloorplanSelected()
            && ConfigureCADSettings.CadFileType == CadFileType.DXF_Legacy)
            ConfigureCADSettings.CadFileType = CadFileType.DXF;

        // View type
        _viewType = new SettingsItemList(Localisation.Export_Measurement_Configure_CAD_View_Type_Title,
            () => ConfigureCADSettings.CadViewType,
            title =>
            {
                StartListeningForReturnResults();
                var parameters = new ListParameters(Localisation.Settings_List_Select_Title + " " + title, typeof(CadViewType));
                // 3D is disabled only when the first measurement's mode is Floorplan, while
                // Contour and Surface need every measurement to be default; for example, two
                // default measurements plus one floorplan leave only 2D selectable.
                parameters.WithIsEnabled((Enum enumVal) =>
                    enumVal switch
                    {
                        CadViewType._3D => Parameter.Item2?.FirstOrDefault()?.Measurement?.Mode != MeasurementMode.Floorplan,
                        CadViewType.Contour => AreAllDefault(),
                        CadViewType.Surface => AreAllDefault(),
                        _ => true
                    });
                return NavigationService.Navigate<SettingsListViewModel, ListParameters>(parameters);
            });

        // If Floorplan is selected then 3D is replaced with the default 2D view
        if (Parameter.Item2?.FirstOrDefault()?.Measurement?.Mode == MeasurementMode.Floorplan
            && ConfigureCADSettings.CadViewType == CadViewType._3D)
            ConfigureCADSettings.CadViewType = CadViewType._2D;

        // If Contour or Surface isnt the default selected or if at least one isnt default then dont show those options and instead force to measurements to be 2D
        if (!AreAllDefault() 
            && (ConfigureCADSettings.CadViewType == CadViewType.Contour || ConfigureCADSettings.CadViewType == CadViewType.Surface))
            ConfigureCADSettings.CadViewType = CadViewType._2D;

        // Ignore points
        _ignorePointsToggle = new SettingsItemList(Localisation.Export_Measurement_Configure_CAD_Ignore_Points,
            () => ConfigureCADSettings.CadIgnorePoints,
            title =>
            {
                StartListeningForReturnResults();
                // The title is passed as is here, unlike the file and view type pickers, which
                // prefix it with the select title.
                var parameters = new ListParameters(title, typeof(CadIgnorePoints));
                return NavigationService.Navigate<SettingsListViewModel, ListParameters>(parameters);
            });

        // Labelled points
        _labelledPointsToggle = new SettingsItemList(Localisation.Export_Measurement_Configure_CAD_Labelled_Points,
            () => ConfigureCADSettings.CadLabelPoints,
            title =>
            {
                StartListeningForReturnResults();
                var parameters = new ListParameters(title, typeof(CadLabelPoints));
                return NavigationService.Navigate<SettingsListViewModel, ListParameters>(parameters);
            });

        // Floorplan wall format
        _floorplanWallFormat = new SettingsItemList(Localisation.Export_Measurement_Configure_CAD_Floorplan_Wall_Format,
            () => ConfigureCADSettings.CadFloorplanWallFormat,
            title =>
            {
                StartListeningForReturnResults();
                var parameters = new ListParameters(title, typeof(CadFloorplanWallFormat));
                return NavigationService.Navigate<SettingsListViewModel, ListParameters>(parameters);
            });

        // Floorplan room colors
        _floorplanRoomColors = new SettingsItemList(Localisation.Export_Measurement_Configure_CAD_Floorplan_Room_Color_Format,
            () => ConfigureCADSettings.CadRoomColors,
            title =>
            {
                StartListeningForReturnResults();
                var parameters = new ListParameters(title, typeof(CadRoomColors));
                return NavigationService.Navigate<SettingsListViewModel, ListParameters>(parameters);
            });

        // Setup enabled function
        _viewType.WithEnabledFunction(IsDefaultSelected);
        // Visibility and enabled state use the same predicates: view type, ignore points and
        // labelled points need at least one default measurement, and the floorplan items need at
        // least one floorplan.
        _ignorePointsToggle.WithEnabledFunction(IsDefaultSelected);
        _labelledPointsToggle.WithEnabledFunction(IsDefaultSelected);
        _floorplanWallFormat.WithEnabledFunction(IsFloorplanSelected);
        _floorplanRoomColors.WithEnabledFunction(IsFloorplanSelected);

        // File type is always listed first; the other groups are appended in a fixed order only
        // when their predicate holds, so a mix of default and floorplan measurements shows all six
        // items.
        var settings = new List<BaseSettingsItem>()
        {
            _fileType,
        };
        if (IsDefaultSelected())
        {
            settings.Add(_viewType);
            settings.Add(_ignorePointsToggle);
            settings.Add(_labelledPointsToggle);
        }
        if (IsFloorplanSelected())
        {
            settings.Add(_floorplanWallFormat);
            settings.Add(_floorplanRoomColors);
        }
        Settings.AddRange(settings);
        #endregion

        await base.Initialize();

        // Runs after the rewrites above so each item reads the corrected values from
        // ConfigureCADSettings rather than the ones stored before.
        ReloadSettings();
    }

    /// <summary>
    /// With no argument every item in Settings reloads; the calls in this class never pass one.
    /// </summary>
    private void ReloadSettings(BaseSettingsItem? setting = null)
    {
        if (setting == null)
        {
            // Reload all
            foreach (var s in Settings)
                s.ReloadData();
        }
        else
        {
            // Reload single
            setting.ReloadData();
        }
    }

    /// <summary>
    /// Each branch compares the enum type the picker was opened with, so a result only updates the
    /// setting whose picker produced it. Listening stops as soon as the type matches, even when the
    /// result is then ignored. A null result, or one equal to the enum's zero value, leaves the
    /// stored setting unchanged.
    /// </summary>
    protected override Task OnResultReturned(ViewModelResultMessage message)
    {
        if (message.IsFrom<SettingsListViewModel>())
        {
            if (message.GetParameters<ListParameters>()?.ListItemEnumType == typeof(CadFileType))
            {
                StopListeningForReturnResults();
                // The property pattern drops a null result, and the comparison with 0 drops the
                // enum's zero value.
                if (message.GetResult<CadFileType>() is {} cadFileTypeEnum && cadFileTypeEnum != 0)
                    SetEnumValue<CadFileType>(cadFileTypeEnum);
            }

            if (message.GetParameters<ListParameters>()?.ListItemEnumType == typeof(CadViewType))
            {
                StopListeningForReturnResults();
                if (message.GetResult<CadViewType>() is {} cadViewTypeEnum && cadViewTypeEnum != 0)
                    SetEnumValue<CadViewType>(cadViewTypeEnum);
            }

            if (message.GetParameters<ListParameters>()?.ListItemEnumType == typeof(CadIgnorePoints))
            {
                StopListeningForReturnResults();
                if (message.GetResult<CadIgnorePoints>() is { } cadIgnorePointsEnum && cadIgnorePointsEnum != 0)
                    SetEnumValue<CadIgnorePoints>(cadIgnorePointsEnum);
            }

            if (message.GetParameters<ListParameters>()?.ListItemEnumType == typeof(CadLabelPoints))
            {
                StopListeningForReturnResults();
                if (message.GetResult<CadLabelPoints>() is { } cadLabelPointsEnum && cadLabelPointsEnum != 0)
                    SetEnumValue<CadLabelPoints>(cadLabelPointsEnum);
            }

            if (message.GetParameters<ListParameters>()?.ListItemEnumType == typeof(CadFloorplanWallFormat))
            {
                StopListeningForReturnResults();
                if (message.GetResult<CadFloorplanWallFormat>() is { } floorplanWallFormat && floorplanWallFormat != 0)
                    SetEnumValue<CadFloorplanWallFormat>(floorplanWallFormat);
            }

            if (message.GetParameters<ListParameters>()?.ListItemEnumType == typeof(CadRoomColors))
            {
                StopListeningForReturnResults();
                if (message.GetResult<CadRoomColors>() is { } cadRoomColors && cadRoomColors != 0)
                    SetEnumValue<CadRoomColors>(cadRoomColors);
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// T only selects which ConfigureCADSettings property is written. The cast through object
    /// unboxes enumValue to that enum type, which throws InvalidCastException if the boxed value is
    /// a different enum. Each branch reloads every item, not just the changed one.
    /// </summary>
    private void SetEnumValue<T>(Enum enumValue)
    {
        // An unset result simply leaves every setting as it was.
        if (enumValue == null) return;

        if (typeof(T) == typeof(CadFileType))
        {
            ConfigureCADSettings.CadFileType = (CadFileType)(object)enumValue;
            ReloadSettings();
        }
        else if (typeof(T) == typeof(CadViewType))
        {
            ConfigureCADSettings.CadViewType = (CadViewType)(object)enumValue;
            ReloadSettings();
        }
        else if (typeof(T) == typeof(CadIgnorePoints))
        {
            ConfigureCADSettings.CadIgnorePoints = (CadIgnorePoints)(object)enumValue;
            ReloadSettings();
        }
        else if (typeof(T) == typeof(CadLabelPoints))
        {
            ConfigureCADSettings.CadLabelPoints = (CadLabelPoints)(object)enumValue;
            ReloadSettings();
        }
        else if (typeof(T) == typeof(CadFloorplanWallFormat))
        {
            ConfigureCADSettings.CadFloorplanWallFormat = (CadFloorplanWallFormat)(object)enumValue;
            ReloadSettings();
        }
        else if (typeof(T) == typeof(CadRoomColors))
        {
            ConfigureCADSettings.CadRoomColors = (CadRoomColors)(object)enumValue;
            ReloadSettings();
        }
    }

    /// <summary>
    /// Builds the flag value from the stored settings, for example DXF with 2D and one floorplan
    /// measurement gives DXF_NEW | _2D | Floorplan, and any file type other than DWG or DXF becomes
    /// DXF_OLD. It then publishes ExportStartMessage with the measurement list and pops back to the
    /// first measurement's Sender, or to MeasurementModeViewModel when there is none.
    /// </summary>
    private Task OnExport()
    {
        // Set WW license
        InvokeOnMainThread(() => WW.WWLicense.SetLicense("<WW_CAD_LICENSE_KEY>"));
        
        // File type
        ExportFormat exportFormat = ConfigureCADSettings.CadFileType switch
        {
            CadFileType.DWG => ExportFormat.DWG,
            CadFileType.DXF => ExportFormat.DXF_NEW,
            _ => ExportFormat.DXF_OLD,
        };

        // View type
        switch (ConfigureCADSettings.CadViewType)
        {
            // Exactly one view bit is added for the four known view types; any other stored value
            // adds no view bit.
            case CadViewType._2D:
                exportFormat |= ExportFormat._2D;
                break;
            case CadViewType._3D:
                exportFormat |= ExportFormat._3D;
                break;
            case CadViewType.Contour:
                exportFormat |= ExportFormat.Contour;
                break;
            case CadViewType.Surface:
                exportFormat |= ExportFormat.Surface;
                break;
        }

        // P2P
        if (Parameter.Item2.Any(x => x.Measurement.IsP2P()))
            exportFormat |= ExportFormat.P2P;

        // Floorplan
        if (Parameter.Item2.Any(x => x.Measurement.IsFloorplan()))
            exportFormat |= ExportFormat.Floorplan;

        // Where the export was called from
        var sender = Parameter.Item2?.FirstOrDefault()?.Sender ?? typeof(MeasurementModeViewModel);

        // Sends the message to the export measurement viewmodel which handles the exporting and displaying of progress
        _messengerService.Publish(new ExportStartMessage(this, new ExportFormatResult(exportFormat), Parameter.Item2));

        // Close configure CAD view and navigate away
        return NavigationService.ChangePresentation(new MvxPopPresentationHint(sender, true));
    }

    /// <summary>
    /// A null measurement list counts as not all default.
    /// </summary>
    private bool AreAllDefault() => Parameter.Item2?.IsAllDefault() ?? false;

    /// <summary>
    /// A null list counts as having no default measurement, which hides the view type and point
    /// options.
    /// </summary>
    private bool IsDefaultSelected() => Parameter.Item2?.IsAnyDefault() ?? false;

    /// <summary>
    /// A null list counts as having no floorplan, which hides the floorplan options and leaves
    /// legacy DXF enabled.
    /// </summary>
    private bool IsFloorplanSelected() => Parameter.Item2?.IsAnyFloorplan() ?? false;
}
