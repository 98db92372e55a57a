/*
 * Drives the measurement flow: a caller asks for a mode and type, or for the add-room flow, and
 * the request is stored in fields. The service then navigates to the take-measurement screen, or
 * first to a no-module screen when the device controller reports no module. Result messages from
 * those screens arrive in OnResultReturned. A module added on the no-module screen restarts the
 * stored request; otherwise the outcome is raised through OnMeasurementResult. InMeasurement is
 * true from the request until a result is raised, and StartMeasurement only reads the stored
 * fields, so a request must be saved before it runs.
 */
using System;
using System.Threading.Tasks;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Logging;
using SolsaVel.Core.Messages;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels;
using SolsaVel.Core.ViewModels.Common;
using SolsaVel.Core.ViewModels.Measurement;
using SytaRia.Model;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Services.Interfaces;

namespace SolsaVel.Core.Services
{
    public class MeasurementOnBoardingService : BaseService, IMeasurementOnBoardingService
    {
        private readonly ICalnoFen _deviceController;
        private readonly IMvxNavigationService _navigationService;
        private readonly IAnalyticsService _analyticsService;
        private readonly ITargetInformationService _targetService;
        /// <summary>
        /// The base result the new measurement is layered on; non-null means the flow is a layer,
        /// and it is cleared once a result comes back.
        /// </summary>
        private MeasurementResult _mainLayer = null;
        /// <summary>
        /// Door anchor for the add-room flow; ordinary requests set it to null.
        /// </summary>
        private Anchor? _anchor = null;
        /// <summary>
        /// Mode and type of the stored request; StartMeasurement may rewrite the mode before
        /// navigating.
        /// </summary>
        private MeasurementMode _mode;
        private MeasurementType _type;

        /// <summary>
        /// Raised when a flow finishes; Measurement stays null when the flow ended on the no-module
        /// screen without measuring.
        /// </summary>
        public event EventHandler<TakeMeasurementResult> OnMeasurementResult;

        public bool InMeasurement { get; private set; }

        public MeasurementOnBoardingService(ICalnoFen deviceController, IMvxNavigationService navigationService, IAnalyticsService analyticsService, ITargetInformationService targetService)
        {
            _deviceController = deviceController;
            _navigationService = navigationService;
            _analyticsService = analyticsService;
            _targetService = targetService;
        }

        /// <summary>
        /// Handles result messages from the two screens this service opens; each branch stops
        /// listening before acting, so one navigation yields one handled result.
        /// </summary>
        protected async override Task OnResultReturned(ViewModelResultMessage message)
        {
            if (message.IsFrom<TakeMeasurementViewModel>())
            {
                StopListeningForReturnResults();
                var measurement = message.GetResult<MeasurementResult>(true);
                var parameter = message.Parameters as BaseSkiaViewModelParameter;
                // The layer flag is read before _mainLayer is cleared, so the event describes the
                // request that just ended.
                var isLayer = _mainLayer != null;
                _mainLayer = null;
                // Analytics are skipped when the screen flags the last measurement as cancelled,
                // but the result event still fires.
                if (!TakeMeasurementViewModel.DidCancelLastMeasurement)
                {
                    _analyticsService.TrackMeasurementResult(result: measurement, mode: parameter.Mode, parameter.MeasurementType, asLayer: parameter.Current != null, false);
                }
                InMeasurement = false;
                OnMeasurementResult?.Invoke(this, new TakeMeasurementResult()
                {
                    IsLayer = isLayer,
                    Measurement = measurement
                });
                // Target status is reset only after subscribers have received the result.
                _targetService.ResetTargetsStatus();
            }
            if (message.IsFrom<NoModuleInAccountViewModel>())
            {
                StopListeningForReturnResults();
                var didAddModule = message.GetResult<bool>(true);
                // Either the returned flag or a fresh device check leads to a 750 ms pause between
                // leaving the add-device screen and the next navigation; the flow resumes only if
                // the device controller then reports a module.
                if (didAddModule || _deviceController.HasBravodexModule())
                {
                    await Task.Delay(750);
                    if (_deviceController.HasBravodexModule())
                    {
                        // The stored request starts again, so InMeasurement stays true and no
                        // result is raised yet.
                        await StartMeasurement();
                        return;
                    }
                }
                // Without a module the flow ends here, and the event carries only the layer flag.
                var isLayer = _mainLayer != null;
                _mainLayer = null;
                InMeasurement = false;
                OnMeasurementResult?.Invoke(this, new TakeMeasurementResult()
                {
                    IsLayer = isLayer
                });
            }
        }

