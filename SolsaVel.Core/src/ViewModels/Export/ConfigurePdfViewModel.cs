/*
 * Builds the PDF export options screen as a list of setting rows, each bound to a value in the
 * saved ConfigurePDFSettings, with one line-label row bound to MeasurementModeOptionSettings.
 * Switch rows flip a boolean setting through a cached command and then reload their row. List rows
 * open a shared enum picker, and the pick comes back through OnResultReturned, which writes it to
 * settings through SetEnumValue. The scale row appears in the list only while scale-to-fit is off.
 * If any exported measurement is in Object mode, a fixed set of rows is disabled. The main button
 * opens the PDF preview for the same measurements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolsaVel.Core.Controls;
using SolsaVel.Core.Converters;
using SolsaVel.Core.Messages;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Settings;
using SolsaVel.Core.ViewModels.Settings.Items;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MeasurementModeOptionSettings = SolsaVel.Core.Settings.MeasurementModeOptionSettings;

namespace SolsaVel.Core.ViewModels.Export;

/// <summary>
/// Only the Measurements part of the navigation parameter is read in this class. It decides which
/// rows are disabled and is passed on unchanged to the preview.
/// </summary>
public class ConfigurePdfViewModel : BaseViewModel<(ExportFormat ExportFormat, List<ExportParameters> Measurements)>
{
    /// <summary>
    /// Used only to publish a MeasuringUnitsChangedMessage after the line label format changes.
    /// </summary>
    private readonly IMvxMessenger _messengerService;
    /// <summary>
    /// Each row is kept in its own field so that command handlers can reload just that row and
    /// Initialize can disable it. These are the same instances that get added to Settings.
    /// </summary>
    private SettingsItemSwitch _showLogo;
    private SettingsItemList _fontSize;
    private SettingsItemList _paperSize;
    private SettingsItemSwitch _scaleToFit;
    private SettingsItemList _scale;
    private SettingsItemSwitch _showLabels;
    private SettingsItemSwitch _showGrid;
    private SettingsItemSwitch _showLayers;
    private SettingsItemSwitch _showBackground;
    private SettingsItemSwitch _showBlackWhite;
    private SettingsItemList _orientation;
    private SettingsItemSwitch _centerOnPage;
    private SettingsItemSwitch _show3dDrawing;
    private SettingsItemSwitch _showSurfaceMesh;
    private SettingsItemSwitch _showContours;
    private SettingsItemSwitch _showCutFillReport;
    private SettingsItemSwitch _showAddedDepth;
    private SettingsItemSwitch _showPOILabelsAndSummary;
    private SettingsItemList _lineLabelType;

    protected override bool CloseOnRestoreFromProcessDeath => true;

    /// <summary>
    /// The row list the view binds to. Initialize sets the row order, and the scale row is removed
    /// or reinserted at runtime by RemoveOrAddScaleItemIfNeeded.
    /// </summary>
    public BravodexObservableCollection<BaseSettingsItem> Settings
    {
        get => _settings;
        set => SetProperty(ref _settings, value);
    }

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }
    
    public ConfigurePdfViewModel(
        IMvxMessenger messengerService, 
        IMvxNavigationService navigationService)
        : base(navigationService)
    {
        _messengerService = messengerService;
    }

    /// <summary>
    /// The order matters: the rows are built, the saved scale is checked, the rows are added, some
    /// are disabled, the scale row is removed if needed, and only then is every row reloaded.
    /// </summary>
    public override async Task Initialize()
    {
        Title = Localisation.Export_Measurement_Configure_PDF_Title;

        // Getters are passed as lambdas rather than values, so each ReloadData call reads the
        // current setting instead of a snapshot.
        _showLogo = new SettingsItemSwitch(
            Localisation.Export_Measurement_Configure_Screens_Logo_Title,
            null,
            () => ConfigurePDFSettings.ShowLogo,
            ShowLogoCommand);
        
        _fontSize = new SettingsItemList(
            Localisation.Export_Measurement_Configure_PDF_Font_Size_Title,
            () => ConfigurePDFSettings.FontPointSize,
            OpenListFunction<PdfExportFontPointSize>);
        
        _paperSize = new SettingsItemList(
            Localisation.Export_Measurement_Configure_PDF_Paper_Size_Title,
            () => ConfigurePDFSettings.PaperSize,
            OpenListFunction<PdfExportPaperSize>);
        
        _scaleToFit = new SettingsItemSwitch(
            Localisation.Export_Measurement_Configure_PDF_Scale_To_Fit_Title,
            null,
            () => ConfigurePDFSettings.ScaleToFit,
            ScaleToFitCommand);
        
        // The scale row is tabbed by scale type. The initial tab is the saved ScaleType, and the
        // second getter supplies the current type on later reloads.
        _scale = new SettingsItemList(
            Localisation.Export_Measurement_Configure_PDF_Scale_Title,
            selectedTab: ConfigurePDFSettings.ScaleType,
            () => ConfigurePDFSettings.Scale,
            () => ConfigurePDFSettings.ScaleType,
            OpenListFunction<PdfExportScale, PdfExportScaleType>);   

        _showLabels = new SettingsItemSwitch(
            Localisation.Export_Measurement_Configure_Screens_Labels_Title,
            null,
            () => ConfigurePDFSettings.ShowLabels,
            ShowLabelsCommand);
        
        _showGrid = new SettingsItemSwitch(
            Localisation.Export_Measurement_Configure_PDF_Grid_Title,
            null,
            () => ConfigurePDFSettings.ShowGrid,
            ShowGridCommand);
        
        _showLayers = new SettingsItemSwitch(
            Localisation.Export_Measurement_Configure_PDF_Layers_Title,
            null,
            () => ConfigurePDFSettings.ShowLayersOnSeparatePages,
            ShowLayersOnSeparatePagesCommand);
        
        _showBackground = new SettingsItemSwitch(
            Localisation.Export_Measurement_Configure_Screens_Background_Title,
            null,
            () => ConfigurePDFSettings.ShowBackgroundImage,
            ShowBackgroundImageCommand);
        
        _showBlackWhite = new SettingsItemSwitch(
            Localisation.Export_Measurement_Configure_PDF_Black_White_Title,
            null,
            () => ConfigurePDFSettings.ShowInBlackAndWhite,
            ShowInBlackAndWhiteCommand);
        
        _centerOnPage = new SettingsItemSwitch(
            Localisation.Export_Measurement_Configure_PDF_Center_On_Page,
            null,
            () => ConfigurePDFSettings.CenterOnPage,
            ToggleCenterOnPage);
        
        // Orientation is stored as the boolean IsLandscape and mapped to the PdfOrientation enum
        // only for display and picking.
        _orientation = new SettingsItemList(
            Localisation.Export_Measurement_Configure_PDF_Paper_Orientation,
            () => ConfigurePDFSettings.IsLandscape ? PdfOrientation.Landscape : PdfOrientation.Portrait,
            OpenListFunction<PdfOrientation>);

        _show3dDrawing = new SettingsItemSwitch(
            Localisation.Export_Measurement_Configure_PDF_Show_3D_Drawing,
            null,
            () => ConfigurePDFSettings.Show3dDrawing,
            ToggleShow3dDrawing);

        _showSurfaceMesh = new SettingsItemSwitch(
            Localisation.Export_Measurement_Configure_PDF_Show_Surface_Mesh,
            null,
            () => ConfigurePDFSettings.ShowSurfaceMesh,
            ToggleShowSurfaceMesh);

        _showContours = new SettingsItemSwitch(
            Localisation.Export_Measurement_Configure_PDF_Show_Contours,
            null,
            () => ConfigurePDFSettings.ShowContours,
            ToggleShowContours);

        _showCutFillReport = new SettingsItemSwitch(
            Localisation.Export_Measurement_Configure_PDF_Show_Cut_Fill_Report,
            null,
            () => ConfigurePDFSettings.ShowCutFillReport,
            ToggleShowCutFillReport);

        _showAddedDepth = new SettingsItemSwitch(
            Localisation.Export_Measurement_Configure_PDF_Show_Added_Depth,
            null,
            () => ConfigurePDFSettings.ShowAddedDepth,
            ToggleShowAddedDepth);

        _showPOILabelsAndSummary = new SettingsItemSwitch(
            Localisation.Export_Measurement_Configure_PDF_Show_POI_Labels_Summary, 
            null,
            () => ConfigurePDFSettings.ShowPOIsExportDrawingPDF,
            ToggleShowPOILabelsAndSummary);

        // This value lives in MeasurementModeOptionSettings rather than ConfigurePDFSettings, so a
        // change to it is also published to other listeners in OnResultReturned.
        _lineLabelType = new SettingsItemList(
            Localisation.MMO_LineLabels,
            () => MeasurementModeOptionSettings.MMO_Line_Label_Format,
            OpenListFunction<MeasurementModeOptionSettings.LineLabels>);
        
        // Runs before the rows are added and reloaded, so the scale row never displays a saved
        // scale that has no text for the saved scale type.
        VerifyStartingScaleFormat();

        // The list order is the on-screen order. _scale must follow _scaleToFit directly, because
        // RemoveOrAddScaleItemIfNeeded reinserts it at that position.
        List<BaseSettingsItem> settings =
        [
            _showLogo,
            _fontSize,
            _lineLabelType,
            _paperSize,
            _orientation,
            _scaleToFit,
            _scale,
            _centerOnPage,
            _show3dDrawing,
            _showSurfaceMesh,
            _showContours,
            _showCutFillReport,
            _showAddedDepth,
            _showLayers,
            _showLabels,
            _showPOILabelsAndSummary,
            _showGrid,
            _showBackground,
            _showBlackWhite
        ];

        Settings.AddRange(settings);

        // Disable some settings according to measurements being exported
        if (Parameter.Measurements.Any(x => x.Measurement?.Mode == MeasurementMode.Object))
        {
            _lineLabelType.EnabledFunc = () => false;
            _centerOnPage.EnabledFunc = () => false;
            _show3dDrawing.EnabledFunc = () => false;
            _showSurfaceMesh.EnabledFunc = () => false;
            _showContours.EnabledFunc = () => false;
            _showCutFillReport.EnabledFunc = () => false;
            _showAddedDepth.EnabledFunc = () => false;
            _showLayers.EnabledFunc = () => false;
            _showLabels.EnabledFunc = () => false;
            _showPOILabelsAndSummary.EnabledFunc = () => false;
            _showBackground.EnabledFunc = () => false;
        }
        
        // Must run after AddRange, because it checks whether _scale is already in Settings before
        // removing it.
        RemoveOrAddScaleItemIfNeeded();    
        
        await base.Initialize();

        // Reloads every row after base initialisation, so each row shows the final settings,
        // including any scale reset made by VerifyStartingScaleFormat.
        ReloadSettings();
    }

    /// <summary>
    /// The converter returns null or empty when the saved scale has no text under the saved scale
    /// type. In that case the scale is reset to a default for the type. For example, an ImperialEng
    /// type with an incompatible scale becomes PdfExportScale._120, and an unrecognised type falls
    /// back to PdfExportScale._5.
    /// </summary>
    private void VerifyStartingScaleFormat()
    {
        EnumStringConverter converter = new EnumStringConverter();
        
        string resultValue = converter.Convert(ConfigurePDFSettings.Scale, ConfigurePDFSettings.ScaleType);

        if (!string.IsNullOrEmpty(resultValue))
            return;

        //The saved scale value isn't compatible with the current scale type
        ConfigurePDFSettings.Scale = ConfigurePDFSettings.ScaleType switch
        {
            PdfExportScaleType.Metric => PdfExportScale._5,
            PdfExportScaleType.ImperialArch => PdfExportScale._12,
            PdfExportScaleType.ImperialEng => PdfExportScale._120,
            _ => PdfExportScale._5
        };
    }

    /// <summary>
    /// With no argument, every row in Settings is reloaded. Otherwise only the given row is
    /// reloaded, which is what most command handlers use.
    /// </summary>
    private void ReloadSettings(BaseSettingsItem setting = null)
    {
        if (setting == null)
        {
            foreach (BaseSettingsItem item in Settings)
            {
                item.ReloadData(true);
            }
        }
        else
        {
            setting.ReloadData(true);
        }
    }

    /// <summary>
    /// Identifies which picker returned by the enum type in its ListParameters. Each matching
    /// branch stops listening before applying the result. A result of 0 is the default value that
    /// OpenListFunction hides from the list, so a 0 is ignored and leaves the setting unchanged.
    /// </summary>
    protected override Task OnResultReturned(ViewModelResultMessage message)
    {
        if (message.IsFrom<SettingsListViewModel>())
        {
            ListParameters parameters = message.GetParameters<ListParameters>();
            if (parameters?.ListItemEnumType == typeof(PdfExportFontPointSize))
            {
                StopListeningForReturnResults();
                
                PdfExportFontPointSize selectedFont = message.GetResult<PdfExportFontPointSize>();
                
                if (selectedFont != 0)
                    SetEnumValue<PdfExportFontPointSize>(selectedFont);
            }
            
            if (parameters?.ListItemEnumType == typeof(PdfExportPaperSize))
            {
                StopListeningForReturnResults();
                
                PdfExportPaperSize selectedFont = message.GetResult<PdfExportPaperSize>();
                
                if (selectedFont != 0)
                    SetEnumValue<PdfExportPaperSize>(selectedFont);
            }
            
            // The scale is written first and the scale type second, taken from the tab the user
            // ended on. This keeps the saved scale and type consistent when a value was picked
            // from a different tab.
            if (parameters?.ListItemEnumType == typeof(PdfExportScale))
            {
                StopListeningForReturnResults();
                
                PdfExportScale selectedFont = message.GetResult<PdfExportScale>();
                
                if (selectedFont != 0)
                {
                    SetEnumValue<PdfExportScale>(selectedFont); 
                    SetEnumValue<PdfExportScaleType>(parameters.SelectedTab);
                }
            }
            
            if (parameters?.ListItemEnumType == typeof(PdfOrientation))
            {
                StopListeningForReturnResults();
                
                PdfOrientation selectedFont = message.GetResult<PdfOrientation>();
                
                if (selectedFont != 0)
                    SetEnumValue<PdfOrientation>(selectedFont);
            }
            
            // This branch writes straight to MeasurementModeOptionSettings instead of going
            // through SetEnumValue, which has no branch for LineLabels. It then publishes
            // MeasuringUnitsChangedMessage so that other subscribers can refresh.
            if (parameters?.ListItemEnumType == typeof(MeasurementModeOptionSettings.LineLabels))
            {
                StopListeningForReturnResults();
                
                MeasurementModeOptionSettings.LineLabels selectedFont = message.GetResult<MeasurementModeOptionSettings.LineLabels>();
                
                if (selectedFont != 0)
                {
                    MeasurementModeOptionSettings.MMO_Line_Label_Format = selectedFont;
                    ReloadSettings(_lineLabelType);
                    _messengerService.Publish(new MeasuringUnitsChangedMessage(this));
                }
            }
        }
        
        return Task.CompletedTask;
    }

    /// <summary>
    /// Starts listening before navigating so that the picker's result message reaches
    /// OnResultReturned. The title is the localised select prefix and the row title joined with a
    /// space. The enum's default value is hidden from the choices.
    /// </summary>
    private Task OpenListFunction<T>(string title) where T : Enum
    {
        StartListeningForReturnResults();
        ListParameters listParameters = new(string.Join(" ", Localisation.Settings_List_Select_Title, title),
            typeof(T));
        listParameters.WithIsVisible(item => !Equals(item, default(T)));
        return NavigationService.Navigate<SettingsListViewModel, ListParameters>(listParameters);
    }
    
    /// <summary>
    /// Two-enum overload used by the scale row: T lists the values and T2 supplies the tabs.
    /// selectedTab makes the picker open on the current tab, and the tab chosen there returns in
    /// ListParameters.SelectedTab.
    /// </summary>
    private Task OpenListFunction<T, T2>(string title, Enum selectedTab) where T : Enum
    {
        StartListeningForReturnResults();
        ListParameters listParameters = new(string.Join(" ", Localisation.Settings_List_Select_Title, title),
            typeof(T),
            typeof(T2),
            selectedTab);
        listParameters.WithIsVisible(item => !Equals(item, default(T)));
        return NavigationService.Navigate<SettingsListViewModel, ListParameters>(listParameters);
    }
    
    /// <summary>
    /// Dispatches on the type argument T, not on the runtime type of enumValue. A T with no branch
    /// does nothing, and an enumValue of a different enum than T makes the cast throw
    /// InvalidCastException.
    /// </summary>
    private void SetEnumValue<T>(Enum enumValue)
    {
        if (enumValue == null)
            return;

        if (typeof(T) == typeof(PdfExportFontPointSize))
        {
            ConfigurePDFSettings.FontPointSize = (PdfExportFontPointSize) enumValue;
            ReloadSettings(_fontSize);
        }
        else if (typeof(T) == typeof(PdfExportPaperSize))
        {
            ConfigurePDFSettings.PaperSize = (PdfExportPaperSize) enumValue;
            ReloadSettings(_paperSize);
        }
        else if (typeof(T) == typeof(PdfExportScale))
        {
            ConfigurePDFSettings.Scale = (PdfExportScale) enumValue;
            ReloadSettings(_scale);
        }
        else if (typeof(T) == typeof(PdfExportScaleType))
        {
            ConfigurePDFSettings.ScaleType = (PdfExportScaleType) enumValue;
            // Moves the row's tab along with the saved type, so the next reload and picker open on
            // the new type.
            _scale.SetSelectedTab(enumValue);
            ReloadSettings(_scale);
        }
        else if (typeof(T) == typeof(PdfOrientation))
        {
            // Only Landscape maps to true. Portrait and any other value save as false.
            ConfigurePDFSettings.IsLandscape = (PdfOrientation)enumValue == PdfOrientation.Landscape;
            ReloadSettings(_orientation);
        }
    }

    /// <summary>
    /// Each command is created on first access and cached in its backing field, so the settings
    /// rows and the view share one instance. For MainButtonCommand, the third argument disallows
    /// concurrent executions, so repeated taps cannot start a second preview navigation while one
    /// is running.
    /// </summary>
    public IMvxAsyncCommand MainButtonCommand => _mainButtonCommand ??= new MvxAsyncCommand(OnShowPreview, null, false);
    public IMvxCommand ScaleToFitCommand => _scaleToFitCommand ??= new MvxCommand(OnScaleToFitCommand);
    public IMvxCommand ShowLogoCommand => _showLogoCommand ??= new MvxCommand(OnShowLogoCommand);
    public IMvxCommand ShowLabelsCommand => _showLabelsCommand ??= new MvxCommand(OnShowLabelsCommand);
    public IMvxCommand ShowGridCommand => _showGridCommand ??= new MvxCommand(OnShowGridCommand);
    public IMvxCommand ShowLayersOnSeparatePagesCommand => _showLayersOnSeparatePagesCommand??= new MvxCommand(OnShowLayersOnSeparatePagesCommand);
    public IMvxCommand ShowBackgroundImageCommand => _showBackgroundImageCommand ??= new MvxCommand(OnShowBackgroundImageCommand); 
    public IMvxCommand ShowInBlackAndWhiteCommand => _showInBlackAndWhiteCommand ??= new MvxCommand(OnShowInBlackAndWhiteCommand);
    public IMvxCommand ToggleCenterOnPage => _toggleCenterOnPage ??= new MvxCommand(OnToggleCenterOnPageCommand);
    public IMvxCommand ToggleShow3dDrawing => _toggleShow3dDrawing ??= new MvxCommand(OnToggleShow3dDrawingCommand);
    public IMvxCommand ToggleShowSurfaceMesh => _toggleShowSurfaceMesh ??= new MvxCommand(OnToggleShowSurfaceMeshCommand);
    public IMvxCommand ToggleShowContours => _toggleShowContours ??= new MvxCommand(OnToggleShowContoursCommand);
    public IMvxCommand ToggleShowCutFillReport => _toggleShowCutFillReport ??= new MvxCommand(OnToggleShowCutFillReportCommand);
    public IMvxCommand ToggleShowAddedDepth => _toggleShowAddedDepth ??= new MvxCommand(OnToggleShowAddedDepthCommand);
    public IMvxCommand ToggleShowPOILabelsAndSummary => _toggleShowPOILabelsAndSumary ??= new MvxCommand(OnToggleShowPOILabelsAndSummaryCommand);


    /// <summary>
    /// Initialised here so that Settings is never null when Initialize calls AddRange.
    /// </summary>
    private BravodexObservableCollection<BaseSettingsItem> _settings = new BravodexObservableCollection<BaseSettingsItem>();

    /// <summary>
    /// Passes the same measurement list to the preview and starts listening for a returned result
    /// before navigating.
    /// </summary>
    private Task OnShowPreview()
    {
        StartListeningForReturnResults();
        return NavigationService.Navigate<PreviewPdfViewModel, List<ExportParameters>>(Parameter.Measurements);
    }

    /// <summary>
    /// Unlike the other toggles, this one reloads every row rather than only the logo row.
    /// </summary>
    private void OnShowLogoCommand()
    {
        ConfigurePDFSettings.ShowLogo = !ConfigurePDFSettings.ShowLogo;
        ReloadSettings();
    }

    /// <summary>
    /// The order is to flip the flag, then add or remove the scale row, then refresh the switch.
    /// The scale row disappears while scale-to-fit is on.
    /// </summary>
    private void OnScaleToFitCommand()
    {
        ConfigurePDFSettings.ScaleToFit = !ConfigurePDFSettings.ScaleToFit;
        RemoveOrAddScaleItemIfNeeded();
        ReloadSettings(_scaleToFit);
    }

    private void OnShowLabelsCommand()
    {
        ConfigurePDFSettings.ShowLabels = !ConfigurePDFSettings.ShowLabels;
        ReloadSettings(_showLabels);
    }

    private void OnShowGridCommand()
    {
        ConfigurePDFSettings.ShowGrid = !ConfigurePDFSettings.ShowGrid;
        ReloadSettings(_showGrid);
    }

    private void OnShowLayersOnSeparatePagesCommand()
    {
        ConfigurePDFSettings.ShowLayersOnSeparatePages = !ConfigurePDFSettings.ShowLayersOnSeparatePages;
        ReloadSettings(_showLayers);
    }

    private void OnShowBackgroundImageCommand()
    {
        ConfigurePDFSettings.ShowBackgroundImage = !ConfigurePDFSettings.ShowBackgroundImage;
        ReloadSettings(_showBackground);
    }

    private void OnShowInBlackAndWhiteCommand()
    {
        ConfigurePDFSettings.ShowInBlackAndWhite = !ConfigurePDFSettings.ShowInBlackAndWhite;
        ReloadSettings(_showBlackWhite);
    }
    
    private void OnToggleCenterOnPageCommand()
    {
        ConfigurePDFSettings.CenterOnPage = !ConfigurePDFSettings.CenterOnPage;
        ReloadSettings(_centerOnPage);
    }
    
    private void OnToggleShow3dDrawingCommand()
    {
        ConfigurePDFSettings.Show3dDrawing = !ConfigurePDFSettings.Show3dDrawing;
        ReloadSettings(_show3dDrawing);
    }
    
    private void OnToggleShowSurfaceMeshCommand()
    {
        ConfigurePDFSettings.ShowSurfaceMesh = !ConfigurePDFSettings.ShowSurfaceMesh;
        ReloadSettings(_showSurfaceMesh);
    }
    
    private void OnToggleShowContoursCommand()
    {
        ConfigurePDFSettings.ShowContours = !ConfigurePDFSettings.ShowContours;
        ReloadSettings(_showContours);
    }
    
    private void OnToggleShowCutFillReportCommand()
    {
        ConfigurePDFSettings.ShowCutFillReport = !ConfigurePDFSettings.ShowCutFillReport;
        ReloadSettings(_showCutFillReport);
    }

    private void OnToggleShowAddedDepthCommand()
    {
        ConfigurePDFSettings.ShowAddedDepth = !ConfigurePDFSettings.ShowAddedDepth;
        ReloadSettings(_showAddedDepth);
    }

    /// <summary>
    /// Flips the flag behind the POI labels and summary row, then refreshes only that row.
    /// </summary>
    private void OnToggleShowPOILabelsAndSummaryCommand()
    {
        bool newValue = !ConfigurePDFSettings.ShowPOIsExportDrawingPDF;
        ConfigurePDFSettings.ShowPOIsExportDrawingPDF = newValue;
        ReloadSettings(_showPOILabelsAndSummary);
    }

    /// <summary>
    /// The Contains checks make repeated calls harmless, with no duplicate insert and no removal of
    /// an absent row. The scale row is reinserted just after _scaleToFit. If _scaleToFit were not
    /// in the list, IndexOf would return -1 and the row would go in at index 0. On Android, a
    /// property change for the whole Settings collection is raised as well as the collection
    /// change.
    /// </summary>
    private void RemoveOrAddScaleItemIfNeeded()
    {
        if (ConfigurePDFSettings.ScaleToFit)
        {
            if (Settings.Contains(_scale))
            {
                Settings.Remove(_scale);
                
                if (OperatingSystem.IsAndroid()) RaisePropertyChanged(() => Settings);
            }
        }
        else
        {
            if (!Settings.Contains(_scale))
            {
                int index = Settings.IndexOf(_scaleToFit) + 1;
                Settings.Insert(index, _scale);
                
                if (OperatingSystem.IsAndroid()) RaisePropertyChanged(() => Settings);
            }
        }
    }

    /// <summary>
    /// Backing fields for the lazily created commands above, each assigned at most once through
    /// ??=.
    /// </summary>
    private IMvxCommand _scaleToFitCommand;
    private IMvxCommand _showLogoCommand;
    private IMvxCommand _showLabelsCommand;
    private IMvxCommand _showGridCommand;
    private IMvxCommand _showLayersOnSeparatePagesCommand;
    private IMvxCommand _showBackgroundImageCommand;
    private IMvxCommand _showInBlackAndWhiteCommand;
    private IMvxCommand _toggleCenterOnPage;
    private IMvxCommand _toggleShow3dDrawing;
    private IMvxCommand _toggleShowSurfaceMesh;
    private IMvxCommand _toggleShowContours;
    private IMvxCommand _toggleShowCutFillReport;
    private IMvxCommand _toggleShowAddedDepth;
    private IMvxCommand _toggleShowPOILabelsAndSumary;
    private string _title;
    private IMvxAsyncCommand _mainButtonCommand;
}
