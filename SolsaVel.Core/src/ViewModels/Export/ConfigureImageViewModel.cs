/*
 * Sets up the image export options screen. Each row is bound to a value in the
 * ConfigureImageSettings store, and the line-label row to MeasurementModeOptionSettings.
 * Initialize creates the rows, corrects stored choices that conflict with each other or with the
 * allowed export formats, and then rebuilds every row. Enum rows open a shared list picker. The
 * picked value comes back through OnResultReturned, is checked, and is written through
 * SetEnumValue. Switch rows flip a stored flag and reload every row so the enabled rules are
 * evaluated again. The main button publishes ExportStartMessage and pops navigation back to the
 * screen that started the export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolsaVel.Core.Controls;
using SolsaVel.Core.Messages;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Export;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Core.ViewModels.Settings;
using SolsaVel.Core.ViewModels.Settings.Items;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters.Hints;

namespace SolsaVel.Core.ViewModels.Export
{
    /// <summary>
    /// The parameter pairs a flags value holding the export formats the caller allows with the
    /// measurements being exported. Every member below reads both through Parameter.
    /// </summary>
    public class ConfigureImageViewModel : BaseViewModel<(ExportFormat ExportFormat, List<ExportParameters> ExportParameters)>
    {
        protected override bool CloseOnRestoreFromProcessDeath => true;

        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// Rows appear in the order they are added in Initialize. Each row reads its current value
        /// through a getter lambda, so a reload shows whatever the stores hold at that moment.
        /// </summary>
        private BravodexObservableCollection<BaseSettingsItem> _settings = new();
        public BravodexObservableCollection<BaseSettingsItem> Settings
        {
            get => _settings;
            set => SetProperty(ref _settings, value);
        }

        private readonly IMvxMessenger _messengerService;
        private readonly IDialogService _dialogService;

        /// <summary>
        /// These rows are only assigned in Initialize. Commands and result handling that touch them
        /// assume Initialize has already run.
        /// </summary>
        private SettingsItemSwitch _showLogo;
        private SettingsItemList _viewType;
        private SettingsItemList _format;
        private SettingsItemList _size;
        private SettingsItemSwitch _keepScale;
        private SettingsItemSwitch _showLabels;
        private SettingsItemSwitch _showBackground;
        private SettingsItemList _lineLabelType;

        public ConfigureImageViewModel(IMvxNavigationService navigationService, IMvxMessenger messengerService,
            IDialogService dialogService) : base(navigationService)
        {
            _messengerService = messengerService;
            _dialogService = dialogService;
        }

        public override async Task Initialize()
        {
            Title = Localisation.Export_Measurement_Configure_Image_Title;

            _showLogo = new(Localisation.Export_Measurement_Configure_Screens_Logo_Title,
                subtitle: null,
                () => ConfigureImageSettings.ShowLogo,
                command: ShowLogoCommand);

            // The EnabledFunc lambdas read the stores each time they are called, so a format or
            // view change later on is reflected without rebuilding the lambdas.
            _showLogo.EnabledFunc = () => ConfigureImageSettings.Format != ImageFormat.SVG;

            // The row shows GetRelevantViewType for the current measurements, not the raw stored
            // ViewType.
            _viewType = new(Localisation.Export_Measurement_Configure_Image_View_Title,
                () => ConfigureImageSettings.GetRelevantViewType(Parameter.ExportParameters),
                OpenListFunction<ImageViewType>);

            // When any measurement is a floorplan, the view is forced to Plan; OpenListFunction
            // also enables only Plan for such exports. A null parameter list skips this because of
            // the "== true" comparison.
            if (Parameter.ExportParameters?.Any(p => p.Measurement.Mode == MeasurementMode.Floorplan) == true 
                && ConfigureImageSettings.ViewType != ImageViewType.Plan)
                ConfigureImageSettings.ViewType = ImageViewType.Plan;

            // SVG cannot be combined with Surface, so a stored pair of SVG and Surface keeps SVG
            // and falls back to the Plan view.
            if (ConfigureImageSettings.Format == ImageFormat.SVG
            && ConfigureImageSettings.ViewType == ImageViewType.Surface)
                ConfigureImageSettings.ViewType = ImageViewType.Plan;

            
            _format = new(Localisation.Export_Measurement_Configure_Image_Format_Title,
                () => ConfigureImageSettings.Format,
                OpenListFunction<ImageFormat>);
            // This runs after the view corrections. A Surface view always resets the format to
            // PNG, even over a stored JPG, and an SVG format the caller does not allow also
            // becomes PNG.
            if (ConfigureImageSettings.ViewType == ImageViewType.Surface ||
                (!Parameter.ExportFormat.HasFlag(ExportFormat.SVG)
                && ConfigureImageSettings.Format == ImageFormat.SVG))
                ConfigureImageSettings.Format = ImageFormat.PNG;
            
            
            _size = new(Localisation.Export_Measurement_Configure_Image_Size_Title,
                () => ConfigureImageSettings.Size,
                OpenListFunction<ImageSize>);

            _size.EnabledFunc = () => ConfigureImageSettings.Format != ImageFormat.SVG;

            _keepScale = new(Localisation.Export_Measurement_Configure_Image_Keep_Scale_Title,
                subtitle: null,
                () => ConfigureImageSettings.KeepScale,
                command: KeepScaleCommand);

            // Keep-scale has no meaning for SVG output or the Surface view, so the row is greyed
            // out in either case.
            _keepScale.EnabledFunc = () => ConfigureImageSettings.Format != ImageFormat.SVG
                && ConfigureImageSettings.ViewType != ImageViewType.Surface;
            
            _showLabels = new(Localisation.Export_Measurement_Configure_PDF_Show_POI_Labels_Summary,
                subtitle: null,
                () => ConfigureImageSettings.ShowLabels,
                command: ShowLabelsCommand);

            // Labels need a raster format, a Contour-free and Surface-free view, and IsAllDefault
            // to be true for the parameters; a null parameter list leaves the row disabled.
            _showLabels.EnabledFunc = () => ConfigureImageSettings.Format != ImageFormat.SVG
                && Parameter.ExportParameters?.IsAllDefault() == true
                && ConfigureImageSettings.ViewType != ImageViewType.Contour
                && ConfigureImageSettings.ViewType != ImageViewType.Surface;

            _showBackground = new(Localisation.Export_Measurement_Configure_Screens_Background_Title,
                subtitle: null,
                () => ConfigureImageSettings.ShowBackgroundImage,
                command: ShowBackgroundImageCommand);

            _showBackground.EnabledFunc = () => ConfigureImageSettings.Format != ImageFormat.SVG
                && Parameter.ExportParameters?.IsAllDefault() == true
                && ConfigureImageSettings.ViewType == ImageViewType.Plan;
            
            // This row writes to MeasurementModeOptionSettings, not the image settings. Its result
            // handler therefore also publishes MeasuringUnitsChangedMessage.
            _lineLabelType = new(Localisation.MMO_LineLabels,
                () => MeasurementModeOptionSettings.MMO_Line_Label_Format,
                OpenListFunction<MeasurementModeOptionSettings.LineLabels>);

            _lineLabelType.EnabledFunc = () => ConfigureImageSettings.Format != ImageFormat.SVG
                && Parameter.ExportParameters?.IsAllDefault() == true
                && ConfigureImageSettings.ViewType != ImageViewType.Contour
                && ConfigureImageSettings.ViewType != ImageViewType.Surface;

            // This runs after the corrections above and can override them. For example, with only
            // JPG allowed and a Surface view, the format first becomes PNG at the check above and
            // then JPG here.
            VerifyStartingImageFormat();

            List<BaseSettingsItem> settings =
            [
                _showLogo,
                _viewType,
                _format,
                _lineLabelType,
                _size,
                _keepScale,
                _showLabels,
                _showBackground
            ];

            Settings.AddRange(settings);

            // The rows are rebuilt only after the base initialisation, so each one draws its value
            // and enabled state from the corrected settings.
            await base.Initialize();

            ReloadSettings();
        }

        /// <summary>
        /// Builds the allowed formats in PNG, JPG, SVG order from the flags. For example, with
        /// PNG|SVG allowed and JPG stored, the list is [PNG, SVG], JPG is not in it, and the format
        /// becomes PNG. With exactly one flag, that format is always applied. With no flags, the
        /// list is empty and FirstOrDefault gives default(ImageFormat).
        /// </summary>
        private void VerifyStartingImageFormat()
        {
            bool png = Parameter.ExportFormat.HasFlag(ExportFormat.PNG);
            bool jpg = Parameter.ExportFormat.HasFlag(ExportFormat.JPG);
            bool svg = Parameter.ExportFormat.HasFlag(ExportFormat.SVG);

            List<ImageFormat> availableFormats = [];
            if (png) availableFormats.Add(ImageFormat.PNG);
            if (jpg) availableFormats.Add(ImageFormat.JPG);
            if (svg) availableFormats.Add(ImageFormat.SVG);

            if (availableFormats.Count() == 1)
            {
                ConfigureImageSettings.Format = availableFormats.FirstOrDefault();
                return;
            }

            if (!availableFormats.Contains(ConfigureImageSettings.Format))
            {
                ConfigureImageSettings.Format = availableFormats.FirstOrDefault();
            }
        }

        #region Commands

        /// <summary>
        /// With no argument, every row is rebuilt, which is needed whenever a change can alter
        /// another row's enabled state. Passing a single row rebuilds only that row, and callers
        /// use this for values no EnabledFunc reads.
        /// </summary>
        private void ReloadSettings(BaseSettingsItem setting = null)
        {
            if (setting == null)
            {
                foreach (BaseSettingsItem settingsItem in Settings)
                    settingsItem.ReloadData(recreateUI: true);
            }
            else
            {
                setting.ReloadData(recreateUI: true);
            }
        }

        /// <summary>
        /// Each list row uses this as its callback, passing its title. Listening starts before
        /// navigation so the picked value reaches OnResultReturned. The greying predicates compare
        /// against ImageFormat and ImageViewType values, so they only match items in lists of those
        /// types.
        /// </summary>
        private Task OpenListFunction<T>(string title) where T : Enum
        {
            StartListeningForReturnResults();

            ListParameters listParameters = new ListParameters($"{Localisation.Settings_List_Select_Title} {title}",
                typeof(T));

            // SVG is greyed out when the view is Surface or the caller does not allow SVG. This
            // mirrors the dialogs in OnResultReturned, which still refuse these picks.
            if (ConfigureImageSettings.ViewType == ImageViewType.Surface ||
                !Parameter.ExportFormat.HasFlag(ExportFormat.SVG))
                listParameters.WithIsGrey(item => Equals(item, ImageFormat.SVG));

            if (ConfigureImageSettings.Format == ImageFormat.SVG)
                listParameters.WithIsGrey(item => Equals(item, ImageViewType.Surface));

            // For floorplan exports, only Plan is enabled in the view list, matching the forced
            // Plan view in Initialize.
            if (typeof(T) == typeof(ImageViewType) && Parameter.ExportParameters?.Any(p => p.Measurement.Mode == MeasurementMode.Floorplan) == true)
                listParameters.WithIsEnabled(item => Equals(item, ImageViewType.Plan));

            // View-type items, and any item equal to default(T) in any list, are shown only if
            // DefaultViewTypes contains them. All other items stay visible.
            listParameters.WithIsVisible(item =>
            {
                if (item is ImageViewType || Equals(item, default(T)))
                    return ConfigureImageSettings.DefaultViewTypes.Contains(item);

                return true;
            });
            
            // When every measurement is of one kind (angles, circle arcs or point-to-point), the
            // view list is narrowed to that kind's view types. These checks apply only to the
            // view-type list.
            if (Parameter.ExportParameters?.IsAllAngles() == true && typeof(T) == typeof(ImageViewType))
                listParameters.WithIsVisible(item => ConfigureImageSettings.AngleViewTypes.Contains(item));
            
            if (Parameter.ExportParameters?.IsAllCircleArc() == true && typeof(T) == typeof(ImageViewType))
                listParameters.WithIsVisible(item => ConfigureImageSettings.CircleArcViewTypes.Contains(item));
            
            if (Parameter.ExportParameters?.IsAllP2P() == true && typeof(T) == typeof(ImageViewType))
                listParameters.WithIsVisible(item => ConfigureImageSettings.DistanceViewTypes.Contains(item));

            return NavigationService.Navigate<SettingsListViewModel, ListParameters>(listParameters);
        }

        /// <summary>
        /// Dispatches on the enum type stored in the returned list parameters. Each matching branch
        /// stops listening, and a result equal to the enum's default is ignored, leaving the
        /// setting as it was.
        /// </summary>
        protected override async Task OnResultReturned(ViewModelResultMessage message)
        {
            if (message.IsFrom<SettingsListViewModel>())
            {
                ListParameters listLector = message.GetParameters<ListParameters>();
                if (Equals(listLector?.ListItemEnumType, typeof(ImageViewType)))
                {
                    StopListeningForReturnResults();

                    ImageViewType result = message.GetResult<ImageViewType>();
                    if (result != default)
                    {
                        // Picking Surface while the format is SVG shows a dialog and keeps the
                        // current view.
                        if (ConfigureImageSettings.Format == ImageFormat.SVG
                            && result == ImageViewType.Surface)
                        {
                            await _dialogService.ShowInformationDialog(
                                string.Format(Localisation.Export_Measurement_Disabled_Dialog_Title, Localisation.Export_Measurement_Configure_Surface_Title),
                                Localisation.Export_Measurement_Surface_Disabled_Dialog_Subtitle,
                                SupportCategory.Export);
                            return;
                        }
                        
                        SetEnumValue<ImageViewType>(result);
                    }
                }

                if (Equals(listLector?.ListItemEnumType, typeof(ImageFormat)))
                {
                    StopListeningForReturnResults();

                    ImageFormat result = message.GetResult<ImageFormat>();
                    if (result != default)
                    {
                        // SVG is refused with a dialog when the caller's flags lack SVG or the
                        // view is Surface. Otherwise it is stored like any other format.
                        if (result == ImageFormat.SVG)
                        {
                            if (!Parameter.ExportFormat.HasFlag(ExportFormat.SVG))
                            {
                                await _dialogService.ShowInformationDialog(
                                    string.Format(Localisation.Export_Measurement_Disabled_Dialog_Title, "SVG"),
                                    string.Format(Localisation.Export_Measurement_Disabled_Dialog_Subtitle, "SVG"),
                                    SupportCategory.Export);
                            }
                            else if (ConfigureImageSettings.ViewType == ImageViewType.Surface)
                            {
                                await _dialogService.ShowInformationDialog(
                                    string.Format(Localisation.Export_Measurement_Disabled_Dialog_Title, "SVG"),
                                    Localisation.Export_Measurement_SVG_Disabled_Dialog_Subtitle,
                                    SupportCategory.Export);
                            }
                            else
                            {
                                SetEnumValue<ImageFormat>(result);
                            }
                        }
                        else
                        {
                            SetEnumValue<ImageFormat>(result);
                        }
                    }
                }

                if (Equals(listLector?.ListItemEnumType, typeof(ImageSize)))
                {
                    StopListeningForReturnResults();

                    ImageSize result = message.GetResult<ImageSize>();
                    // Size affects no other row's enabled rule, and SetEnumValue reloads only the
                    // size row.
                    if (result != default)
                        SetEnumValue<ImageSize>(result);
                }

                if (Equals(listLector?.ListItemEnumType, typeof(MeasurementModeOptionSettings.LineLabels)))
                {
                    StopListeningForReturnResults();

                    MeasurementModeOptionSettings.LineLabels result =
                        message.GetResult<MeasurementModeOptionSettings.LineLabels>();
                    if (result != default)
                    {
                        // Only the line-label row is reloaded. The message lets other listeners
                        // refresh their line labels.
                        MeasurementModeOptionSettings.MMO_Line_Label_Format = result;
                        ReloadSettings(_lineLabelType);

                        _messengerService.Publish(new MeasuringUnitsChangedMessage(this));
                    }
                }
            }
        }

        /// <summary>
        /// T selects the target setting, and a T not handled here does nothing. View and format
        /// changes reload every row because the EnabledFunc rules depend on them; a size change
        /// reloads only its own row.
        /// </summary>
        private void SetEnumValue<T>(Enum enumValue)
        {
            if (enumValue is null) return;

            if (typeof(T) == typeof(ImageViewType))
            {
                ConfigureImageSettings.SetViewType((ImageViewType)enumValue);
                ReloadSettings();
                return;
            }

            if (typeof(T) == typeof(ImageFormat))
            {
                ConfigureImageSettings.Format = (ImageFormat)enumValue;
                ReloadSettings();
                return;
            }

            if (typeof(T) == typeof(ImageSize))
            {
                ConfigureImageSettings.Size = (ImageSize)enumValue;
                ReloadSettings(_size);
                return;
            }
        }

        /// <summary>
        /// The command is created lazily on first access and then reused.
        /// </summary>
        public IMvxAsyncCommand MainButtonCommand => _mainButtonCommand ??= new MvxAsyncCommand(OnExport);

        private IMvxAsyncCommand _mainButtonCommand;

        private Task OnExport()
        {
            // With ImageFormat.None, nothing is published and no navigation happens.
            if (ConfigureImageSettings.Format == ImageFormat.None) return Task.CompletedTask;

            // Maps the image format to the export flag. Any format without its own arm falls back
            // to PNG.
            ExportFormat format = ConfigureImageSettings.Format switch
            {
                ImageFormat.PNG => ExportFormat.PNG,
                ImageFormat.JPG => ExportFormat.JPG,
                ImageFormat.SVG => ExportFormat.SVG,
                _ => ExportFormat.PNG
            };

            // Navigation returns to the Sender of the first parameter. It falls back to
            // MeasurementModeViewModel when the list is null or empty, or when that Sender is
            // null.
            Type popTo = Parameter.ExportParameters?.FirstOrDefault()?.Sender ?? typeof(MeasurementModeViewModel);
            // The message is published before the pop, carrying the chosen format and the original
            // parameters.
            _messengerService.Publish(new ExportStartMessage(this, new ExportFormatResult(format), Parameter.ExportParameters));

            return NavigationService.ChangePresentation(new MvxPopPresentationHint(popTo, true));
        }

        /// <summary>
        /// Each switch command flips its stored flag and reloads every row. The switch reads its
        /// value from the store, so the reload is what makes the new state visible.
        /// </summary>
        public IMvxCommand ShowLogoCommand => _showLogoCommand ??= new MvxCommand(OnShowLogoCommand);
        private IMvxCommand _showLogoCommand;
        
        private void OnShowLogoCommand()
        {
            ConfigureImageSettings.ShowLogo = !ConfigureImageSettings.ShowLogo;
            ReloadSettings();
        }

        public IMvxCommand KeepScaleCommand => _keepScaleCommand ??= new MvxCommand(OnKeepScaleCommand);
        private IMvxCommand _keepScaleCommand;
        
        private void OnKeepScaleCommand()
        {
            ConfigureImageSettings.KeepScale = !ConfigureImageSettings.KeepScale;
            ReloadSettings();
        }

        public IMvxCommand ShowLabelsCommand => _showLabelsCommand ??= new MvxCommand(OnShowLabelsCommand);
        private IMvxCommand _showLabelsCommand;

        private void OnShowLabelsCommand()
        {
            ConfigureImageSettings.ShowLabels = !ConfigureImageSettings.ShowLabels;
            ReloadSettings();
        }

        public IMvxCommand ShowBackgroundImageCommand => _showBackgroundImageCommand ??= new MvxCommand(OnShowBackgroundImageCommand);
        private IMvxCommand _showBackgroundImageCommand;
        
        private void OnShowBackgroundImageCommand()
        {
            ConfigureImageSettings.ShowBackgroundImage = !ConfigureImageSettings.ShowBackgroundImage;
            ReloadSettings();
        }
        #endregion
    }
}
