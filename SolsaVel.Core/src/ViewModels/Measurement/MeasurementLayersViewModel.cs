using MvvmCross.Commands;
using SolsaVel.Core.Converters;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Measurement.Models;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Messenger;
using System.Linq;
using System.Threading.Tasks;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Tracking;

namespace SolsaVel.Core.ViewModels.Measurement
{
    /// <summary>
    /// Add and export are reported to the parent as a close result. All other changes are applied
    /// directly to the passed-in measurement and announced over the messenger.
    /// </summary>
    public class MeasurementLayersViewModel : BaseViewModelReturn<MeasurementLayersViewModelParameter, MeasurementLayersViewModelResult>
    {
        private MvxObservableCollection<MeasurementLayer> _layers = new();
        private readonly IDialogService _dialogService;
        private readonly IToastService _toastService;
        private readonly IMvxMessenger _messengerService;
        private IMvxCommand _helpCommand;
        private IMvxCommand _addLayerCommand;
        private IMvxCommand<MeasurementLayer> _toggleLayerVisibilityCommand;
        private IMvxCommand _toggleAllLayerVisibilityCommand;
        private IMvxCommand<MeasurementLayer> _deleteLayerCommand;
        private IMvxCommand<MeasurementLayer> _renameLayerCommand;
        private IMvxCommand<MeasurementLayer> _selectedLayerCommand;
        private IMvxCommand<MeasurementLayer> _exportLayerCommand;

        /// <summary>
        /// should we close on restore from process death, blocked here as this ViewModel returns a result, and can't be restored.
        /// </summary>
        protected override bool CloseOnRestoreFromProcessDeath => true;

        /// <summary>
        /// Should we wait for this view model to fully close before progressing below ASap, important here if we want to pop on to a result passing ViewModel below.
        /// </summary>
        public override bool WaitToFullyClose => true;

        /// <summary>
        /// Observable collection of all the measurements layers.
        /// </summary>
        public MvxObservableCollection<MeasurementLayer> Layers
        {
            get => _layers;
            set
            {
                SetProperty(ref _layers, value);
                // AnyLayerVisible is derived from the collection, so replacing the collection must
                // announce it too.
                RaisePropertyChanged(() => AnyLayerVisible);
            }
        }

        /// <summary>
        /// Command to navigate to the help url.
        /// </summary>
        public IMvxCommand HelpCommand => _helpCommand ??= new MvxAsyncCommand(OnHelp);
        private readonly IBrowserService _browserService;

        /// <summary>
        /// Command to add a new layer to the measurement.
        /// </summary>
        public IMvxCommand AddLayerCommand => _addLayerCommand ??= new MvvmCross.Commands.MvxAsyncCommand(OnAddLayer);

        /// <summary>
        /// Command to toggle the visibility of a layer.
        /// </summary>
        public IMvxCommand<MeasurementLayer> ToggleLayerVisibilityCommand => _toggleLayerVisibilityCommand ??= new MvxAsyncCommand<MeasurementLayer>(OnToggleLayerVisibility);

        /// <summary>
        /// Command to toggle the visibility of all the layers at once.
        /// </summary>
        public IMvxCommand ToggleAllLayerVisibilityCommand => _toggleAllLayerVisibilityCommand ??= new MvxAsyncCommand(OnToggleAllLayerVisibility);

        /// <summary>
        /// Command to delete a layer.
        /// </summary>
        public IMvxCommand<MeasurementLayer> DeleteLayerCommand => _deleteLayerCommand ??= new MvxAsyncCommand<MeasurementLayer>(OnDeleteLayer);

        /// <summary>
        /// Command to rename a layer.
        /// </summary>
        public IMvxCommand<MeasurementLayer> RenameLayerCommand => _renameLayerCommand ??= new MvxAsyncCommand<MeasurementLayer>(OnRenameLayer);

        /// <summary>
        /// Command to change the currently selected layer.
        /// </summary>
        public IMvxCommand<MeasurementLayer> SelectedLayerCommand => _selectedLayerCommand ??= new MvxCommand<MeasurementLayer>(OnSelectedLayer);

        /// <summary>
        /// Command to export a layer from a multi-layer measurement to single layer measurement and export measurement file.
        /// </summary>
        public IMvxCommand<MeasurementLayer> ExportLayerCommand => _exportLayerCommand ??= new MvxAsyncCommand<MeasurementLayer>(OnExportLayer);

        /// <summary>
        /// Returns the measurement in progress from the passed in measurement view model parameter.
        /// </summary>
        private MeasurementResult Measurement => Parameter?.MeasurementResult;