        /// <summary>
        /// Listening starts and the request is saved before any navigation, because the returning
        /// result message and StartMeasurement both depend on them.
        /// </summary>
        public Task GoToTakeMeasurementForMode(MeasurementMode mode, MeasurementType type, MeasurementResult currentResultForLayers = null)
        {
            InMeasurement = true;
            StartListeningForReturnResults();
            SaveRequest(mode, type, currentResultForLayers);
            if (!_deviceController.HasBravodexModule())
            {
                return _navigationService.Navigate<NoModuleInAccountViewModel>();
            }
            return StartMeasurement();
        }

        /// <summary>
        /// Works like GoToTakeMeasurementForMode but stores a floor-plan add-room request built on
        /// the current result and the door anchor.
        /// </summary>
        public Task GoToAddRoomFlow(Anchor doorAnchor, MeasurementResult currentResult)
        {
            InMeasurement = true;
            StartListeningForReturnResults();
            SaveAddRoomRequest(doorAnchor, currentResult);
            if (!_deviceController.HasBravodexModule())
            {
                return _navigationService.Navigate<NoModuleInAccountViewModel>();
            }
            return StartMeasurement();
        }

        /// <summary>
        /// The module is checked again; with none present, nothing is tracked or opened and a
        /// completed task is returned.
        /// </summary>
        private Task StartMeasurement()
        {
            if (_deviceController.HasBravodexModule())
            {
                _analyticsService.Track(AnalyticsConstants.UserEvents.StartedMeasurementEvent,
                    (AnalyticsConstants.Properties.MeasurementTypeProperty, _type.ToFriendlyString()),
                    (AnalyticsConstants.Properties.PathTypeProperty, MeasurementModeOptionSettings.DefaultPathType.ToString()),
                    (AnalyticsConstants.Properties.StickUsedProperty, MeasurementModeOptionSettings.UseBravodexStick));
                // If we are currently measuring an object - force the do anything to object mode!
                if (_mode == MeasurementMode.Object)
                {
                    MeasurementModeOptionSettings.MMO_Distance_Projection = MeasurementModeOptionSettings.DistanceProjectionGradient;
                }

                // Angle between lines is started as angle between surfaces; the stored _mode is
                // overwritten, so a later restart of this request uses the new mode too.
                if (_mode == MeasurementMode.AngleBetweenLines)
                {
                    _mode = MeasurementMode.AngleBetweenSurfaces;
                }
                // Exceptions thrown while building the parameter or starting navigation are
                // logged, and the method falls through to a completed task.
                try
                {
                    StartListeningForReturnResults();
                    // The parameter bundles the stored mode, type, layer base and anchor for the
                    // screen.
                    var parameter = BaseSkiaViewModelParameter.Inflate(_mode, _type, _mainLayer, _anchor);

                    return _navigationService.Navigate<TakeMeasurementViewModel, BaseSkiaViewModelParameter>(parameter);
                }
                catch (TaskCanceledException)
                {
                    Logger.Singleton.Warn(nameof(MeasurementOnBoardingService), $"On Boarding measurement was cancelled.");
                }
                catch(Exception e)
                {
                    Logger.Singleton.Error(nameof(MeasurementOnBoardingService), $"Error during on boarding measurement - {e.Message}");
                    Logger.Singleton.LogException(e);
                }
            }
            return Task.CompletedTask;
        }

        private void SaveRequest(MeasurementMode mode, MeasurementType type, MeasurementResult currentResultForLayers = null)
        {
            _mode = mode;
            _type = type;
            _mainLayer = currentResultForLayers;
            // The anchor is cleared so that an earlier add-room request cannot carry over into an
            // ordinary one.
            _anchor = null;
        }

        private void SaveAddRoomRequest(Anchor doorAnchor, MeasurementResult currentResult)
        {
            _mode = MeasurementMode.Floorplan;
            _type = MeasurementType.FloorPlanAddRoom;
            _mainLayer = currentResult;
            _anchor = doorAnchor;
        }
    }
}
