/*
 * Shows a measurement's layers as a list of rows and turns user actions on those rows into changes
 * on the measurement, messenger notices and, for some actions, a close result for the caller.
 * Initialize builds the rows once: an optional background row, the base measurement and each sub
 * layer, each wrapping its data. The row handlers change visibility, colour, name or selection, or
 * delete a sub layer. They publish MeasuringLayersChangedMessage, BackgroundToggleMessage or
 * SelectedLayersChangedMessage so other screens can redraw, and they set Result so the visibility
 * flag reaches the caller. The per-row action menu is a round trip: OnLayerActions stores the row
 * and opens a list screen, and OnResultReturned runs the picked action on that stored row. Add,
 * export and layout do not act here; they close this screen with a result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Dialogs;
using SolsaVel.Core.ViewModels.Dialogs.ColorPicker;
using SolsaVel.Core.ViewModels.Measurement.Models;
using SolsaVel.Core.ViewModels.Settings;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Segment.Model;
using SkiaSharp;
using MvvmCross;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.SkiaLib.Themeing;
using SolsaVel.Core.Settings;
using SolsaVel.Core.ViewModels.Measurement.Layers;
using MvvmCross.ViewModels;
using Color = Microsoft.Maui.Graphics.Color;
using SolsaVel.Core.Controls;
using SolsaVel.Core.Converters;
using SolsaVel.Core.ViewModels.Project;

namespace SolsaVel.Core.ViewModels.Measurement.Layers
{
    /// <summary>
    /// Parameter supplies the measurement and the background flags. Result carries what the caller
    /// must act on once the screen closes.
    /// </summary>
    public class MeasurementLayersViewModel : BaseViewModelReturn<MeasurementLayersViewModelParameter,
        MeasurementLayersViewModelResult>

    {
        private readonly IBrowserService _browserService;
        private readonly IDialogService _dialogService;
        private readonly IMvxMessenger _messengerService;
        private readonly IToastService _toastService;
        private readonly IMvxNavigationService _navigationService;
        private readonly ICalnoFen _deviceController;
        private readonly IMeasurementLayersController _measurementLayersController;
        private readonly ISaveStateService _saveStateService;

        /// <summary>
        /// Holds the row whose action menu is open, from OnLayerActions until OnResultReturned
        /// handles the pick. It is cleared after dispatch so a later list result cannot act on a
        /// stale row.
        /// </summary>
        private MeasurementLayer _layerActionContext;
        private IMvxCommand _addLayerCommand;
        private IMvxCommand<MeasurementLayer> _deleteLayerCommand;
        private IMvxCommand<MeasurementLayer> _exportLayerCommand;
        private IMvxCommand _helpCommand;
        private IMvxCommand<MeasurementLayer> _renameLayerCommand;
        private IMvxCommand<MeasurementLayer> _selectedLayerCommand;
        private IMvxCommand _toggleAllLayerVisibilityCommand;
        private IMvxCommand<MeasurementLayer> _toggleLayerVisibilityCommand;
        private IMvxCommand<MeasurementLayer> _onSetLayerColourCommand;
        private ICommand _goToLayersCalculatorCommand;
        private ICommand _showLayersCalculatorInformationCommand;
        private IMvxCommand<MeasurementLayer> _layoutModeCommand;
        private IMvxCommand<MeasurementLayer> _layerActionsCommand;

        public MeasurementLayersViewModel(IBrowserService browserService, IDialogService dialogService,
            IToastService toastService, IMvxMessenger messengerService, IMvxNavigationService navigationService,
            IMeasurementLayersController measurementLayersController, ICalnoFen deviceController,
            ISaveStateService saveStateService) : base(navigationService)
        {
            _browserService = browserService;
            _dialogService = dialogService;
            _toastService = toastService;
            _messengerService = messengerService;
            _navigationService = navigationService;
            _deviceController = deviceController;
            _measurementLayersController = measurementLayersController;
            _saveStateService = saveStateService;
        }

        protected override bool CloseOnRestoreFromProcessDeath
        {
            get { return true; }
        }

        public override bool WaitToFullyClose => true;

        /// <summary>
        /// Row order is background (if present), then base, then sub layers in measurement order.
        /// The delete and selection code depends on this order.
        /// </summary>
        private BravodexObservableCollection<MeasurementLayer> _layers = new BravodexObservableCollection<MeasurementLayer>();

        public BravodexObservableCollection<MeasurementLayer> Layers
        {
            get { return _layers; }
            set
            {
                // AnyLayerVisible is derived from this collection, so replacing the collection
                // must also raise it. Changes to an item's IsVisible raise nothing here, which is
                // why each handler raises AnyLayerVisible itself.
                SetProperty(ref _layers, value);
                RaisePropertyChanged(() => AnyLayerVisible);
            }
        }

        public IMvxCommand HelpCommand =>
            _helpCommand ?? (_helpCommand = new MvxAsyncCommand(OnHelp));

        public IMvxCommand AddLayerCommand =>
            _addLayerCommand ?? (_addLayerCommand = new MvxAsyncCommand(OnAddLayer));

        public IMvxCommand<MeasurementLayer> ToggleLayerVisibilityCommand =>
            _toggleLayerVisibilityCommand ?? (_toggleLayerVisibilityCommand =
                new MvxAsyncCommand<MeasurementLayer>(OnToggleLayerVisibility));

        public IMvxCommand ToggleAllLayerVisibilityCommand =>
            _toggleAllLayerVisibilityCommand ?? (_toggleAllLayerVisibilityCommand =
                new MvxAsyncCommand(OnToggleAllLayerVisibility));

        public IMvxCommand<MeasurementLayer> OnSetLayerColourCommand =>
            _onSetLayerColourCommand ?? (_onSetLayerColourCommand =
                new MvxAsyncCommand<MeasurementLayer>(OnSetLayerColour));

        public IMvxCommand<MeasurementLayer> DeleteLayerCommand =>
            _deleteLayerCommand ?? (_deleteLayerCommand =
                new MvxAsyncCommand<MeasurementLayer>(OnDeleteLayer));

        public IMvxCommand<MeasurementLayer> RenameLayerCommand =>
            _renameLayerCommand ?? (_renameLayerCommand =
                new MvxAsyncCommand<MeasurementLayer>(OnRenameLayer));

        public IMvxCommand<MeasurementLayer> SelectedLayerCommand =>
            _selectedLayerCommand ?? (_selectedLayerCommand =
                new MvxCommand<MeasurementLayer>(OnSelectedLayer));

        public IMvxCommand<MeasurementLayer> ExportLayerCommand =>
            _exportLayerCommand ?? (_exportLayerCommand =
                new MvxAsyncCommand<MeasurementLayer>(OnExportLayer));

        public ICommand GoToLayersCalculatorCommand
            => _goToLayersCalculatorCommand ??= new MvxAsyncCommand(DoGoToLayersCalculator);

        public ICommand ShowLayersCalculatorInformationCommand =>
            _showLayersCalculatorInformationCommand ??= new MvxAsyncCommand(DoShowLayersCalculatorInformation);

        public IMvxCommand<MeasurementLayer> LayoutModeCommand =>
            _layoutModeCommand ?? (_layoutModeCommand =
                new MvxAsyncCommand<MeasurementLayer>(OnLayoutMode));

        public IMvxCommand<MeasurementLayer> LayerActionsCommand =>
            _layerActionsCommand ?? (_layerActionsCommand =
                new MvxAsyncCommand<MeasurementLayer>(OnLayerActions));

        /// <summary>
        /// Null when no parameter was passed; most handlers below dereference it without a check.
        /// </summary>
        private MeasurementResult Measurement => Parameter?.MeasurementResult;

        /// <summary>
        /// A null measurement makes the nullable comparison false, so the base is used. A negative
        /// stored value also falls back to 0; for example, -1 gives 0, which selects the base.
        /// </summary>
        private int SelectedLayer => Measurement?.SelectedLayer >= 0 ? Measurement.SelectedLayer : 0;

        /// <summary>
        /// The background row counts as well, so with only the background shown this is true.
        /// </summary>
        public bool AnyLayerVisible => Layers?.Any(x => x.IsVisible) ?? false;

        /// <summary>
        /// Runs once to fill Layers from the parameter, after sending the viewed-layers analytics
        /// event.
        /// </summary>
        public override Task Initialize()
        {
            AnalyticsService.Track(AnalyticsConstants.UserEvents.ViewedLayersEvent,
                (AnalyticsConstants.Properties.MeasurementIdProperty, Measurement?.Id),
                (AnalyticsConstants.Properties.MeasurementTypeProperty, Measurement?.Mode.ToString()),
                (AnalyticsConstants.Properties.StickUsedProperty, Measurement?.StickUsed));

            var measurementResultConvert = new BravodexResultToTextConverter();

            // The background row wraps no data, which is why later code that reads Data checks for
            // null or skips background rows.
            if (Parameter?.HasBackground ?? false)
            {
                Layers.Add(new MeasurementLayer(null)
                {
                    Index = 0,
                    IsBase = false,
                    IsVisible = Parameter?.BackgroundVisible ?? false,
                    IsSelected = false,
                    Name = Localisation.Measurement_Layer_Background_Name_Default,
                    Result = null,
                    IsBackground = true,
                });
            }


            // Here SelectedLayer 0 means the base and k means sub layer k, with the background not
            // counted, as OnSelectedLayer stores it and UpdateIndicesAndSelected compares it.
            if (Measurement != null)
            {
                Layers.Add(new MeasurementLayer(Measurement)
                {
                    Index = 1,
                    IsBase = true,
                    IsVisible = Measurement.Visible,
                    IsSelected = SelectedLayer == 0,
                    Name = string.IsNullOrEmpty(Measurement.Name)
                        ? Localisation.Measurement_Layer_Base_Layer_Name_Default
                        : Measurement.Name,
                    Result = measurementResultConvert.Convert(Measurement, false).SummaryString,
                });
            }

            // When Measurement or its Layers is null, the lifted comparison with null is false and
            // the loop does not run.
            for (var i = 0; i < Measurement?.Layers?.Count; i++)
            {
                var layer = Measurement.Layers[i];

                // Sub layers get Index 2, 3, and so on after the base's 1, and
                // UpdateIndicesAndSelected keeps the same numbering. Default names count from 1,
                // so the first unnamed sub layer is formatted with 1.
                Layers.Add(new MeasurementLayer(layer)
                {
                    Index = i + 2,
                    IsBase = false,
                    IsSelected = i + 1 == SelectedLayer,
                    IsVisible = layer.Visible,
                    Name = string.IsNullOrEmpty(layer.Name)
                        ? string.Format(Localisation.Measurement_Layer_Sub_Layer_Name_Default, i + 1)
                        : layer.Name,
                    Result = measurementResultConvert.Convert(layer, false).SummaryString,
                });
            }

            return base.Initialize();
        }

        protected override async Task OnResultReturned(ViewModelResultMessage message)
        {
            await base.OnResultReturned(message);

            // Only results from the list screen matter here. The enum-type check separates the
            // layer-action menu from other lists that screen may show.
            if (message.IsFrom<SettingsListViewModel>())
            {
                var parameters = message.GetParameters<ListParameters>();
                if (parameters?.ListItemEnumType == typeof(LayerActions) && _layerActionContext != null)
                {
                    //Ensure we don't get the result parameter again if we app is reopened after OS backup actiond.
                    StopListeningForReturnResults();

                    var selectedOption = message.GetResult<LayerActions>();

                    // Each case runs the same command a direct tap would run, so rules such as the
                    // refusal to delete the base still apply. None and unknown values do nothing.
                    switch (selectedOption)
                    {
                        case LayerActions.Rename:
                            RenameLayerCommand?.Execute(_layerActionContext);
                            break;
                        case LayerActions.Export:
                            ExportLayerCommand?.Execute(_layerActionContext);
                            break;
                        case LayerActions.Delete:
                            DeleteLayerCommand?.Execute(_layerActionContext);
                            break;
                        case LayerActions.Layout:
                            LayoutModeCommand?.Execute(_layerActionContext);
                            break;
                        case LayerActions.Colour:
                            OnSetLayerColourCommand?.Execute(_layerActionContext);
                            break;
                    }

                    // Cleared whether or not an action ran, so each menu opening is good for one
                    // pick only.
                    _layerActionContext = null;
                }
            }
        }

        /// <summary>
        /// Opens the action menu for one row. Listening starts before navigation so the pick comes
        /// back through OnResultReturned.
        /// </summary>
        private async Task OnLayerActions(MeasurementLayer layer)
        {
            StartListeningForReturnResults();

            var param = new ListParameters(Localisation.File_Actions_Title, typeof(LayerActions));
            // Delete is disabled for the base row. Layout is enabled only when the current module
            // reports a pro module or the developer override is set; every other action is
            // enabled.
            param.WithIsEnabled(listItem => (LayerActions)listItem switch
            {
                LayerActions.Delete => !layer.IsBase,
                LayerActions.Layout => _deviceController.CurrentModule()?.IsProModule==true || DeveloperSettings.PretendM2ProSelected,
                _ => true,
            });
            // The colour entry is hidden unless the colour feature toggle is on, which matches the
            // early return in OnSetLayerColour.
            param.WithIsVisible(listItem => (LayerActions)listItem switch
            {
                LayerActions.Colour => FeatureToggle.ChangeLayerColours,
                _ => true,
            });

            // Set before navigating so the context is in place by the time the result returns.
            _layerActionContext = layer;
            await NavigationService.Navigate<SettingsListViewModel, ListParameters>(param);
        }

        private Task OnHelp()
        {
            AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedHelpTutorialEvent,
                (AnalyticsConstants.Properties.MenuTypeProperty, AnalyticsConstants.Values.MenuHelpLayerValue));

            return _browserService.OpenBrowser(BrowserService.LayersHelpUrl);
        }

        private Task OnAddLayer()
        {
            // Carries forward any visibility change made earlier on this screen; with no Result
            // yet, the flag is false.
            return CloseWithResult(new MeasurementLayersViewModelResult {AddLayer = true, LayerVisibilityChanges = Result?.LayerVisibilityChanges ?? false});
        }

        /// <summary>
        /// The background row is handled apart from the other rows. Its change goes out only as
        /// BackgroundToggleMessage, with no selection update.
        /// </summary>
        private async Task OnToggleLayerVisibility(MeasurementLayer layer)
        {
            if (layer.IsBackground)
            {
                // Sends the new visibility, computed before the flip on the next line.
                _messengerService.Publish(new BackgroundToggleMessage(this, !layer.IsVisible));
                layer.IsVisible = !layer.IsVisible;
                await RaisePropertyChanged(() => AnyLayerVisible);
            }
            else
            {
                layer.IsVisible = !layer.IsVisible;

                if (!layer.IsVisible)
                {
                    AnalyticsService.Track(AnalyticsConstants.UserEvents.HidLayerEvent,
                        (AnalyticsConstants.Properties.MeasurementIdProperty, Measurement?.Id),
                        (AnalyticsConstants.Properties.MeasurementTypeProperty, Measurement?.Mode.ToString()),
                        (AnalyticsConstants.Properties.StickUsedProperty, Measurement?.StickUsed));
                }

                if (!layer.IsVisible && layer.IsSelected)
                {
                    // A hidden row cannot stay selected, so selection moves to the first visible
                    // non-background row, most often the base. If none is visible, OnSelectedLayer
                    // receives null and the selection stays where it was.
                    OnSelectedLayer(Layers.FirstOrDefault(x => !x.IsBackground && x.IsVisible));
                }

                await RaisePropertyChanged(() => AnyLayerVisible);

                _messengerService.Publish(new MeasuringLayersChangedMessage(this));

                // Replaces Result so the caller learns that visibility changed when the screen
                // closes.
                Result = new MeasurementLayersViewModelResult() { LayerVisibilityChanges = true };
            }
        }

        /// <summary>
        /// All rows, the background included, are set to one value.
        /// </summary>
        private async Task OnToggleAllLayerVisibility()
        {
            // If any row is visible, all are hidden; only when none is visible are all shown. For
            // example, with 1 of 3 rows visible, the tap hides all 3.
            var visible = !AnyLayerVisible;

            foreach (var layer in Layers)
            {
                layer.IsVisible = visible;
            }

            await RaisePropertyChanged(() => AnyLayerVisible);

            _messengerService.Publish(new MeasuringLayersChangedMessage(this));

            _messengerService.Publish(new BackgroundToggleMessage(this, visible));

            Result = new MeasurementLayersViewModelResult() { LayerVisibilityChanges = true };
        }

        /// <summary>
        /// Does nothing for the background row or when the feature toggle is off. Otherwise the
        /// result is stored on the row and the measurement is flagged as changed.
        /// </summary>
        private async Task OnSetLayerColour(MeasurementLayer layer)
        {
            if (!FeatureToggle.ChangeLayerColours)
                return;
            if (layer.IsBackground)
                return;

            var previousColor = layer.LayerColour;

            var lightColourSkia = AppSkiaTheme.PrimaryColourLightMode;
            var darkColourSkia = AppSkiaTheme.PrimaryColourDarkMode;

            var lightColour = new Color(lightColourSkia.Red, lightColourSkia.Green, lightColourSkia.Blue);
            var darkColour = new Color(darkColourSkia.Red, darkColourSkia.Green, darkColourSkia.Blue);

            // The default choice is built from the theme's dark and light primary colours, in that
            // order. Only red, green and blue are copied, so the theme colour's alpha is not
            // carried over.
            var defaultColour = new SelectableColor(darkColour.ToHex(), lightColour.ToHex(), false);
            // A null LayerColour stands for the default, so the picker opens with the default as
            // the current choice.
            var previousColour = previousColor == null ? defaultColour : new SelectableColor(previousColor);
            
            // A null result means the picker was dismissed, and nothing changes.
            var newColor = await _dialogService.ShowColorPicker(defaultColour, previousColour, layer.Name);

            if (newColor is not null)
            {
                // A pick equal to the default under SelectableColor's == is stored as null, the
                // same value that maps back to the default on the next opening.
                layer.LayerColour = newColor == defaultColour
                    ? null
                    : newColor.MainColour;
                _messengerService.Publish(new MeasuringLayersChangedMessage(this));

                AnalyticsService.Track(AnalyticsConstants.UserEvents.LayerColourChangeEvent,
                    (AnalyticsConstants.Properties.Colour, layer.LayerColour));
                // Flags the measurement so the new colour is saved.
                _saveStateService.MarkAsChanged(Measurement);
            }
        }

        /// <summary>
        /// The base layer cannot be deleted; only a notice is shown. Sub layers are removed only
        /// after the user confirms.
        /// </summary>
        private async Task OnDeleteLayer(MeasurementLayer layer)
        {
            if (layer.IsBase)
            {
                await _dialogService.ShowOkAsync(Localisation.Measurement_Layers_Delete_Base_Dialog_Title, Localisation.Measurement_Layers_Delete_Base_Dialog_Body);
            }
            else
            {
                // All the work happens inside the confirm callback, so nothing changes if the
                // dialog is cancelled.
                await _dialogService.ShowConfirmationCancelAsync(Localisation.Measurement_Layers_Delete_Layer_Dialog_Title, Localisation.Measurement_Layers_Delete_Layer_Dialog_Body, Localisation.Common_Delete, Localisation.Common_Cancel, DialogIcon.None, () =>
                {
                    Logger.Singleton.Info("MeasurementLayersViewModel", $"Deleting Layer {layer.Name}");

                    // Removes the layer from the measurement's list and its result from the base
                    // result first. The row itself is removed after that, so the later selection
                    // and count logic sees the reduced collection.
                    Measurement.Layers.Remove(layer.Data);

                    Measurement.Result.RemoveSubLayer(layer.Data.Result);

                    Layers.Remove(layer);

                    AnalyticsService.Track(AnalyticsConstants.UserEvents.DeletedLayerEvent,
                        (AnalyticsConstants.Properties.MeasurementIdProperty, Measurement?.Id),
                        (AnalyticsConstants.Properties.NameProperty, Measurement?.Name),
                        (AnalyticsConstants.Properties.MeasurementTypeProperty, Measurement?.Mode.ToString()));

                    // If the selected layer now lies past the last layer, the last row is selected.
                    // Example: rows are background, base and sub 1, with SelectedLayer 1. Deleting
                    // sub 1 leaves 1 layer, and 1 >= 1, so the base is selected.
                    if (SelectedLayer >= Layers.Count(x => !x.IsBackground))
                    {
                        OnSelectedLayer(Layers[Layers.Count - 1]);
                    }
                    else
                    {
                        // When the selection is still in range, the remaining rows are renumbered
                        // so Index stays contiguous; export and layout rely on this through Index
                        // - 1. OnSelectedLayer in the branch above renumbers as well when it
                        // accepts the row.
                        UpdateIndicesAndSelected();
                    }

                    RaisePropertyChanged(() => AnyLayerVisible);

                    _toastService.Show(Localisation.Measurement_Layers_Delete_Toast, ToastDuration.Short);

                    // Runs after the sub layer's result has been removed, so the rebuilt
                    // projection no longer includes it.
                    RebuildPointsInResult();

                    Logger.Singleton.Info("MeasurementLayersViewModel", $"Deleted Layer {layer.Name}");
                    _messengerService.Publish(new MeasuringLayersChangedMessage(this));

                    Result = new MeasurementLayersViewModelResult { LayerVisibilityChanges = true };

                    // The dialog callback must return a Task; all work above is synchronous.
                    return Task.CompletedTask;
                });
            }
        }

        /// <summary>
        /// Renaming goes through the shared name screen. The callback runs there when the user
        /// continues.
        /// </summary>
        private async Task OnRenameLayer(MeasurementLayer layer)
        {
            var param = new NameProjectItemParameter
            {
                Type = NewProjectItemType.Layer,
                Title = Localisation.Measurement_Layers_Dialog_Rename_Layer_Title,
                CurrentName = layer.Name,
                ActionOnContinue = newName =>
                {
                    // A null or empty name leaves the layer unchanged and sends no analytics, save
                    // flag or message.
                    if (!string.IsNullOrEmpty(newName))
                    {
                        layer.Name = newName;
                        AnalyticsService.Track(AnalyticsConstants.UserEvents.RenamedLayerEvent,
                            (AnalyticsConstants.Properties.MeasurementIdProperty, Measurement?.Id),
                            (AnalyticsConstants.Properties.MeasurementTypeProperty, Measurement?.Mode.ToString()));
                        _saveStateService.MarkAsChanged(Measurement);
                        _messengerService.Publish(new MeasuringLayersChangedMessage(this));
                    }
                }
            };

            await NavigationService.Navigate<NameProjectItemViewModel, NameProjectItemParameter>(param);
        }

        private Task OnExportLayer(MeasurementLayer layer)
        {
            // ExportedLayer counts the base as 0 and sub layers from 1, whether or not a
            // background row exists. For example, the first sub layer has Index 2 and is sent as
            // 1.
            return CloseWithResult(new MeasurementLayersViewModelResult
                {ExportLayer = true, ExportedLayer = layer.Index - 1, LayerVisibilityChanges = Result?.LayerVisibilityChanges ?? false});
        }

        private Task DoGoToLayersCalculator()
        {
            // Rows without data, such as the background, count as having no area. With fewer than
            // 2 area layers, a dialog is shown instead, and its learn-more button opens the help
            // page.
            if (Layers.Count(x => x.Data?.Result?.HasArea ?? false) < 2)
            {
                AnalyticsService.Track(
                    AnalyticsConstants.UserEvents.OpenedAreaCalculator,
                    (AnalyticsConstants.Properties.SuccessProperty, false));

                return _dialogService.ShowConfirmationCancelAsync(Localisation.Layers_Calculator_1_Layer_Dialog_Title,Localisation.Layers_Calculator_1_Layer_Dialog_Message, Localisation.LearnMore, Localisation.Ok, DialogIcon.None, async () =>
                {
                    await OnHelp();
                }, null);
            }

            // The calculator receives the same measurement object, not a copy made here.
            var param = new MeasurementLayersViewModelParameter { MeasurementResult = Measurement };
            AnalyticsService.Track(
                AnalyticsConstants.UserEvents.OpenedAreaCalculator,
                (AnalyticsConstants.Properties.SuccessProperty, true));

            return _navigationService.Navigate<LayersCalculatorViewModel, MeasurementLayersViewModelParameter>(param);
        }
        
        private Task DoShowLayersCalculatorInformation()
        {
            AnalyticsService.Track(
                AnalyticsConstants.UserEvents.OpenedAreaCalculatorDialog,
                (AnalyticsConstants.Properties.ContextProperty, AnalyticsConstants.Values.LayersPanel));

            return _dialogService.ShowOkAsync(
                Localisation.Layers_Calculator_Information_Title,
                Localisation.Layers_Calculator_Information,
                DialogIcon.Information)
                ;
        }

        /// <summary>
        /// Closes with the chosen layer for layout. It uses the same Index - 1 numbering as export
        /// and carries forward the visibility flag.
        /// </summary>
        private Task OnLayoutMode(MeasurementLayer layer)
        {
            return CloseWithResult(new MeasurementLayersViewModelResult
            {
                LayoutLayer = true,
                ExportedLayer = layer.Index - 1,
                LayerVisibilityChanges = Result?.LayerVisibilityChanges ?? false
            });
        }

        /// <summary>
        /// Selects a row and tells listeners. Null, background and hidden rows are ignored, so a
        /// hidden layer can never become selected.
        /// </summary>
        private void OnSelectedLayer(MeasurementLayer layer)
        {
            if (layer is null || layer.IsBackground || !layer.IsVisible)
                return;

            int layerIndex = Layers.IndexOf(layer);

            // Stored and sent as the position without the background row, as Initialize and the
            // measurement screen read it. Example: with rows background, base and sub 1, picking
            // sub 1 stores and sends 1.
            if (Layers.FirstOrDefault(x => x.IsBackground) != null)
                layerIndex--;

            // Written to the measurement so Initialize restores the same row when the screen opens
            // again.
            Measurement.SelectedLayer = layerIndex;

            // Renumbers the rows and moves IsSelected to the row just stored.
            UpdateIndicesAndSelected();

            _messengerService.Publish(new SelectedLayersChangedMessage(this, layerIndex));
        }
        
        /// <summary>
        /// Rebuild the Projection mode in the result based on the current layer visibility.
        /// </summary>
        private void RebuildPointsInResult()
        {
            // Assigning the property its current value is the whole mechanism: the rebuild happens
            // in the ProjectionMode setter, so this line must stay even though the value does not
            // change.
            Measurement.Result.ProjectionMode = Measurement.Result.ProjectionMode;
        }

        /// <summary>
        /// Gives non-background rows consecutive Index values from 1 and marks the row matching
        /// SelectedLayer. For example, with rows background, base, sub 1, sub 2 and SelectedLayer
        /// 2, the rows get Index 1, 2 and 3, and only sub 2 is selected.
        /// </summary>
        private void UpdateIndicesAndSelected()
        {
            var index = 1;
            for (var i = 0; i < Layers.Count(); i++)
            {
                if (Layers[i].IsBackground)
                {
                    continue;
                }

                Layers[i].Index = index;
                // Index minus 1 puts Index into SelectedLayer's numbering, where 0 is the base.
                Layers[i].IsSelected = SelectedLayer == index - 1;

                index++;
            }
        }

        /// <summary>
        /// Entries of the per-row action menu; OnLayerActions passes this type to the list screen,
        /// and OnResultReturned maps each value back to a command.
        /// </summary>
        public enum LayerActions {
            None = 0,
            Rename,
            Colour,
            Layout,
            Export,
            Delete
        }
    }
}