        /// <summary>
        /// Returns the selected layer for this measurement.
        /// </summary>
        private int SelectedLayer => Measurement?.SelectedLayer >= 0 ? Measurement.SelectedLayer : 0;

        /// <summary>
        /// Returns true if any layer on this measurement if visible.
        /// </summary>
        public bool AnyLayerVisible
        {
            get
            {
                // The background row counts, and a null collection counts as nothing visible.
                return Layers?.Any(x => x.IsVisible) ?? false;
            }
        }

        /// <summary>
        /// Creates a new instance of this view model
        /// </summary>
        /// <param name="browserService">Browser services to use for navigating to any URL</param>
        /// <param name="dialogService">Dialog services to use for rendering any confirmations</param>
        /// <param name="toastService">View or Show toast services to notify the user</param>
        /// <param name="messengerService">MvxMessenger service for publication of any changes</param>
        /// <param name="navigationService">Mvx Navigation service to be injected</param>
        public MeasurementLayersViewModel(IBrowserService browserService,
                                            IDialogService dialogService,
                                            IToastService toastService,
                                            IMvxMessenger messengerService,
                                            IMvxNavigationService navigationService) : base(navigationService)
        {
            _browserService = browserService;
            _dialogService = dialogService;
            _toastService = toastService;
            _messengerService = messengerService;
        }

