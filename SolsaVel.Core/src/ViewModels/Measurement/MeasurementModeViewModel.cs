/*
 * View model for the measurement mode screen, which shows a finished measurement result, starts
 * new measurements of each type and acts on what child screens return. It holds bindable state for
 * the title, the current result, the run, rise, gradient and angle texts, and flags that gate the
 * start commands. Start commands are created lazily and, except the one that opens the options
 * screen, can run only while CanStartMeasurement is true. Initialize runs a fixed sequence: mark
 * the screen active, hook up events, prepare the view model, run base initialization, then either
 * hand over to a pending import or transfer or recover from a crash. OnResultReturned sends each
 * returned result to one handler, chosen by which screen or service sent it.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using SolsaVel.Core.Audio;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Converters;
using SolsaVel.Core.DeepLink;
using SolsaVel.Core.DeepLink.Models;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Services.Models;
using SolsaVel.Core.Services.Models.Coach.FeedbackItems;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.SurfaceMesh;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Measurement.Models;
using SolsaVel.Core.ViewModels.Settings;
using SolsaVel.Core.Messages;
using SolsaVel.Core.RibbonState;
using SolsaVel.Core.ViewModels.Measurement.Layers;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolsaVel.Core.ViewModels.Measurement.SettingOut;
using BravaFen;
using SolsaVel.Core.RibbonState.Services;
using SolsaVel.Core.ViewModels.PointOfInterest;

#endregion

namespace SolsaVel.Core.ViewModels.Measurement
{
    public partial class MeasurementModeViewModel
        : BaseSkiaViewModel, ISkiaResultViewModel, IRibbonView, IRibbonViewModel, IRibbonFile, IRibbonEdit, IRibbonEditBasic, IRibbonLayers, IRibbonFloor
    {

        /// <summary>
        /// Static, so a single flag is shared by every instance of this view model; Initialize sets
        /// it to true.
        /// </summary>
        public static bool IsActive { get; set; }

        /// <summary>
        /// Dependencies taken by the constructor and kept for the view model's lifetime; six
        /// further services go straight to the base class.
        /// </summary>
        private readonly SolsaVel.Core.GarneRio.IMeasurementResultHandler _resultHandler;
        private readonly IMvxMessenger _messengerService;
        private readonly IFileService _fileService;
        private readonly IToastService _toastService;
        private readonly IAudioControlService _audioControlService;
        private readonly IExportService _exportService;
        private readonly IMeasurementOnBoardingService _measurementOnBoardingService;
        private readonly IBrowserService _browserService;
        private readonly ISupportSettingsService _supportSettingsService;
        private readonly ITransferService _transferService;
        private readonly IBluetoothService _bluetoothService;
        private readonly IAppStartupService _appStartupService;
        private readonly IRibbonFactory _ribbonFactory;
        private readonly IRibbonFileService _ribbonFileService;
        private readonly IRibbonLayersService _ribbonLayersService;
        private readonly IRibbonEditService _ribbonEditService;
        private readonly IRibbonViewService _ribbonViewService;
        private readonly IRibbonFloorService _ribbonFloorService;
        private readonly IPushNotificationService _pushNotificationService;
        private readonly ITargetInformationService _targetModeService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IAppVersionService _appVersionService;
        private readonly IDeepLinkService _deepLinkService;
        private readonly IUserAccountController _userAccountController;

        /// <summary>
        /// MvvmCross messenger subscriptions last only while their token is still referenced, so
        /// these fields keep each subscription alive.
        /// </summary>
        private MvxSubscriptionToken _onMeasurementUnitsChangedToken;
        private MvxSubscriptionToken _onMeasurementFontSizeChangedToken;
        private MvxSubscriptionToken _onMeasurementTipsChangedToken;
        private MvxSubscriptionToken _onBackgroundToggleToken;
        private MvxSubscriptionToken _onMeasurementLayersChangedToken;
        private MvxSubscriptionToken _onMeasurementSelectedLayerChangedToken;
        private MvxSubscriptionToken _onDeepLinkMessageToken;
        private MvxSubscriptionToken _onExportPDFLayersRebuildToken;

        // floor plan prototype handling
        private MvxSubscriptionToken _floorPlanToggleMessageToken;

        /// <summary>
        /// Converts a measurement mode enum value into its display title.
        /// </summary>
        private readonly MeasurementModeEnumToTitleConverter _modeConverter = new MeasurementModeEnumToTitleConverter();

        /// <summary>
        /// Returns true so this view model opts in to results returned from screens it opened;
        /// OnResultReturned below handles them.
        /// </summary>
        protected override bool DoesListenForReturnResults => true;

        /// <summary>
        /// Appends the current mode to the base name, so a base name "X" with mode Y is reported as
        /// "X/Y".
        /// </summary>
        protected override string ScreenName => base.ScreenName + "/" + Mode.ToString();

        private MeasurementLoadResult _mostRecentLoad;

        private DeepLinkQuery _deepLinkQuery;

        /// <summary>
        /// Always false here, which means HasMoreThanOneLayer depends only on the loaded result's
        /// layers.
        /// </summary>
        protected override bool InProgressMeasurement => false;

        /// <summary>
        /// App API mode is on exactly when a deep link query has been stored; AppApiName is null
        /// otherwise.
        /// </summary>
        public bool IsAppApiMode => _deepLinkQuery != null;

        public string AppApiName => _deepLinkQuery?.AppName;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }
        private string _title;

        public MeasurementResult CurrentSkiaResult
        {
            get => _currentSkiaResult;
            set => SetProperty(ref _currentSkiaResult, value);
        }

        private MeasurementResult _currentSkiaResult;

        public bool CanStartMeasurement
        {
            get => _canStartMeasurement;
            set => SetProperty(ref _canStartMeasurement, value);
        }
        /// <summary>
        /// Starts as true. It is the canExecute condition of the typed start commands, and the
        /// start-option and setting-out result handlers check it again.
        /// </summary>
        private bool _canStartMeasurement = true;

        public string EmptyResultsHintText
        {
            get => _emptyResultsHintText;
            set => SetProperty(ref _emptyResultsHintText, value);
        }
        private string _emptyResultsHintText;

        public bool NewMeasurementLoaded
        {
            get => _newMeasurementLoaded;
            set => SetProperty(ref _newMeasurementLoaded, value);
        }
        private bool _newMeasurementLoaded = false;

        public bool IsMeasurementInProgress
        {
            get => _isMeasurementInProgress;
            set => SetProperty(ref _isMeasurementInProgress, value);
        }
        private bool _isMeasurementInProgress = false;

        /// <summary>
        /// True once the current result has at least one layer. A null result or a null layer list
        /// makes the lifted comparison with 0 false, not an exception.
        /// </summary>
        public bool HasMoreThanOneLayer => !InProgressMeasurement && CurrentSkiaResult?.Layers?.Count > 0;

        /// <summary>
        /// Exposed as CanSave but backed by the _canOverwrite field.
        /// </summary>
        public bool CanSave
        {
            get => _canOverwrite;
            set => SetProperty(ref _canOverwrite, value);
        }
        private bool _canOverwrite = false;

        public Rectangle ExportBounds
        {
            get => _exportBounds;
            set => SetProperty(ref _exportBounds, value);
        }

        private Rectangle _exportBounds;

        private string _editModeHintText = string.Empty;

        /// <summary>
        /// Unlike the SetProperty-based properties, this setter raises PropertyChanged on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        public bool ImportInProgress
        {
            get
            {
                return _importInProgress;
            }
            set
            {
                _importInProgress = value;
                RaisePropertyChanged(nameof(ImportInProgress));
            }
        }
        private bool _importInProgress;

        public string RunText
        {
            get => _runText;
            set => SetProperty(ref _runText, value);
        }
        private string _runText;

        public string RiseText
        {
            get => _riseText;
            set => SetProperty(ref _riseText, value);
        }
        private string _riseText;

        public string GradientText
        {
            get => _gradientText;
            set => SetProperty(ref _gradientText, value);
        }
        private string _gradientText;

        public string AngleText
        {
            get => _angleText;
            set => SetProperty(ref _angleText, value);
        }
        private string _angleText;

        /// <summary>
        /// When the floor plan prototype toggle is off, the version service is never called and
        /// "N/A" is returned.
        /// </summary>
        public string FloorPlanVersion => FeatureToggle.FloorPlanPrototypeSupported ?
            _appVersionService.GetFloorplanVersionString() :
                                              "N/A";
        /// <summary>
        /// Null when no saved measurement is loaded or it has no DTO.
        /// </summary>
        public string CurrentMeasurementTitle => CurrentSavedMeasurement?.MeasurementDto?.Name;
        public bool DisplayResult => true;

        /// <summary>
        /// The view ribbon starts on the plan view type.
        /// </summary>
        private RibbonTypeEnum _toolbarViewRibbonType = RibbonTypeEnum.View_Plan;

        private IMvxAsyncCommand _startMeasurementCommand;
        private IMvxAsyncCommand _startTargetMeasurementCommand;
        private IMvxAsyncCommand _startAnglesMeasurementCommand;
        private IMvxAsyncCommand _startDistanceMeasurementCommand;
        private IMvxAsyncCommand _startOpenShapeMeasurementCommand;
        private IMvxAsyncCommand _startCloseShapeMeasurementCommand;
        private IMvxAsyncCommand _startFloorPlanMeasurementCommand;
        private IMvxAsyncCommand _showSettingsCommand;
        private IMvxAsyncCommand _showHelpCommand;
        private IMvxCommand _returnAppApiCommand;
        private IMvxCommand<IFeedbackItem> _bravodexCoachViewCommand;
        private IMvxAsyncCommand _errorLabelTappedCommand;
        private MvxInteraction _showScreenGuideInteraction;

        /// <summary>
        /// Each command is built on first access and cached in its backing field. This one has no
        /// canExecute condition and only opens the measurement options.
        /// </summary>
        public IMvxAsyncCommand StartMeasurementCommand => _startMeasurementCommand ?? (_startMeasurementCommand = new MvxAsyncCommand(ShowMeasurementOptions));
        /// <summary>
        /// Starts the setting-out CSV import flow, not a measurement. The target measurement begins
        /// later, in OnSettingOutModeReturn, once targets come back.
        /// </summary>
        public IMvxAsyncCommand StartTargetMeasurementCommand => _startTargetMeasurementCommand ??= new MvxAsyncCommand(StartSettingOutCSVImport, () => CanStartMeasurement);
        public IMvxAsyncCommand StartAnglesMeasurementCommand => _startAnglesMeasurementCommand ??= new MvxAsyncCommand(StartAngleMeasurement, () => CanStartMeasurement);
        public IMvxAsyncCommand StartDistanceMeasurementCommand => _startDistanceMeasurementCommand ??= new MvxAsyncCommand(StartPointToPointMeasurement, () => CanStartMeasurement);
        /// <summary>
        /// Open shapes turn auto-complete off, closed shapes turn it on, and floor plans turn it
        /// off. Each writes the static option before starting the measurement, and the value stays
        /// as last written for later code.
        /// </summary>
        public IMvxAsyncCommand StartOpenShapeMeasurementCommand => _startOpenShapeMeasurementCommand ??= new MvxAsyncCommand(
                async () =>
                    {
                        MeasurementModeOptionSettings.MMO_Auto_Complete_Enabled = false;
                        await StartMeasurement(MeasurementType.OpenShape);
                    },
                    () => CanStartMeasurement);
        public IMvxAsyncCommand StartCloseShapeMeasurementCommand => _startCloseShapeMeasurementCommand ??= new MvxAsyncCommand(
                async () =>
                    {
                        MeasurementModeOptionSettings.MMO_Auto_Complete_Enabled = true;
                        await StartMeasurement(MeasurementType.ClosedShape);
                    },
                    () => CanStartMeasurement);
        public IMvxAsyncCommand StartFloorPlanMeasurementCommand => _startFloorPlanMeasurementCommand ??= new MvxAsyncCommand(
                async () =>
                      {
                          MeasurementModeOptionSettings.MMO_Auto_Complete_Enabled = false;
                          await StartMeasurement(MeasurementType.FloorPlan);
                      }
                      , () => CanStartMeasurement);
        public IMvxAsyncCommand ShowSettingsCommand => _showSettingsCommand ?? (_showSettingsCommand = new MvxAsyncCommand(ShowSettings));
        public IMvxAsyncCommand ShowHelpCommand => _showHelpCommand ?? (_showHelpCommand = new MvxAsyncCommand(OnShowHelp));
        /// <summary>
        /// Declared as IMvxCommand but built as an MvxAsyncCommand, which also implements that
        /// interface.
        /// </summary>
        public IMvxCommand ReturnAppApiCommand => _returnAppApiCommand ?? (_returnAppApiCommand = new MvxAsyncCommand(OnFinishDeepLinkMeasurement));
        public IMvxCommand<IFeedbackItem> BravodexCoachViewCommand => _bravodexCoachViewCommand ??= new MvxAsyncCommand<IFeedbackItem>(OnBravodexCoachViewCommand);
        /// <summary>
        /// Tapping the error label runs the rate-measurement page handler.
        /// </summary>
        public IMvxAsyncCommand ErrorLabelTappedCommand => _errorLabelTappedCommand ?? (_errorLabelTappedCommand = new MvxAsyncCommand(OnViewRateMeasurementPageCommandPressed));
        public MvxInteraction ShowScreenGuideInteraction => _showScreenGuideInteraction ??= new MvxInteraction();

        public MeasurementEntry CurrentSavedMeasurement { get; set; }
        public ViewInformation CurrentSavedViewInformation { get; set; }

        private IMvxCommand _editModeCancelCommand;
        private IMvxCommand _editModeConfirmCommand;
        private IMvxCommand _editModeSplitMergePathCommand;
        private IMvxCommand _editModeChangePathCommand;
        private IMvxCommand _editModeResetPathsCommand;
        private IMvxCommand _setStartPointFromPathsMode;

        /// <summary>
        /// A surface model created in normal render mode and held by this view model.
        /// </summary>
        private SurfaceModel _surfaceModelControl = new SurfaceModel(SurfaceModel.RenderMode.Normal);
        private IMvxAsyncCommand _fullScreenCommand;
        private IRibbon _ribbon;
        private bool _isShowingVolume;
        private float _currentSurfaceVolume;
        private float _currentSurfaceArea;

        /// <summary>
        /// Only stores dependencies and does no other work; loading and recovery happen in
        /// Initialize.
        /// </summary>
        public MeasurementModeViewModel(
            IMvxMessenger messengerService
            , IMeasurementResultHandler resultHandler
            , IDeviceInfoService deviceInfoService
            , ISkiaMeasurementController skiaMeasurementController
            , IFileService fileService
            , IToastService toastService
            , IAudioControlService audioControlService
            , IMvxNavigationService navigationService
            , IMeasurementOnBoardingService measurementOnBoardingService
            , IBrowserService browserService
            , IDialogService dialogService
            , IExportService exportService
            , ISupportSettingsService supportSettingsService
            , ITransferService transferService
            , IAppStartupService appStartupService
            , IBluetoothService bluetoothService
            , ISaveStateService saveStateService
            , ICoachService coachService
            , IRibbonFactory ribbonFactory
            , IRibbonFileService ribbonFileService
            , IRibbonLayersService ribbonLayersService
            , IRibbonEditService ribbonEditService
            , IRibbonViewService ribbonViewService
            , IRibbonFloorService ribbonFloorService
            , IPushNotificationService pushNotificationService
            , ITargetInformationService targetModeService
            , IAnalyticsService analyticsService
            , IUserAccountController userAccountController
            , IAppVersionService appVersionService
            , IDeepLinkService deepLinkService
            )
            : base(deviceInfoService
                  , skiaMeasurementController
                  , dialogService
                  , saveStateService
                  , coachService
                  , navigationService)
        {
            _resultHandler = resultHandler;
            _messengerService = messengerService;
            _fileService = fileService;
            _toastService = toastService;
            _audioControlService = audioControlService;
            _exportService = exportService;
            _measurementOnBoardingService = measurementOnBoardingService;
            _browserService = browserService;
            _supportSettingsService = supportSettingsService;
            _transferService = transferService;
            _bluetoothService = bluetoothService;
            _appStartupService = appStartupService;
            _ribbonFactory = ribbonFactory;
            _ribbonFileService = ribbonFileService;
            _ribbonLayersService = ribbonLayersService;
            _ribbonEditService = ribbonEditService;
            _ribbonViewService = ribbonViewService;
            _ribbonFloorService = ribbonFloorService;
            _pushNotificationService = pushNotificationService;
            _targetModeService = targetModeService;
            _analyticsService = analyticsService;
            _userAccountController = userAccountController;
            _appVersionService = appVersionService;
            _deepLinkService = deepLinkService;
        }

        public override async Task Initialize()
        {
            // Set first so the flag is already true while the rest of initialization runs.
            IsActive = true;
            // Events are hooked up here and again in ViewCreated, both before base initialization
            // runs.
            HookupEvents();
            PrepareViewModel();

            await base.Initialize();

            // A pending import or transfer takes priority. Crash-recovery state is cleared first
            // so the unsaved crashed measurement is not restored over the incoming data. Otherwise
            // crash recovery is attempted.
            if (_transferService.PendingImport || _transferService.PendingTransfer)
            {
                // do not recover current crashed non-saved measurement, import/transfer event will be taking over
                ClearCrashRecovery();
                await _transferService.HandlePending();
            }
            else
            {
                await RecoverFromCrashIfNeeded();
            }

            // Runs after either branch, once any pending work or recovery has finished.
            await _fileService.MoveOrphanedMeasurementsToDefault();

            // The push notification permission request comes last, after all loading work.
            await _pushNotificationService.RequestPermission();
        }

        protected override async Task OnResultReturned(ViewModelResultMessage message)
        {
            // The base handler always runs first. After it, each check below handles one sender
            // and returns, so only the first match runs, and messages from any other sender get no
            // further handling.
            await base.OnResultReturned(message);

            // A result from the export service calls the PDF layers rebuild handler with no
            // message, then clears the busy flag.
            if (message.IsFromService<IExportService>())
            {
                OnExportPDFLayersRebuiltMessage(null);
                IsBusy = false;
                return;
            }

            if (message.IsFrom<MeasurementFoldersViewModel>())
            {
                await OnMeasurementFoldersReturn(message);
                return;
            }

            if (message.IsFrom<MeasurementHelpViewModel>())
            {
                // The ribbon is closed before the help screen's result is processed.
                Ribbon?.Close();
                await OnHelpViewModelReturn(message);
                return;
            }

            if (message.IsFrom<BackgroundEditViewModel>())
            {
                ProcessBackgroundEditViewModelResult(message);
                return;
            }

            if (message.IsFrom<MeasurementCrossSectionViewModel>())
            {
                await OnCrossSectionViewModelReturn();
                return;
            }

            if (message.IsFrom<SaveMeasurementViewModel>())
            {
                OnMeasurementSaveReturn(message);
                return;
            }

            if (message.IsFrom<MeasurementStartPathViewModel>())
            {
                await OnEditPathsViewModelReturn(message);
                return;
            }

            if (message.IsFrom<MeasurementLayersViewModel>())
            {
                await OnLayersViewModelReturn(message);
                return;
            }

            if (message.IsFrom<SaveTypeViewModel>())
            {
                await OnMeasurementSaveTypeEvent(message);
                return;
            }

            if (message.IsFrom<MeasurementFloorPlanFeatureSelectionViewModel>())
            {
                OnMeasurementFloorPlanFeatureSelectionReturn(message);
                return;
            }

            if (message.IsFrom<MeasurementStartOptionsViewModel>())
            {
                await OnMeasurementStartOptionReturn(message);
                return;
            }

            // Both setting-out screens return a target list and share a single handler.
            if (message.IsFrom<SettingOutIntroViewModel>() || message.IsFrom<SettingOutDataImportedViewModel>())
            {
                await OnSettingOutModeReturn(message);
                return;
            }
        }

        /// <summary>
        /// Maps the option chosen on the start options screen to the matching start command. For
        /// example, ClosedShape runs StartCloseShapeMeasurementCommand, which turns auto-complete
        /// on before starting.
        /// </summary>
        private async Task OnMeasurementStartOptionReturn(ViewModelResultMessage message)
        {
            var measurementOption = message.GetResult<MeasurementType?>(true);
            // No chosen option, for example when the options screen was dismissed, leaves
            // everything unchanged.
            if (!measurementOption.HasValue)
                return;

            // Checked again because the start flag can change while the options screen is open.
            if (!CanStartMeasurement)
                return;

            // Any measurement type not listed below does nothing.
            switch (measurementOption)
            {
                case MeasurementType.ClosedShape:
                    await StartCloseShapeMeasurementCommand.ExecuteAsync();
                    break;

                case MeasurementType.OpenShape:
                    await StartOpenShapeMeasurementCommand.ExecuteAsync();
                    break;

                case MeasurementType.Target:
                    await StartTargetMeasurementCommand.ExecuteAsync();
                    break;

                case MeasurementType.PointToPoint:
                    await StartDistanceMeasurementCommand.ExecuteAsync();
                    break;

                case MeasurementType.Angle:
                    await StartAnglesMeasurementCommand.ExecuteAsync();
                    break;

                case MeasurementType.FloorPlan:
                    await StartFloorPlanMeasurementCommand.ExecuteAsync();
                    break;
            }
        }

        private async Task OnSettingOutModeReturn(ViewModelResultMessage message)
        {
            // Null or empty target lists end here without starting anything.
            var targets = message.GetResult<List<Target>>(true);
            if (targets == null || !targets.Any())
                return;

            if (!CanStartMeasurement)
                return;

            // Target status is set before the measurement starts. StartMeasurement is called
            // directly because the target command would reopen the CSV import.
            _targetModeService.SetTargetStatus(targets);
            await StartMeasurement(MeasurementType.Target);
        }

        protected override async Task OnPointOfInterestReturn(PointOfInterestResultAndParam result)
        {
            await base.OnPointOfInterestReturn(result);

            // Ribbon items are refreshed only when a result came back and its point-of-interest
            // name differs from _originalPOI.
            if (result != null && result.POIName != _originalPOI)
                RefreshRibbonItems();
        }

        public override bool CanSetUserTag()
        {
            // Looks first at the main result, then at each layer, and returns true at the first
            // result that accepts a user tag on the selected point.
            try
            {
                // A SelectedPoint of -1 means nothing is selected.
                if (SelectedPoint == -1)
                    return false;

                var selectedPoint = GetSelectedPoint();
                if (selectedPoint == null)
                    return false;

                if (CurrentSkiaResult?.Result?.CanSetUserTag(selectedPoint) == true)
                    return true;

                // A null layer list is treated as empty, and null layers or layer results are
                // skipped by the null-conditional checks.
                var layers = CurrentSkiaResult?.Layers ?? new List<MeasurementResultLayer>();
                foreach (var layer in layers)
                {
                    if (layer?.Result?.CanSetUserTag(selectedPoint) == true)
                        return true;
                }

                return false;
            } catch (Exception ex)
            {
                Logger.Singleton.Error(nameof(MeasurementModeViewModel), $"Error checking can set poi label - {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
                return false;
            }
        }

        public override void ViewCreated()
        {
            base.ViewCreated();
            // HookupEvents is called again once the view exists, in addition to the call in
            // Initialize.
            HookupEvents();
        }
    }
}
