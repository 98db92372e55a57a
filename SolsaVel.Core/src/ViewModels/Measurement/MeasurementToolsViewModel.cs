/*
 * Builds and runs the tools menu shown over a measurement layer. Initialize reads the selected
 * layer's state and the stored option settings, then fills Tools with command rows, a square-up
 * strength slider and two auto toggles, each enabled by its Can* predicate. Most commands change
 * the layer's Result by adding or removing tool objects, call RebuildParameterResult to recompute
 * points, the mode-specific result and warnings, and then close with a ToolsResult. Square-up
 * strength works differently: slider moves only record SquareUpStrength and SquareUpHasChanged,
 * and the tool itself is added, updated or removed in Close. The layer, point and edge selection
 * is read from and written to the navigation parameter.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Factories;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Dialogs;
using SolsaVel.Core.ViewModels.Settings.Items;
using BravaFen;

namespace SolsaVel.Core.ViewModels.Measurement
{
    /// <summary>
    /// Receives the measurement as its navigation parameter and returns a ToolsResult to the caller
    /// when it closes.
    /// </summary>
    public class MeasurementToolsViewModel : BaseViewModel<MeasurementResult, ToolsResult>
    {
        private readonly IBrowserService _browserService;
        private readonly IMeasurementResultHandler _resultHandler;
        private readonly ISettingsFactory _settingsFactory;
        private readonly IDeviceInfoService _deviceInfoService;
        private readonly IDialogService _dialogService;
        
        private string _title;
        private MvxObservableCollection<BaseSettingsItem> _tools = new MvxObservableCollection<BaseSettingsItem>();
        /// <summary>
        /// Command fields start null and are created on first access by the matching public
        /// properties, so each command is built only once.
        /// </summary>
        private IMvxAsyncCommand _extrapolateCommand;
        private IMvxAsyncCommand _completeCommand;
        private IMvxAsyncCommand _squareUpCommand;
        private IMvxCommand _squareUpStrengthCommand;
        private IMvxCommand _autoSquareUpCommand;
        private IMvxAsyncCommand _autoIgnoreCommand;
        private IMvxAsyncCommand _autoAutoIgnoreCommand;
        private IMvxAsyncCommand _toggleWarningsCommand;
        private IMvxAsyncCommand _toggleShowModulesCommand;
        private IMvxAsyncCommand _resetCommand;
        private IMvxAsyncCommand _helpCommand;
        private IMvxAsyncCommand _setStartPointCommand; 

        protected override bool CloseOnRestoreFromProcessDeath => true;

        /// <summary>
        /// The same key is given to CreateAuto when the row is built and is used again to find that
        /// row in Tools, so the two uses must match.
        /// </summary>
        private string AutoSquareUpKey => "AutoSquareUpKey";

        /// <summary>
        /// Used to create the auto-ignore toggle row and to find it again in OnAutoAutoIgnore.
        /// </summary>
        private string AutoAutoIgnoreKey => "AutoAutoIgnoreKey";

        /// <summary>
        /// Returns -1 when there is no parameter, and writes are dropped in that case. Values above
        /// 0 are a 1-based index into Parameter.Layers; see Layer.
        /// </summary>
        protected int SelectedLayer
        {
            get => Parameter?.SelectedLayer ?? -1;
            set
            {
                if (Parameter != null)
                {
                    Parameter.SelectedLayer = value;
                }
            }
        }

        /// <summary>
        /// Index into the selected layer's full Points list, or -1 for no selection.
        /// </summary>
        protected int SelectedPoint
        {
            get => Parameter?.SelectedPoint ?? -1;
            set
            {
                if (Parameter != null)
                {
                    Parameter.SelectedPoint = value;
                }
            }
        }

        /// <summary>
        /// Edge n runs from point n-1 to point n; -1 means no edge is selected.
        /// </summary>
        protected int SelectedEdge
        {
            get => Parameter?.SelectedEdge ?? -1;
            set
            {
                if (Parameter != null)
                {
                    Parameter.SelectedEdge = value;
                }
            }
        }

        public MvxObservableCollection<BaseSettingsItem> Tools
        {
            get => _tools;
            set => SetProperty(ref _tools, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// Slider position from 0 to 3, used as an index into GetSquareUpStrengths; 0 is the Off
        /// choice and means no square-up angle.
        /// </summary>
        public int SquareUpStrength { get; set; }

        /// <summary>
        /// SelectedLayer 2 gives Layers[1]. A value of 0 or -1 falls back to the parameter itself,
        /// which serves as a layer.
        /// </summary>
        public MeasurementResultLayer Layer => SelectedLayer > 0 && Parameter?.Layers?.Count != 0 ? Parameter.Layers[SelectedLayer - 1] : Parameter;

        /// <summary>
        /// Needs a measurement that is not in progress, at least three default points (a count
        /// above 2), the result's own CanCompleteOrUndo flag, and a mode that is not circle arc,
        /// gradient, angle or distance.
        /// </summary>
        public bool CanCompleteOrUndo
        {
            get
            {
                return Parameter?.InProgress == false && Layer?.Result?.Points?.Count(x => x.IsDefaultPoint()) > 2 && Layer?.Result?.CanCompleteOrUndo == true && !BravodexModesHelper.IsCircleArcMode(Layer.Mode) && !BravodexModesHelper.IsGradientMode(Layer.Mode) && !BravodexModesHelper.IsAngleMode(Layer.Mode) && !BravodexModesHelper.IsDistanceMode(Layer.Mode);
            }
        }

        /// <summary>
        /// Same mode exclusions and in-progress check as completion, but with no minimum point
        /// count.
        /// </summary>
        public bool CanSquareUp
        {
            get
            {
                return Parameter?.InProgress == false && Layer?.Result != null && !BravodexModesHelper.IsCircleArcMode(Layer.Mode) && !BravodexModesHelper.IsGradientMode(Layer.Mode) && !BravodexModesHelper.IsAngleMode(Layer.Mode) && !BravodexModesHelper.IsDistanceMode(Layer.Mode);
            }
        }

        /// <summary>
        /// Counts every point rather than only default points, and does not check whether the
        /// measurement is in progress.
        /// </summary>
        public bool CanAutoIgnorePointsOrUndo
        {
            get
            {
                return Layer?.Result?.Points?.Count > 2 && !BravodexModesHelper.IsGradientMode(Layer.Mode) && !BravodexModesHelper.IsCircleArcMode(Layer.Mode) && !BravodexModesHelper.IsAngleMode(Layer.Mode) && !BravodexModesHelper.IsDistanceMode(Layer.Mode);
            }
        }

        public bool CanToggleWarnings
        {
            get
            {
                return Parameter?.InProgress == false && Layer?.Result != null;
            }
        }

        /// <summary>
        /// The reverse of the other tools: this one is offered only in distance mode.
        /// </summary>
        public bool CanToggleShowModules
        {
            get
            {
                return Layer?.Result != null && BravodexModesHelper.IsDistanceMode(Layer.Mode);
            }
        }

        public bool CanReset
        {
            get
            {
                return Layer?.Result != null;
            }
        }

        /// <summary>
        /// True when a corner can be added at the selected edge, or when the selected point is
        /// already extrapolated and can be removed. Circle arc, gradient, angle and distance modes
        /// are excluded.
        /// </summary>
        public bool CanExtrapolateCornerOrUndo => Layer?.Result != null && !BravodexModesHelper.IsCircleArcMode(Layer.Mode) && !BravodexModesHelper.IsGradientMode(Layer.Mode) && !BravodexModesHelper.IsAngleMode(Layer.Mode) && !BravodexModesHelper.IsDistanceMode(Layer.Mode) && (EdgeCanBeExtrapolated() || GetSelectedPoint()?.IsExtrapolated == true);

        /// <summary>
        /// Offered only in the layer-and-paths mode and when the measurement is not in progress.
        /// </summary>
        public bool CanSetStartPoint => Parameter?.InProgress == false && Layer?.Result != null && BravodexModesHelper.IsLayerAndPathsMode(Layer.Mode);

        /// <summary>
        /// Set by OnSquareUpStrength. Close applies the square-up change only when this is true, so
        /// strength changes that never touch the slider are not applied.
        /// </summary>
        public bool SquareUpHasChanged { get; set; }

        /// <summary>
        /// Each command is lazily created and cached, so bindings always receive the same instance.
        /// </summary>
        public IMvxAsyncCommand ExtrapolateCommand => _extrapolateCommand ?? (_extrapolateCommand = new MvxAsyncCommand(OnExtrapolateCorner));

        public IMvxAsyncCommand CompleteCommand => _completeCommand ?? (_completeCommand = new MvxAsyncCommand(OnComplete));

        public IMvxAsyncCommand SquareUpCommand => _squareUpCommand ?? (_squareUpCommand = new MvxAsyncCommand(OnSquareUp));

        public IMvxCommand SquareUpStrengthCommand => _squareUpStrengthCommand ?? (_squareUpStrengthCommand = new MvxCommand(OnSquareUpStrength));

        public IMvxCommand AutoSquareUpCommand => _autoSquareUpCommand ?? (_autoSquareUpCommand = new MvxCommand(OnAutoSquareUpStrength));

        public IMvxAsyncCommand AutoIgnoreCommand => _autoIgnoreCommand ?? (_autoIgnoreCommand = new MvxAsyncCommand(OnAutoIgnore));

        public IMvxAsyncCommand AutoAutoIgnoreCommand => _autoAutoIgnoreCommand ?? (_autoAutoIgnoreCommand = new MvxAsyncCommand(OnAutoAutoIgnore));

        public IMvxAsyncCommand ToggleWarningsCommand => _toggleWarningsCommand ?? (_toggleWarningsCommand = new MvxAsyncCommand(OnToggleWarnings));

        public IMvxAsyncCommand ToggleShowModulesCommand => _toggleShowModulesCommand ?? (_toggleShowModulesCommand = new MvxAsyncCommand(OnToggleShowModules));

        public IMvxAsyncCommand ResetCommand => _resetCommand ?? (_resetCommand = new MvxAsyncCommand(OnReset));
        
        public IMvxAsyncCommand HelpCommand => _helpCommand ?? (_helpCommand = new MvxAsyncCommand(OnHelp));

        public IMvxAsyncCommand SetStartPointCommand => _setStartPointCommand ?? (_setStartPointCommand = new MvxAsyncCommand(OnSetStartPoint)); 

        public MeasurementToolsViewModel(ISettingsFactory settingsFactory, IMeasurementResultHandler resultHandler, IBrowserService browserService, IDeviceInfoService deviceInfoService, IDialogService dialogService, IMvxNavigationService navigationService) : base(navigationService)
        {
            _browserService = browserService;
            _resultHandler = resultHandler;
            _settingsFactory = settingsFactory;
            _deviceInfoService = deviceInfoService;
            _dialogService = dialogService;
        }

        /// <summary>
        /// Rebuilds Tools from scratch on each call. The slider must stay the only
        /// SettingsItemSlider, because the square-up handlers find it as the first one in the list.
        /// </summary>
        public override Task Initialize()
        {
            Tools.Clear();
            Title = Strings.Localisation.tools_tools;

            // Turns an existing tool's angle back into a slider position. For example, an angle of
            // 7 matches the first threshold at or above it, which is 10 at index 2, the Medium
            // choice.
            if (MeasurementHasTool<BravodexSquareUpTool>())
            {
                SquareUpStrength = GetSquareUpStrengthFromAngle(Layer?.Result?.GetSquareUpAngle() ?? 0);
            }

            // The auto toggle starts on when the slider matches the stored auto setting. That is
            // either position 0 with auto square disabled, or auto enabled with a position one
            // above the 0-based global strength. For example, a global strength of 1 with auto
            // enabled and position 2 gives on.
            var autoSquare = false;

            if (SquareUpStrength == 0 && !MeasurementModeOptionSettings.MMO_Auto_Square_Enabled)
            {
                autoSquare = true;
            }
            else if (SquareUpStrength == MeasurementModeOptionSettings.MMO_Global_Square_Strength + 1 && MeasurementModeOptionSettings.MMO_Auto_Square_Enabled)
            {
                autoSquare = true;
            }

            // The complete row becomes an undo row when a complete tool is already on the layer.
            // OnComplete makes the same check.
            var completeTitle = (MeasurementHasTool<BravodexCompleteTool>() ? Localisation.Tools_Title_Complete_Undo : Localisation.Tools_Title_Complete);
            var completeSubtitle = (MeasurementHasTool<BravodexCompleteTool>() ? Localisation.Tools_Subtitle_Complete_Undo : Localisation.Tools_Subtitle_Complete);
            var squareUpTitle = Localisation.tools_squareup;
            var squareUpSubtitle = Localisation.Tools_Subtitle_Square_Up;
            var squareUpStrengthTitle = Localisation.Tools_Title_Square_Up_Strength;
            var squareUpStrengthSubtitle = Localisation.Tools_Subtitle_Square_Up_Strength;
            // The four choices line up by index with the thresholds 0, 5, 10 and 15 in
            // GetSquareUpStrengths.
            var squareUpChoices = new[] { Localisation.Tools_Square_Up_Off, Localisation.Tools_Square_Up_Low, Localisation.Tools_Square_Up_Medium, Localisation.Tools_Square_Up_High };
            var ignoreTitle = Localisation.tools_autoignore;
            var ignoreSubtitle = Localisation.Tools_Subtitle_Auto_Ignore;
            var resetTitle = Localisation.tools_reset;
            var resetSubtitle = Localisation.Tools_Subtitle_Reset_All;
            // If the selected point is already extrapolated, the row is titled as an undo.
            // OnExtrapolateCorner then removes the tool instead of adding one.
            var isExtrapolated = GetSelectedPoint()?.IsExtrapolated ?? false;
            var extrapolateTitle = isExtrapolated ? Localisation.tools_extrap2 : Localisation.tools_extrap1;
            var extrapolateSubtitle = isExtrapolated ? Localisation.Tools_Subtitle_Extrapolate_Corner_Undo : Localisation.Tools_Subtitle_Extrapolate_Corner;

            var showWarningsOn = MeasurementModeOptionSettings.ShowWarnings;

            var showWarningsTitle = showWarningsOn ? Localisation.Tools_Title_HideWarnings : Localisation.Tools_Title_ShowWarnings;
            var showWarningsSubtitle = showWarningsOn ? Localisation.Tools_Subtitle_HideWarnings : Localisation.Tools_Subtitle_ShowWarnings;

            var showModulesOn = AppDeviceSettings.ShowModulesInMeasurements;

            var showModulesTitle = showModulesOn ? Localisation.Tools_Title_HideModules : Localisation.Tools_Title_ShowModules;
            var showModulesSubtitle = showModulesOn ? Localisation.Tools_Subtitle_HideModules : Localisation.Tools_Subtitle_ShowModules;

            var setStartPointTitle = Localisation.Tools_Title_Set_Start_Point;
            var setStartPointSubtitle = Localisation.Tools_Subtitle_Set_Start_Point;

            // Each row's enabled state is the Can* value at this moment. It is not re-evaluated
            // later here, because most commands close the screen.
            Tools.Add(_settingsFactory.CreateCommand(SettingsPosition.TopBottomFull, extrapolateTitle, extrapolateSubtitle, ExtrapolateCommand, CanExtrapolateCornerOrUndo));

            Tools.Add(_settingsFactory.CreateSeparator());

            Tools.Add(_settingsFactory.CreateCommand(SettingsPosition.TopFull | SettingsPosition.BottomHalf, completeTitle, completeSubtitle, CompleteCommand, CanCompleteOrUndo));

            Tools.Add(_settingsFactory.CreateCommand(SettingsPosition.None, squareUpTitle, squareUpSubtitle, SquareUpCommand, CanSquareUp));

            // The slider starts at SquareUpStrength, which stays 0 unless a square-up tool already
            // exists on the layer.
            Tools.Add(_settingsFactory.CreateSlider(SettingsPosition.None, squareUpStrengthTitle, squareUpStrengthSubtitle, squareUpChoices, SquareUpStrengthCommand, SquareUpStrength, CanSquareUp));

            Tools.Add(_settingsFactory.CreateAuto(SettingsPosition.BottomHalf, AutoSquareUpKey, AutoSquareUpCommand, autoSquare, CanSquareUp));

            Tools.Add(_settingsFactory.CreateCommand(SettingsPosition.None, ignoreTitle, ignoreSubtitle, AutoIgnoreCommand, CanAutoIgnorePointsOrUndo));

            Tools.Add(_settingsFactory.CreateAuto(SettingsPosition.BottomHalf, AutoAutoIgnoreKey, AutoAutoIgnoreCommand, MeasurementModeOptionSettings.MMO_Auto_Ignore_Enabled, CanAutoIgnorePointsOrUndo));

            Tools.Add(_settingsFactory.CreateCommand(SettingsPosition.BottomHalf, setStartPointTitle, setStartPointSubtitle, SetStartPointCommand, CanSetStartPoint));

            Tools.Add(_settingsFactory.CreateCommand(SettingsPosition.BottomHalf, showWarningsTitle, showWarningsSubtitle, ToggleWarningsCommand, CanToggleWarnings));

            Tools.Add(_settingsFactory.CreateCommand(SettingsPosition.BottomHalf, showModulesTitle, showModulesSubtitle, ToggleShowModulesCommand, CanToggleShowModules));

            Tools.Add(_settingsFactory.CreateCommand(SettingsPosition.BottomFull, resetTitle, resetSubtitle, ResetCommand, CanReset));

            Tools.Add(_settingsFactory.CreateSeparator());

            RaisePropertyChanged(() => Tools);

            return base.Initialize();
        }

        /// <summary>
        /// Applies a pending square-up change before closing. Strength 0 with an existing tool
        /// removes it. Strength above 0 updates the existing tool's angle or adds a new tool.
        /// Strength 0 with no tool changes nothing, but the layer is still rebuilt.
        /// </summary>
        protected override Task Close()
        {
            if (SquareUpHasChanged)
            {
                var hasTool = MeasurementHasTool<BravodexSquareUpTool>();

                if (SquareUpStrength == 0 && hasTool)
                {
                    Logger.Singleton.Info(nameof(MeasurementToolsViewModel), $"Removing Square Up Tool from Layer '{Layer?.Name}'");
                    Layer?.Result?.RemoveToolsOfType(typeof(BravodexSquareUpTool));
                    Logger.Singleton.Info(nameof(MeasurementToolsViewModel), $"Removed Square Up Tool from Layer '{Layer?.Name}'");
                }
                else if (SquareUpStrength > 0)
                {
                    // Maps the slider position to degrees, for example position 3 to 15.
                    var angle = GetSquareUpAngle();

                    if (hasTool)
                    {
                        Logger.Singleton.Info(nameof(MeasurementToolsViewModel), $"Updating Square Up Tool to angle {angle} for Layer '{Layer?.Name}'");
                        Layer?.Result?.UpdateSquareUpToAngle(angle);
                        Logger.Singleton.Info(nameof(MeasurementToolsViewModel), $"Updated Square Up Tool to angle {angle} for Layer '{Layer?.Name}'");
                    }
                    else
                    {
                        Logger.Singleton.Info(nameof(MeasurementToolsViewModel), $"Adding Square Up Tool with angle {angle} for Layer '{Layer?.Name}'");
                        Layer?.Result?.AddTool(new BravodexSquareUpTool(angle));
                        Logger.Singleton.Info(nameof(MeasurementToolsViewModel), $"Added Square Up Tool with angle {angle} for Layer '{Layer?.Name}'");
                    }
                }

                RebuildParameterResult();

                // Sets the same result that the editing commands return, so closing through the
                // base class reports the change.
                Result = new ToolsResult(true, false);
            }

            return base.Close();
        }

        /// <summary>
        /// The edge must lie strictly between 1 and the default-point count minus 1. With 6 default
        /// points, only edges 2, 3 and 4 qualify.
        /// </summary>
        private bool EdgeCanBeExtrapolated()
        {
            if (Layer != null && SelectedEdge > 1 && SelectedEdge < (Layer?.Result?.Points?.Count(x => x.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default) - 1))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when there is no selection, no layer, or an index outside the Points list.
        /// For example, SelectedPoint 5 with 5 points gives null.
        /// </summary>
        private BravodexPoint GetSelectedPoint()
        {
            if (SelectedLayer == -1 || SelectedPoint == -1 || Layer == null)
            {
                return null;
            }

            if (SelectedPoint >= 0 && SelectedPoint < Layer?.Result?.Points?.Count)
            {
                return Layer.Result.Points[SelectedPoint];
            }

            return null;
        }

        /// <summary>
        /// True only for points whose type is Default or IgnorePoint; false when nothing is
        /// selected.
        /// </summary>
        private bool IsCurrentPointADefaultOrIgnorePoint()
        {
            var selectedPoint = GetSelectedPoint();

            return selectedPoint != null && (selectedPoint.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.Default || selectedPoint.BravodexPointType == BravodexPoint.BravodexPointTypeEnum.IgnorePoint);
        }

        /// <summary>
        /// Passes the check to the layer result; false when no point is selected or the result is
        /// missing.
        /// </summary>
        private bool IsCurrentPointAPathStartFinishPoint()
        {
            var selectedPoint = GetSelectedPoint();

            if (selectedPoint != null)
            {
                return Layer?.Result?.IsPointAPathStartFinishPoint(selectedPoint) == true;
            }

            return false;
        }

        /// <summary>
        /// Uses the first path that contains the point. It returns false, not true, when no path
        /// contains the point.
        /// </summary>
        private bool IsSelectedPointOnANullPath()
        {
            var selectedPoint = GetSelectedPoint();

            if (selectedPoint != null)
            {
                var path = Layer?.Result?.Paths?.FirstOrDefault(x => x.ContainsPoint(selectedPoint));

                if (path == null)
                {
                    return false;
                }

                return path.PathType == BravodexPath.BravodexPathType.Null;
            }

            return false;
        }

        /// <summary>
        /// False when the layer or its result is null, so callers do not need their own null
        /// checks.
        /// </summary>
        private bool MeasurementHasTool<T>()
        {
            return Layer?.Result?.HasToolOfType(typeof(T)) == true;
        }

        /// <summary>
        /// Re-checks the Can* predicate because the command can still run when the row's enabled
        /// state is stale. If neither branch applies, the method returns without closing, so the
        /// menu stays open.
        /// </summary>
        private Task OnExtrapolateCorner()
        {
            if (CanExtrapolateCornerOrUndo)
            {
                if (EdgeCanBeExtrapolated())
                {
                    // Edge 3, for example, joins Points[2] and Points[3]. The new tool takes both
                    // points and the layer result.
                    var startPoint = Layer.Result.Points[SelectedEdge - 1];
                    var endPoint = Layer.Result.Points[SelectedEdge];

                    Logger.Singleton.Info(nameof(MeasurementToolsViewModel), $"Adding Extrapolate Corner between Point ID {startPoint.ID} and Point ID {endPoint.ID} in layer {Layer.Name}");
                    Layer.Result.AddTool(new BravodexCornerExtrapolationTool(startPoint, endPoint, Layer.Result));
                    Logger.Singleton.Info(nameof(MeasurementToolsViewModel), $"Added Extrapolate Corner between Point ID {startPoint.ID} and Point ID {endPoint.ID} in layer {Layer.Name}");

                    // Clears the edge selection before the rebuild, because the new tool changes
                    // the layer's points.
                    SelectedEdge = -1;

                    RebuildParameterResult();

                    return CloseWithResult(new ToolsResult(true, false));
                }
                else
                {
                    var selectedPoint = GetSelectedPoint();

                    if (selectedPoint?.IsExtrapolated == true)
                    {
                        Logger.Singleton.Info(nameof(MeasurementToolsViewModel), $"Removing Extrapolate Corner on Point ID {selectedPoint.ID} with Tool ID {selectedPoint.ToolID} in layer {Layer.Name}");
                        // The extrapolated point stores the ID of the tool that created it, so
                        // only that tool is removed.
                        Layer.Result.RemoveToolWithID(selectedPoint.ToolID);
                        Logger.Singleton.Info(nameof(MeasurementToolsViewModel), $"Removed Extrapolate Corner on Point ID {selectedPoint.ID} in layer {Layer.Name}");

                        SelectedPoint = -1;

                        RebuildParameterResult();

                        return CloseWithResult(new ToolsResult(true, false));
                    }
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Works as a toggle: an existing complete tool is removed, and otherwise one is added.
        /// Completion mode depends on the error percentage. At 12% the last leg is used without
        /// asking. At 5% the user chooses. At 1% start and finish are joined.
        /// </summary>
        private async Task OnComplete()
        {
            if (CanCompleteOrUndo)
            {
                if (MeasurementHasTool<BravodexCompleteTool>())
                {
                    Logger.Singleton.Info(nameof(MeasurementToolsViewModel), $"Removing Complete Tool from layer {Layer.Name}");
                    Layer?.Result?.RemoveToolsOfType(typeof(BravodexCompleteTool));
                    Logger.Singleton.Info(nameof(MeasurementToolsViewModel), $"Removed Complete Tool from layer {Layer.Name}");
                }
                else
                {
                    var cancelled = false;
                    // At 10% or more the default is the last leg. Below 10% the default is joining
                    // start and finish, unless the dialog changes it.
                    var lastLeg = Layer?.Result?.ErrorPercentage >= 10;

                    if (Layer?.Result?.ErrorPercentage >= 2 && Layer?.Result?.ErrorPercentage < 10)
                    {
                        Logger.Singleton.Info("MeasurementModeViewModel", $"Asking User what Complete Tool to add to layer {Layer.Name}");
                        // Each dialog action sets a local flag captured by its lambda. The dialog
                        // is awaited before the flags are read, so the flags hold the user's
                        // choice.
                        await _dialogService.ShowOptionsAsync(Localisation.Complete_Tool_Option_Dialog_Title, Localisation.Complete_Tool_Option_Dialog_Body, (Localisation.Complete_Tool_Option_Dialog_Join, async () => { lastLeg = false; }), icon: DialogIcon.None, actionTwo: (Localisation.Complete_Tool_Option_Dialog_Edge, async () => { lastLeg = true; }), actionThree: (Localisation.Cancel_key, async () => { cancelled = true; }));
                    }

                    if (cancelled)
                    {
                        Logger.Singleton.Info("MeasurementModeViewModel", $"Cancelling Adding Complete Tool to layer {Layer.Name}");
                        // Cancelling returns before any rebuild or close, so the layer and the
                        // menu are left as they were.
                        return;
                    }

                    if (lastLeg)
                    {
                        Logger.Singleton.Info("MeasurementModeViewModel", $"Adding Complete Tool (LastLeg) to layer {Layer.Name}");
                        Layer?.Result?.AddTool(new BravodexCompleteTool(BravodexCompleteTool.CompleteModeEnum.LastLeg));
                        Logger.Singleton.Info("MeasurementModeViewModel", $"Added Complete Tool (LastLeg) to layer {Layer.Name}");
                    }
                    else
                    {
                        Logger.Singleton.Info("MeasurementModeViewModel", $"Adding Complete Tool (Join SF) to layer {Layer.Name}");
                        Layer?.Result?.AddTool(new BravodexCompleteTool(BravodexCompleteTool.CompleteModeEnum.JoinSF));
                        Logger.Singleton.Info("MeasurementModeViewModel", $"Added Complete Tool (Join SF) to layer {Layer.Name}");
                    }
                }

                RebuildParameterResult();

                await CloseWithResult(new ToolsResult(true, false));
            }
        }

        /// <summary>
        /// Records the slider position through OnSquareUpStrength, then closes. The tool itself
        /// changes in Close, because SquareUpHasChanged is now set.
        /// </summary>
        private Task OnSquareUp()
        {
            if (CanSquareUp)
            {
                OnSquareUpStrength();

                return CloseWithResult(new ToolsResult(true, false));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Reads the slider's current position and marks the square-up as changed. It then
        /// recomputes the auto toggle with the same rule Initialize uses, so the toggle shows
        /// whether the new position matches the stored auto setting.
        /// </summary>
        private void OnSquareUpStrength()
        {
            if (CanSquareUp)
            {
                var strengthSetting = Tools?.FirstOrDefault(x => x is SettingsItemSlider) as SettingsItemSlider;

                if (strengthSetting != null)
                {
                    SquareUpStrength = strengthSetting.SelectedPosition;
                }

                SquareUpHasChanged = true;

                var autoSquare = false;

                if (SquareUpStrength == 0 && !MeasurementModeOptionSettings.MMO_Auto_Square_Enabled)
                {
                    autoSquare = true;
                }
                else if (SquareUpStrength == MeasurementModeOptionSettings.MMO_Global_Square_Strength + 1 && MeasurementModeOptionSettings.MMO_Auto_Square_Enabled)
                {
                    autoSquare = true;
                }

                var autoSetting = Tools?.FirstOrDefault(x => x.Key == AutoSquareUpKey) as SettingsItemAutoToggle;

                if (autoSetting != null)
                {
                    autoSetting.On = autoSquare;

                    // Android gets an explicit change notification for Tools after the toggle's On
                    // value changes.
                    if (_deviceInfoService.IsAndroid())
                    {
                        RaisePropertyChanged(() => Tools);
                    }
                }

                // Setting Result here means a close without a further command still reports the
                // change.
                Result = new ToolsResult(true, false);
            }
        }

        /// <summary>
        /// Flips the auto toggle and saves the setting. Turning it on at position 2 enables auto
        /// with global strength 1. Turning it on at position 0 disables auto. Turning it off
        /// enables auto only at position 0 and keeps the stored global strength. This mirrors the
        /// toggle rule in Initialize.
        /// </summary>
        private void OnAutoSquareUpStrength()
        {
            if (CanSquareUp)
            {
                var autoSetting = Tools?.FirstOrDefault(x => x is SettingsItemSlider);

                if (autoSetting is SettingsItemSlider setting)
                {
                    var strength = setting.SelectedPosition;
                    var squareSetting = Tools?.FirstOrDefault(x => x.Key == AutoSquareUpKey) as SettingsItemAutoToggle;

                    if (squareSetting != null)
                    {
                        squareSetting.On = !squareSetting.On;

                        if (squareSetting.On)
                        {
                            MeasurementModeOptionSettings.MMO_Auto_Square_Enabled = strength > 0;

                            if (strength > 0)
                            {
                                // The global strength is stored without the Off choice, so
                                // position 3 is stored as 2.
                                MeasurementModeOptionSettings.MMO_Global_Square_Strength = strength - 1;
                            }
                        }
                        else
                        {
                            MeasurementModeOptionSettings.MMO_Auto_Square_Enabled = strength == 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears earlier auto-ignore marks, sets the flag and recalculates points. The rebuild
        /// then recomputes the result and warnings from the new points.
        /// </summary>
        private Task OnAutoIgnore()
        {
            if (CanAutoIgnorePointsOrUndo)
            {
                Logger.Singleton.Info(nameof(MeasurementToolsViewModel), $"Setting AutoIgnore to {!Layer.Result.FlagAutoIgnore} for layer {Layer.Name}");
                Layer.Result.ResetAutoIgnore();
                Layer.Result.FlagAutoIgnore = true;
                Layer.Result.CalculatePoints(false);
                Logger.Singleton.Info(nameof(MeasurementToolsViewModel), $"Set AutoIgnore to {!Layer.Result.FlagAutoIgnore} for layer {Layer.Name}");

                RebuildParameterResult();

                return CloseWithResult(new ToolsResult(true, false));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only flips the saved auto-ignore setting and updates the toggle row. The current layer
        /// is not changed and the menu stays open.
        /// </summary>
        private Task OnAutoAutoIgnore()
        {
            if (CanAutoIgnorePointsOrUndo)
            {
                MeasurementModeOptionSettings.MMO_Auto_Ignore_Enabled = !MeasurementModeOptionSettings.MMO_Auto_Ignore_Enabled;

                var autoAutoIgnoreSetting = Tools?.FirstOrDefault(x => x.Key == AutoAutoIgnoreKey) as SettingsItemAutoToggle;

                if (autoAutoIgnoreSetting != null)
                {
                    autoAutoIgnoreSetting.On = MeasurementModeOptionSettings.MMO_Auto_Ignore_Enabled;
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Flips a saved setting instead of changing the layer, so no rebuild is needed before
        /// closing.
        /// </summary>
        private Task OnToggleWarnings()
        {
            if (CanToggleWarnings)
            {
                MeasurementModeOptionSettings.ShowWarnings = !MeasurementModeOptionSettings.ShowWarnings;

                return CloseWithResult(new ToolsResult(true, false));
            }

            return Task.CompletedTask;
        }

        private Task OnToggleShowModules()
        {
            if (CanToggleShowModules)
            {
                AppDeviceSettings.ShowModulesInMeasurements = !AppDeviceSettings.ShowModulesInMeasurements;

                return CloseWithResult(new ToolsResult(true, false));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Clears tools, ignore marks and start, finish and datum points. If a snap XY tool was
        /// present before the reset, a new default-constructed one is added afterwards, so the snap
        /// setting survives the reset.
        /// </summary>
        private Task OnReset()
        {
            if (CanReset)
            {
                Logger.Singleton.Info(nameof(MeasurementToolsViewModel), $"Resetting layer {Layer.Name}");
                // The check must come before ResetToolsAndIgnore, because that call removes the
                // snap tool.
                var hasSnapTool = Layer?.Result?.HasToolOfType(typeof(BravodexSnapXYTool)) == true;

                Layer?.Result?.ResetToolsAndIgnore();
                Layer?.Result?.ResetStartFinishDatumPoints();

                if (hasSnapTool)
                {
                    Layer?.Result?.AddTool(new BravodexSnapXYTool());
                }
                Logger.Singleton.Info(nameof(MeasurementToolsViewModel), $"Reset layer {Layer.Name}");

                RebuildParameterResult();

                return CloseWithResult(new ToolsResult(true, false));
            }

            return Task.CompletedTask;
        }

        private Task OnHelp()
        {
            return _browserService.OpenBrowser(BrowserService.EditHelpUrl);
        }

        /// <summary>
        /// Changes nothing on the layer and closes with the other flag pair, so the caller handles
        /// choosing the start point. Unlike the other commands, it does not check its Can*
        /// predicate here.
        /// </summary>
        private Task OnSetStartPoint()
        {
            return CloseWithResult(new ToolsResult(false, true));
        }

        /// <summary>
        /// The order matters: points are recalculated first, then the mode-specific result is built
        /// from them, then both warning lists are built from the result and the specific result. A
        /// null Layer throws here, so callers check a Can* predicate first.
        /// </summary>
        private void RebuildParameterResult()
        {
            Logger.Singleton.Info(nameof(MeasurementToolsViewModel), $"Rebuilding layer {Layer.Name}");
            HackRebuildLayerPoints();
            Layer.SpecificResult = _resultHandler.GetSpecificResult(Layer.Result, Layer.Mode);
            Layer.Warnings = _resultHandler.GetWarnings(Layer.Result, Layer.SpecificResult);
            Layer.ConsolidatedWarnings = _resultHandler.GetConsolidatedWarnings(Layer.Result, Layer.SpecificResult);
            Logger.Singleton.Info(nameof(MeasurementToolsViewModel), $"Rebuilt layer {Layer.Name}");
        }

        /// <summary>
        /// Position 2 gives 10. A position outside 0 to 3 gives 0, which is the same as Off.
        /// </summary>
        private double GetSquareUpAngle()
        {
            double[] array = (from x in GetSquareUpStrengths()
                select (double)x).ToArray();

            if (SquareUpStrength >= 0 && SquareUpStrength < array.Length)
            {
                return array[SquareUpStrength];
            }

            return 0;
        }

        /// <summary>
        /// Returns the index of the first threshold at or above the angle. An angle of 0 gives 0, 3
        /// gives 1, and 12 gives 3. An angle of 20 matches no threshold and falls through to the
        /// last index, 3. Negative angles give 0.
        /// </summary>
        private int GetSquareUpStrengthFromAngle(double angle)
        {
            int[] strengths = GetSquareUpStrengths();

            for (int i = 0; i < strengths.Length; i++)
            {
                if (angle <= strengths[i])
                {
                    return i;
                }
            }

            return strengths.Length - 1;
        }

        /// <summary>
        /// Square-up angles in degrees for each slider position; index 0 is the Off position with
        /// no angle.
        /// </summary>
        private int[] GetSquareUpStrengths()
        {
            int[] array = new int[4]
            {
                0,
                5,
                10,
                15
            };

            return array;
        }

        /// <summary>
        /// Copies the parameter result's projection mode onto the selected layer's result, then
        /// recalculates points on the parameter result. When Layer is the parameter itself, the
        /// copy has no effect.
        /// </summary>
        private void HackRebuildLayerPoints()
        {
            Layer.Result.ProjectionMode = Parameter.Result.ProjectionMode;
            Parameter.Result.ProjectionMode = Parameter.Result.ProjectionMode;
            Parameter.Result.CalculatePoints(false);
        }
    }
}