        /// <summary>
        /// Create and setup all the layers in the measurement started via the parameter model for consumption by clients.
        /// </summary>
        /// <returns></returns>
        public override Task Initialize()
        {
            AnalyticsService.Track(AnalyticsConstants.UserEvents.ViewedLayersEvent, (AnalyticsConstants.Properties.MeasurementIdProperty, Measurement?.Id), (AnalyticsConstants.Properties.MeasurementTypeProperty, Measurement?.Mode.ToString()), (AnalyticsConstants.Properties.StickUsedProperty, Measurement?.StickUsed));
            var converter = new BravodexResultToTextConverter();

            // A null Parameter means there is no background row.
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
                    IsBackground = true
                });
            }

            if (Measurement != null)
            {
                // The base row is selected when SelectedLayer is 0. This also covers a negative
                // value or a missing measurement, since SelectedLayer turns those into 0.
                Layers.Add(new MeasurementLayer(Measurement)
                {
                    Index = 1,
                    IsBase = true,
                    IsVisible = Measurement.Visible,
                    IsSelected = SelectedLayer == 0,
                    Name = string.IsNullOrEmpty(Measurement.Name) ? Localisation.Measurement_Layer_Base_Layer_Name_Default : Measurement.Name,
                    Result = converter.Convert(Measurement, false).SummaryString
                });
            }

            // If Measurement or its Layers is null, the lifted comparison with a null Count is
            // false and the loop is skipped.
            for (var i = 0; i < Measurement?.Layers?.Count; i++)
            {
                var subLayer = Measurement.Layers[i];
                // Rows are numbered background 0, base 1, and sub-layers from 2. Sub-layer i is
                // selected when SelectedLayer is i + 1, because the base takes 0. Default names
                // number sub-layers from 1.
                Layers.Add(new MeasurementLayer(subLayer)
                {
                    Index = i + 2,
                    IsBase = false,
                    IsSelected = i + 1 == SelectedLayer,
                    IsVisible = subLayer.Visible,
                    Name = string.IsNullOrEmpty(subLayer.Name) ? string.Format(Localisation.Measurement_Layer_Sub_Layer_Name_Default, i + 1) : subLayer.Name,
                    Result = converter.Convert(subLayer, false).SummaryString
                });
            }

            return base.Initialize();
        }

        /// <summary>
        /// Navigates the user to the help content explaining how to layer measurements.
        /// </summary>
        /// <returns></returns>
        private Task OnHelp()
        {
            AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedHelpTutorialEvent, (AnalyticsConstants.Properties.MenuTypeProperty, AnalyticsConstants.Values.MenuHelpLayerValue));
            return _browserService.OpenBrowser(BrowserService.LayersHelpUrl);
        }

        /// <summary>
        /// Closes this view model and reports back to the parent view model that we should create a new layer.
        /// </summary>
        /// <returns></returns>
        private Task OnAddLayer()
        {
            // The new layer is not created here. The parent receives AddLayer and acts on it after
            // this screen closes.
            return CloseWithResult(new MeasurementLayersViewModelResult
            {
                AddLayer = true
            });
        }

        /// <summary>
        /// Toggles the visibility of the specifc MeasurementLayer sent.
        /// </summary>
        /// <param name="layer">MeasurementLayer to toggle visibility for</param>
        /// <returns></returns>
        private async Task OnToggleLayerVisibility(MeasurementLayer layer)
        {
            if (layer.IsBackground)
            {
                // The message carries the new state, worked out before the flip below.
                _messengerService.Publish(new BackgroundToggleMessage(this, !layer.IsVisible));
                layer.IsVisible = !layer.IsVisible;
                await RaisePropertyChanged(() => AnyLayerVisible);
            }
            else
            {
                // Data.Visible is the stored value, and IsVisible mirrors it for the view.
                layer.Data.Visible = !layer.Data.Visible;
                layer.IsVisible = layer.Data.Visible;

                if (!layer.Data.Visible)
                {
                    // Only hiding is tracked, not showing.
                    AnalyticsService.Track(AnalyticsConstants.UserEvents.HidLayerEvent, (AnalyticsConstants.Properties.MeasurementIdProperty, Measurement?.Id), (AnalyticsConstants.Properties.MeasurementTypeProperty, Measurement?.Mode.ToString()), (AnalyticsConstants.Properties.StickUsedProperty, Measurement?.StickUsed));
                }

                // A hidden layer does not stay selected. Selection moves to the first visible
                // non-background row. If none is visible, OnSelectedLayer receives null and the
                // selection stays where it was.
                if (!layer.IsVisible && layer.IsSelected)
                    OnSelectedLayer(Layers.FirstOrDefault(x => x.IsBackground == false && x.IsVisible));

                await RaisePropertyChanged(() => AnyLayerVisible);

                _messengerService.Publish(new MeasuringLayersChangedMessage(this));
            }
        }

        /// <summary>
        /// Sets the visibility of all the layers all at once.
        /// </summary>
        /// <returns></returns>
        private async Task OnToggleAllLayerVisibility()
        {
            // If any row is visible, background included, every row is hidden. Only when no row is
            // visible is every row shown.
            var visible = !AnyLayerVisible;

            foreach (var layer in Layers)
            {
                // The background row has no Data, so only its IsVisible changes.
                if (layer?.Data != null)
                    layer.Data.Visible = visible;
                layer.IsVisible = visible;
            }

            await RaisePropertyChanged(() => AnyLayerVisible);

            _messengerService.Publish(new MeasuringLayersChangedMessage(this));
            // The background row changed along with the rest, so its own message is published too.
            _messengerService.Publish(new BackgroundToggleMessage(this, visible));
        }

        /// <summary>
        /// Raises a dialog confirmation for the user before deleting the specified layer.
        /// </summary>
        /// <param name="layer">MeasurementLayer to be deleted</param>
        /// <returns></returns>
        private async Task OnDeleteLayer(MeasurementLayer layer)
        {
            // The base layer can never be deleted. The user only gets an explanation.
            if (layer.IsBase)
            {
                await _dialogService.ShowOkAsync(Localisation.Measurement_Layers_Delete_Base_Dialog_Title, Localisation.Measurement_Layers_Delete_Base_Dialog_Body);
                return;
            }

            await _dialogService.ShowConfirmationCancelAsync(Localisation.Measurement_Layers_Delete_Layer_Dialog_Title,
                                                              Localisation.Measurement_Layers_Delete_Layer_Dialog_Body,
                                                              Localisation.Common_Delete, Localisation.Common_Cancel,
                                                              DialogIcon.None,
                                                              () =>
                                                              {
                                                                  Logger.Singleton.Info(nameof(MeasurementLayersViewModel), $"Deleting Layer {layer.Name}");
                                                                  // The layer is removed from the measurement's list,
                                                                  // then from its result, then from the view's list.
                                                                  // The rebuild further down relies on the result no
                                                                  // longer holding the sub-layer.
                                                                  Measurement.Layers.Remove(layer.Data);
                                                                  Measurement.Result.RemoveSubLayer(layer.Data.Result);
                                                                  Layers.Remove(layer);
                                                                  AnalyticsService.Track(AnalyticsConstants.UserEvents.DeletedLayerEvent, (AnalyticsConstants.Properties.MeasurementIdProperty, Measurement?.Id), (AnalyticsConstants.Properties.NameProperty, Measurement?.Name), (AnalyticsConstants.Properties.MeasurementTypeProperty, Measurement?.Mode.ToString()));
                                                                  // If the stored selection now points past the last
                                                                  // non-background row, the last row is selected.
                                                                  // Otherwise the rows are only renumbered.
                                                                  if (SelectedLayer >= Layers.Count(x => !x.IsBackground))
                                                                      OnSelectedLayer(Layers[Layers.Count - 1]);
                                                                  else
                                                                      UpdateIndicesAndSelected();
                                                                  RaisePropertyChanged(() => AnyLayerVisible);
                                                                  _toastService.Show(Localisation.Measurement_Layers_Delete_Toast, ToastDuration.Short);
                                                                  RebuildPointsInResult();
                                                                  Logger.Singleton.Info(nameof(MeasurementLayersViewModel), $"Deleted Layer {layer.Name}");
                                                                  _messengerService.Publish(new MeasuringLayersChangedMessage(this));
                                                                  return Task.CompletedTask;
                                                              });
        }

        /// <summary>
        /// Raises a dialog confirmation for the user before renaming the specified layer.
        /// </summary>
        /// <param name="layer">MeasurementLayer to be renamed</param>
        /// <returns></returns>
        private async Task OnRenameLayer(MeasurementLayer layer)
        {
            var newName = await _dialogService.ShowInput(Localisation.Measurement_Layers_Dialog_Rename_Layer_Title,
                                                        Localisation.Measurement_Layers_Dialog_Rename_Layer_Body,
                                                        Localisation.Measurement_Layers_Dialog_Rename_Layer_Hint,
                                                        Localisation.Save_key,
                                                        Localisation.Cancel_key, -1, layer.Name);

            // A null or empty answer, as on cancel, leaves the name unchanged.
            if (!string.IsNullOrEmpty(newName))
            {
                // The row and the stored layer are renamed together so the view and the
                // measurement agree.
                layer.Name = newName;
                layer.Data.Name = newName;
                AnalyticsService.Track(AnalyticsConstants.UserEvents.RenamedLayerEvent, (AnalyticsConstants.Properties.MeasurementIdProperty, Measurement?.Id), (AnalyticsConstants.Properties.MeasurementTypeProperty, Measurement?.Mode.ToString()));
                _messengerService.Publish(new MeasuringLayersChangedMessage(this));
            }
        }

        /// <summary>
        /// Closes this view model and reports back to the parent any layers which need to be exported.
        /// </summary>
        /// <param name="layer">MeasurementLayer to be exported</param>
        /// <returns></returns>
        private Task OnExportLayer(MeasurementLayer layer)
        {
            // ExportedLayer is Index minus one. The base row (Index 1) exports as 0 and the first
            // sub-layer (Index 2) as 1.
            return CloseWithResult(new MeasurementLayersViewModelResult
            {
                ExportLayer = true,
                ExportedLayer = layer.Index - 1
            });
        }

        /// <summary>
        /// Changes the selected layer when the user taps the given layer.
        /// </summary>
        /// <param name="layer">Layer selected by the user</param>
        private void OnSelectedLayer(MeasurementLayer layer)
        {
            if (layer == null) return;
            if (layer.IsBackground) return;

            // This stores the row's position among the non-background rows, as Initialize reads
            // it, and the same index is published below. Tapping the base row stores and
            // publishes 0.
            var selectedIndex = Layers.IndexOf(layer);
            // Initialize adds at most one background row, and always first, so at most one is
            // subtracted.
            if (Layers.FirstOrDefault(x => x.IsBackground) != null) selectedIndex--;
            Measurement.SelectedLayer = selectedIndex;
            // Renumbering and the IsSelected flags read SelectedLayer, so they must run after it
            // has been stored.
            UpdateIndicesAndSelected();

            _messengerService.Publish(new SelectedLayersChangedMessage(this, selectedIndex));
        }

        /// <summary>
        /// Rebuilds the result entirely, looking at the existing result and rebuilding the points collection from the layers.
        /// </summary>
        private void RebuildPointsInResult()
        {
            // The value does not change. The assignment matters only for what the ProjectionMode
            // setter does, so it must not be dropped as redundant. It runs after the sub-layer has
            // been removed from the result.
            Measurement.Result.ProjectionMode = Measurement.Result.ProjectionMode;
        }

        /// <summary>
        /// Update the index property for all layers to match their index in the collection, starts at 1 for Base.
        /// Also sets a flag in the layer to indicate if its the currently selected layer.
        /// </summary>
        private void UpdateIndicesAndSelected()
        {
            // Index skips the background row and starts at 1. With rows [background, base,
            // sub-layer], the base gets 1 and the sub-layer gets 2. The background keeps the 0 it
            // was given in Initialize.
            int visibleIndex = 1;
            for (int i = 0; i < Layers.Count(); i++)
            {
                var layer = Layers[i];

                if (layer.IsBackground) continue;

                layer.Index = visibleIndex;
                // IsSelected is compared against the position among non-background rows, which
                // is Index minus one.
                layer.IsSelected = SelectedLayer == visibleIndex - 1;
                visibleIndex++;
            }
        }
    }
}
