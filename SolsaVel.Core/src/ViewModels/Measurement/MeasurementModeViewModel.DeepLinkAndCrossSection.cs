/*
 * Routes deep-link messages into measurement state and handles the two-step cross-section flow on
 * the measurement screen. A Start message keeps the link's query, which can clear the previous
 * result, apply decoded targets and start an API measurement. Any other state drops the query.
 * OnShowCrossSectionCommand switches to cross-section mode and moves the current selection into
 * EditStartPoint and EditStartLayer. OnSetStartTapped later reads those values together with the
 * new selection, so the command has to run before the confirm tap. The same confirm path either
 * moves the layer's start point or opens the cross-section page.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.DeepLink.Models;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.Target;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Dialogs;
using MvvmCross.ViewModels;
using SkiaSharp;
using BravaFen;
using MvvmCross;
using MvvmCross.Commands;
using CancellationToken = System.Threading.CancellationToken;
using IList = System.Collections.IList;
using OneSignalSDK.DotNet.Core.Models;
using SolsaVel.Core.Exceptions;
using MvvmCross.Binding.Extensions;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using SolsaVel.Core.Settings;
using System.Reflection.Metadata;
using SolsaVel.Core.RibbonState;
using WW.Cad.Drawing.Autocad;
using WW.Cad.IO;
using WW.Drawing.Svg;

namespace SolsaVel.Core.ViewModels.Measurement {
    public partial class MeasurementModeViewModel : BaseSkiaViewModel,
        ISkiaResultViewModel,
        IRibbonView,
        IRibbonViewModel,
        IRibbonFile,
        IRibbonEdit,
        IRibbonEditBasic,
        IRibbonLayers,
        IRibbonFloor {
        public async void OnDeepLinkMessage(DeepLinkMessage message) {
            Logger.Singleton.Info(nameof(MeasurementModeViewModel), $"OnDeepLinkMessage: message.State = {message.State}");
            Logger.Singleton.Flush();
            // Only a Start message keeps its query; Finish and any other state set it to null,
            // which ends API mode for the property refreshes below.
            _deepLinkQuery = message?.State switch {
                DeepLinkState.Start => message.Query,
                DeepLinkState.Finish => null,
                _ => null
            };
            await RaisePropertyChanged(() => IsAppApiMode);
            await RaisePropertyChanged(() => AppApiName);

            // Runs before any new measurement starts, so the old result is cleared first.
            if (_deepLinkQuery?.ClearLastMeasurement == true) {
                await ClearResult();
            }

            // A measurement starts only when the link is a Start and its query carries a Mode.
            if (message.State == DeepLinkState.Start && _deepLinkQuery?.Mode is { } measurementMode) {
                // Targets are applied only when at least one was decoded, and before
                // StartMeasurement so they are in place when it begins.
                if (_deepLinkQuery?.DecodedTargets?.Any() is true) _targetModeService.SetTargetStatus(_deepLinkQuery.DecodedTargets);
                await StartMeasurement(measurementMode, MeasurementType.API);
            }
        }

        private async Task OnSetStartTapped() {
            if (IsBusy) return;
            bool wasSetStart = true;
            IsBusy = true;
            await RaisePropertyChanged(() => CanFinishEditMode);
            MeasurementResultLayer selectedLayer = GetSelectedLayer();
            BravodexResult? measurement = selectedLayer?.Result;
            MeasurementResultLayer? editStartLayerInfo = null;
            // A negative EditStartLayer means no layer was recorded, so editStartLayerInfo stays
            // null.
            if (EditStartLayer >= 0) {
                editStartLayerInfo = GetEditStartLayer();
            }
            // Needs a result, a selected point and a recorded start point. In Start mode the
            // selected point must differ from EditStartPoint: with both at 3, nothing is set and
            // the flow goes straight to FinishEditModeConfirm. Cross-section mode accepts the same
            // point.
            if (measurement is not null && SelectedPoint >= 0 && EditStartPoint >= 0 &&
                (CurrentEditMode == EditMode.CrossSection || SelectedPoint != EditStartPoint)) {
                try {
                    EditMode currentEditMode = CurrentEditMode;
                    switch (currentEditMode) {
                        case EditMode.Start:
                            Logger.Singleton.Info(nameof(MeasurementModeViewModel),
                                $"Setting Start Point to {SelectedPoint} from {EditStartPoint} in layer {selectedLayer.Name}");
                            // The start moves to the selected point, and the Skia result is
                            // rebuilt so the drawing reflects the new order.
                            measurement.SetStartPoint(measurement.Points[SelectedPoint]);
                            RebuildSkiaResult(true);
                            _toastService.Show(Localisation.Measurement_Set_Start_Confirm_Toast,
                                ToastDuration.Short);
                            Logger.Singleton.Info(nameof(MeasurementModeViewModel),
                                $"Set Start Point to {SelectedPoint} from {EditStartPoint} for layer {selectedLayer.Name}");
                            break;
                        case EditMode.CrossSection:
                            Logger.Singleton.Info(nameof(MeasurementModeViewModel),
                                $"Showing Cross Section for {EditStartPoint} in layer {editStartLayerInfo.Name} to {SelectedPoint} in layer {selectedLayer.Name}");
                            AnalyticsService.Track(AnalyticsConstants.UserEvents.ViewedCrossSectionEvent, 
                                (AnalyticsConstants.Properties.MeasurementIdProperty, CurrentDrawingData?.Measurement?.Id), 
                                (AnalyticsConstants.Properties.MeasurementTypeProperty, CurrentDrawingData?.Measurement?.Mode.ToString()),
                                (AnalyticsConstants.Properties.StickUsedProperty, CurrentDrawingData?.Measurement?.StickUsed),
                                (AnalyticsConstants.Properties.ViewProperty, AnalyticsConstants.Values.PlanViewValue));
                            // The start layer and point come from OnShowCrossSectionCommand, and
                            // the end values come from the current selection.
                            await NavigationService.Navigate<MeasurementCrossSectionViewModel, MeasurementCrossSectionParameters?>(new MeasurementCrossSectionParameters(){Measurement = CurrentSkiaResult, SelectedStartLayer = EditStartLayer, SelectedStartPoint = EditStartPoint, SelectedEndLayer = SelectedLayer, SelectedEndPoint = SelectedPoint } );
                            // Returning here skips FinishEditModeConfirm, so edit mode is not
                            // finished when the cross-section page opens.
                            return;
                        default:
                            break;
                    }
                }
                catch (Exception e) {
                    // Errors are logged and swallowed, and the flow still reaches
                    // FinishEditModeConfirm.
                    Logger.Singleton.LogSilentException(e);
                    Logger.Singleton.Error(nameof(MeasurementModeViewModel),
                        $"Error trying to set {CurrentEditMode}");
                }
            }
            // Reached after a start change, an unhandled mode, unmet preconditions or a caught
            // error.
            await FinishEditModeConfirm(wasSetStart);
        }

        public async Task OnShowCrossSectionCommand(bool viaFab = false) {
            // viaFab is used only in this analytics event.
            AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedCrossSectionEvent, 
                (AnalyticsConstants.Properties.ViaFab, viaFab),
                (AnalyticsConstants.Properties.MeasurementIdProperty, CurrentDrawingData?.Measurement?.Id), 
                (AnalyticsConstants.Properties.MeasurementTypeProperty, CurrentDrawingData?.Measurement?.Mode.ToString()),
                (AnalyticsConstants.Properties.StickUsedProperty, CurrentDrawingData?.Measurement?.StickUsed));
            CurrentEditMode = EditMode.CrossSection;
            // Edge selection is blocked so that the end of the cross-section can only be picked as
            // a point.
            if (SelectableRenderer is not null) SelectableRenderer.BlockEdgeSelection = true;
            
            // The current selection becomes the cross-section start. Clearing the selection makes
            // the user pick the end point, which OnSetStartTapped then reads as SelectedPoint.
            EditStartPoint = SelectedPoint;
            EditStartLayer = SelectedLayer;
            SelectedPoint = -1;
            SelectedEdge = -1;
            SelectedPath = -1;
            // The renderer is invalidated and bindings are refreshed so the cleared selection and
            // the new mode show straight away.
            Renderer?.Invalidate();
            await RaisePropertyChanged(() => CurrentEditMode);
            await RaisePropertyChanged(() => CanFinishEditMode);
            await RaisePropertyChanged(() => Redraw);
            RefreshRibbonItems();
        }
        
    }
}
