/*
 * Decides what the app shows at launch and walks the user through onboarding, after a one-time
 * setup of several services. The onboarding position is an enum stage kept in the static
 * OnBoardingSettings. The Go* methods move that stage, and GoToCurrentStage maps it to a screen.
 * Stages that don't apply are skipped by rewriting the stage and either jumping to another case or
 * advancing again. Reaching a stage the switch doesn't list finishes onboarding and leads to the
 * measurement screen. The DidSignOut subscription made in the constructor clears Complete and
 * onboarding progress, so the next Start begins again.
 */
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Bluetooth.Models;
using SolsaVel.Core.Bluetooth.Services;
using SolsaVel.Core.Components.Token;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services.Interfaces;
using SolsaVel.Core.Services.Models.Firmware;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels;
using SolsaVel.Core.ViewModels.AppStartup;
using SolsaVel.Core.ViewModels.Measurement;
using SolsaVel.Core.ViewModels.BravodexDevice;
using SolsaVel.Core.ViewModels.OnBoarding;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Navigation;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace SolsaVel.Core.Services
{
    public class AppStartupService : IAppStartupService
    {
        private readonly ILoginController _loginController;
        private readonly ICalnoFen _deviceController;
        
        private readonly ITutorialService _tutorialService;
        private readonly IMvxNavigationService _navigationService;

        private readonly IBluetoothService _bluetoothService;
        private readonly IBluetoothFirmwareStatusService _bluetoothFirmwareStatusService;
        private readonly IAnalyticsService _analyticsService;
        
        private readonly IPushNotificationService _pushNotificationService;

        private readonly ISecureStorageService _secureStorageService;

        private readonly ITokenComponent _tokenComponentService;
        private readonly IAuthenticationService _authenticationService;

        /// <summary>
        /// Static, so it is shared by every instance, but _setupComplete is an instance field: it
        /// serialises SetupLastChance calls and only lets them skip work within one instance.
        /// </summary>
        private static readonly SemaphoreSlim Queue = new(1, 1);

        /// <summary>
        /// True only after Start or GoToCurrentStage take the path to the measurement screen; Start
        /// and sign-out set it back to false.
        /// </summary>
        public bool Complete { get; private set; }

        /// <summary>
        /// Set only after all five setup calls return without throwing. If any call throws, it
        /// stays false, and the next SetupLastChance re-runs every call, including those that
        /// already succeeded.
        /// </summary>
        private bool _setupComplete = false;

        /// <summary>
        /// Completed with true on the first successful setup. A failed setup neither faults nor
        /// cancels it, so anyone awaiting it keeps waiting until a later run succeeds.
        /// </summary>
        public TaskCompletionSource<bool> SetupCompletionSource { get; set; } = new TaskCompletionSource<bool>();

        public AppStartupService(
            ILoginController loginController, 
            ICalnoFen deviceController, 
            ITutorialService tutorialService, 
            IMvxNavigationService navigationService, 
            IBluetoothService bluetoothService,
            IBluetoothFirmwareStatusService bluetoothFirmwareStatusService,
            IAnalyticsService analyticsService,
            IPushNotificationService pushNotificationService,
            ISecureStorageService secureStorageService,
            ITokenComponent tokenComponentService,
            IAuthenticationService authenticationService)
        {
            _loginController = loginController;
            _deviceController = deviceController;
            _tutorialService = tutorialService;
            _navigationService = navigationService;
            _bluetoothService = bluetoothService;
            _bluetoothFirmwareStatusService = bluetoothFirmwareStatusService;
            _analyticsService = analyticsService;
            _pushNotificationService = pushNotificationService;
            _secureStorageService = secureStorageService;
            _tokenComponentService = tokenComponentService;
            _authenticationService = authenticationService;

            // Hooked in the constructor so every sign-out resets onboarding state without the
            // caller doing anything.
            _loginController.DidSignOut += OnSignOut;
        }

        public async Task SetupLastChance()
        {
            Logger.Singleton.Info(nameof(AppStartupService), "SetupLastChance starting.");

            // Waits with no timeout or cancellation; the finally block releases the slot even on
            // the early return for a completed setup.
            await Queue.WaitAsync();

            try
            {
                if (_setupComplete)
                {
                    Logger.Singleton.Warn(nameof(AppStartupService), "SetupLastChance being called, but setup appears completed. Skipping.");
                    return;
                }

                // The calls run one after another in this order, each awaited except the push
                // notification one, which is synchronous. An exception from any call skips all the
                // calls after it.
                await _analyticsService.SetupLastChance();
                _pushNotificationService.SetupLastChance();
                await _secureStorageService.SetupLastChance();
                await _tokenComponentService.SetupLastChance();
                await _authenticationService.SetupLastChance();

                Logger.Singleton.Info(nameof(AppStartupService), $"SetupLastChance Complete!");

                _setupComplete = true;
                SetupCompletionSource?.TrySetResult(true);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the caller's task still completes
                // normally and it cannot tell a failed setup from a successful one.
                Logger.Singleton.Error(nameof(AppStartupService), $"Exception during SetupLastChance -> {ex.Message}");
                Logger.Singleton.LogException(ex);
            }
            finally
            {
                Queue.Release();
            }
        }

        private void OnSignOut(object sender, EventArgs e)
        {
            Complete = false;
            // The settings reset runs first, then ResetOnBoarding sets its own flags explicitly,
            // so those values are known whatever Reset leaves behind.
            OnBoardingSettings.Reset();
            ResetOnBoarding();
        }

        private void ResetOnBoarding()
        {
            // These static flags are shared by every instance of each onboarding screen, so they
            // are cleared here to make each screen start with continue disabled.
            OnBoardingReferencePointViewModel.EnableContinue = false;
            OnBoardingHowToMeasureOneViewModel.EnableContinue = false;
            OnBoardingHowToMeasureTwoViewModel.EnableContinue = false;
            OnBoardingHowToMeasureThreeViewModel.EnableContinue = false;
            OnBoardingHowToMeasureFourViewModel.EnableContinue = false;
            OnBoardingHowToMeasureFiveViewModel.EnableContinue = false;
            OnBoardingHowToMeasureSixViewModel.EnableContinue = false;
            OnBoardingHowToMeasureSevenViewModel.EnableContinue = false;
            OnBoardingAlmostFinishedViewModel.EnableContinue = false;
            MeasurementModeOptionSettings.HasMeasuredBefore = false;

            OnBoardingSettings.HasFinishedOnBoarding = false;
            OnBoardingSettings.IgnoreOnBoardingStageOnStartup = false;

            // Re-enables every tutorial for the next time onboarding runs.
            _tutorialService.ResetAll();
        }

        public Task Start()
        {
            Complete = false;

            // The crash flag is read and cleared first. Only the path that reaches the measurement
            // screen restores it; the welcome and onboarding paths leave it false.
            var hasCrashed = AppDeviceSettings.HasCrashed;
            AppDeviceSettings.HasCrashed = false;

            // With no signed-in user, all onboarding progress is discarded and the welcome screen
            // is shown, with the stage set to None.
            if (_loginController.CurrentUser == null)
            {
                ResetOnBoarding();
                OnBoardingSettings.OnBoardingStage = OnBoardingSettings.Stage.None;
                return _navigationService.Navigate<WelcomeViewModel>();
            }

            // This relies on the enum's declaration order: any stage declared before Tutorials
            // counts as unfinished. Partial progress is thrown away, and onboarding restarts at
            // HaveYouUsed unless the ignore flag is set.
            if (OnBoardingSettings.OnBoardingStage < OnBoardingSettings.Stage.Tutorials && !OnBoardingSettings.IgnoreOnBoardingStageOnStartup)
            {
                ResetOnBoarding();
                OnBoardingSettings.OnBoardingStage = OnBoardingSettings.Stage.HaveYouUsed;
                return GoToCurrentStage();
            }

            // Stage Tutorials re-enables tutorials and Finish skips them. Any other stage at or
            // past Tutorials, or an earlier one with the ignore flag set, changes neither.
            if (OnBoardingSettings.OnBoardingStage == OnBoardingSettings.Stage.Tutorials)
            {
                _tutorialService.ResetAll();
            }
            else if (OnBoardingSettings.OnBoardingStage == OnBoardingSettings.Stage.Finish)
            {
                _tutorialService.SkipTutorials();
            }
            Complete = true;
            // The stage is forced to Finish even when it was Tutorials, so the tutorial choice
            // above is made only once.
            OnBoardingSettings.OnBoardingStage = OnBoardingSettings.Stage.Finish;
            AppDeviceSettings.HasCrashed = hasCrashed;

            Logger.Singleton.Trace(nameof(AppStartupService), $"Start(): completed; IsActive={MeasurementModeViewModel.IsActive}");
            Logger.Singleton.Flush();

            return _navigationService.Navigate<MeasurementModeViewModel, BaseSkiaViewModelParameter>(BaseSkiaViewModelParameter.FromMode(MeasurementMode.MultiPath));
        }

        public Task GoToOnBoardingStart()
        {
            // Resets to None and then advances by one, so onboarding begins at whatever stage is
            // declared right after None.
            OnBoardingSettings.OnBoardingStage = OnBoardingSettings.Stage.None;
            OnBoardingSettings.HasFinishedOnBoarding = false;
            return GoToNextStage();
        }

        public Task GoToNextStage()
        {
            // Enum arithmetic with no bounds check. A value past the last listed stage matches no
            // case, so GoToCurrentStage's default branch finishes onboarding.
            OnBoardingSettings.OnBoardingStage += 1;
            return GoToCurrentStage();
        }

        // Moves the stage by the given count (back for a negative one) and shows it.
        public Task TriggerNewOnBoarding(int stages = 1)
        {
            OnBoardingSettings.OnBoardingStage += stages;
            return GoToCurrentStage();
        }

        /// <summary>
        /// Only changes the stored stage; it doesn't navigate and returns an already completed
        /// task.
        /// </summary>
        public Task GoBackStage()
        {
            OnBoardingSettings.OnBoardingStage -= 1;

            // When a module is present, GoToCurrentStage skips forward past MoasureOne and
            // ConnectDevice. Stepping back one more here avoids landing on a stage that would be
            // skipped at once. Only one extra step is taken, whatever the previous stage is.
            if (OnBoardingSettings.OnBoardingStage is OnBoardingSettings.Stage.ConnectDevice or OnBoardingSettings.Stage.TurnOnMethod or OnBoardingSettings.Stage.MoasureOne)
            {
                if (_deviceController.CurrentModule() is { })
                    OnBoardingSettings.OnBoardingStage -= 1;
            }

            return Task.CompletedTask;
        }

        public Task GoToCurrentStage()
        {
            // Several cases overwrite the stage before jumping to another case, so the stored
            // stage always names the screen actually shown.
            switch (OnBoardingSettings.OnBoardingStage)
            {
                case OnBoardingSettings.Stage.HaveYouUsed:
                {
                    return _navigationService.Navigate<OnBoardingHaveUsedBravodexViewModel>();
                }

                case OnBoardingSettings.Stage.MoasureOne:
                {
                    // With a module connected, the device-introduction screen is skipped and the
                    // stage becomes Permissions, so the Permissions screen is shown.
                    if (_deviceController.CurrentModule() is { })
                        OnBoardingSettings.OnBoardingStage = OnBoardingSettings.Stage.Permissions;
                    else
                        return _navigationService.Navigate<OnBoardingBravodexOneViewModel>();
                    goto case OnBoardingSettings.Stage.Permissions;
                }

                case OnBoardingSettings.Stage.Permissions:
                {
                    return _navigationService.Navigate<OnBoardingPermissionsViewModel>();
                }

                case OnBoardingSettings.Stage.ConnectDevice:
                {
                    // With no module, the connect screen is shown; with one, the stage jumps to
                    // ReferencePoint and that case's rules decide what comes next.
                    if (_deviceController.CurrentModule() is null)
                        return _navigationService.Navigate<OnBoardingConnectDeviceViewModel>();

                    OnBoardingSettings.OnBoardingStage = OnBoardingSettings.Stage.ReferencePoint;
                    goto case OnBoardingSettings.Stage.ReferencePoint;
                }

                case OnBoardingSettings.Stage.TurnOnMethod:
                {
                    // Runs on a thread-pool thread, so the firmware queries and the navigation
                    // both happen off the caller's thread. CancellationToken.None means the
                    // queries are never cancelled from here.
                    return Task.Run(async () =>
                    {
                        var firmware = await _bluetoothFirmwareStatusService.GetCurrentFirmwareVersionAsync(CancellationToken.None);
                        // The screen is a candidate only for BravodexOne hardware whose firmware
                        // is at least RotateSupportEnabled. The double-tap level is queried only
                        // when both hold.
                        var showTurnOnMethodScreen = firmware >= FirmwareVersion.RotateSupportEnabled && firmware.Sku == BluetoothConstants.BravodexSku.BravodexOne;

                        if (showTurnOnMethodScreen)
                        {
                            var doubleTapLevel = await _bluetoothFirmwareStatusService.GetCurrentDoubleTapLevelAsync(CancellationToken.None);
                            // The screen is also dropped when the level is already Rotate or is
                            // the enum's default. For example, BravodexOne at RotateSupportEnabled
                            // with level Rotate skips straight to the next stage.
                            showTurnOnMethodScreen &= doubleTapLevel != DoubleTapLevel.Rotate && doubleTapLevel != default(DoubleTapLevel);
                        }

                        // Built before the branch but used only when the screen is shown.
                        var param = new ChangeTurnOnMethodParameter(_deviceController.CurrentModule(), Context.OnBoarding);

                        if (!showTurnOnMethodScreen)
                        {
                            _bluetoothService?.Cancel(null);
                            await GoToNextStage();
                        }
                        else
                        {
                            await _navigationService.Navigate<ChangeTurnOnMethodViewModel, ChangeTurnOnMethodParameter>(param);
                        }
                    });
                }

                case OnBoardingSettings.Stage.ReferencePoint:
                {
                    // The reference-point screen is shown to completely new users or after
                    // onboarding has finished. Otherwise the stage jumps to Units. On that path
                    // HasFinishedOnBoarding is false, so the Units screen is always shown.
                    if (OnBoardingSettings.OnBoardingChoice == OnBoardingSettings.OnBoardingChoiceEnum.CompletelyNew || OnBoardingSettings.HasFinishedOnBoarding)
                    {
                        return _navigationService.Navigate<OnBoardingReferencePointViewModel>();
                    }
                    else
                    {
                        OnBoardingSettings.OnBoardingStage = OnBoardingSettings.Stage.Units;
                        goto case OnBoardingSettings.Stage.Units;
                    }
                }

                // The how-to-measure stages have no skip rules; each shows its screen directly.
                case OnBoardingSettings.Stage.HowToMeasureOne:
                {
                    return _navigationService.Navigate<OnBoardingHowToMeasureOneViewModel>();
                }

                case OnBoardingSettings.Stage.HowToMeasureTwo:
                {
                    return _navigationService.Navigate<OnBoardingHowToMeasureTwoViewModel>();
                }

                case OnBoardingSettings.Stage.HowToMeasureThree:
                {
                    return _navigationService.Navigate<OnBoardingHowToMeasureThreeViewModel>();
                }

                case OnBoardingSettings.Stage.HowToMeasureFour:
                {
                    return _navigationService.Navigate<OnBoardingHowToMeasureFourViewModel>();
                }

                case OnBoardingSettings.Stage.HowToMeasureFive:
                {
                    return _navigationService.Navigate<OnBoardingHowToMeasureFiveViewModel>();
                }

                case OnBoardingSettings.Stage.HowToMeasureSix:
                {
                    return _navigationService.Navigate<OnBoardingHowToMeasureSixViewModel>();
                }

                case OnBoardingSettings.Stage.HowToMeasureSeven:
                {
                    return _navigationService.Navigate<OnBoardingHowToMeasureSevenViewModel>();
                }

                case OnBoardingSettings.Stage.AlmostFinished:
                {
                    return _navigationService.Navigate<OnBoardingAlmostFinishedViewModel>();
                }

                case OnBoardingSettings.Stage.Units:
                {
                    // Once onboarding has finished, Units is skipped by advancing another stage.
                    if (OnBoardingSettings.HasFinishedOnBoarding)
                        return GoToNextStage();
                    return _navigationService.Navigate<OnBoardingUnitsViewModel>();
                }

                case OnBoardingSettings.Stage.TimerBar:
                {
                    // The timer bar is shown only if onboarding is unfinished, the choice isn't
                    // NoModule, and a current module exists with IsProModule true. A null module
                    // matches the "is not" pattern and is skipped.
                    if (OnBoardingSettings.HasFinishedOnBoarding || OnBoardingSettings.OnBoardingChoice == OnBoardingSettings.OnBoardingChoiceEnum.NoModule || _deviceController.CurrentModule() is not { IsProModule: true })
                        return GoToNextStage();
                    else
                    {
                        // Built through the IoC container so Context can be set on the instance
                        // before navigating to it.
                        var vm = Mvx.IoCProvider.IoCConstruct<OnBoardingTimerBarViewModel>();
                        vm.Context = Context.OnBoarding;
                        return _navigationService.Navigate(vm);
                    }
                }

                default:
                {
                    // Reached for Finish, Tutorials, and any stage value the switch doesn't list,
                    // including None and values past the end.
                    if (OnBoardingSettings.OnBoardingStage == OnBoardingSettings.Stage.Finish || OnBoardingSettings.HasFinishedOnBoarding)
                    {
                        _tutorialService.SkipTutorials();
                    }
                    else if (OnBoardingSettings.OnBoardingStage == OnBoardingSettings.Stage.Tutorials)
                    {
                        // Tutorials are kept for CompletelyNew and NewToPRO users; every other
                        // choice skips them.
                        if (OnBoardingSettings.OnBoardingChoice == OnBoardingSettings.OnBoardingChoiceEnum.CompletelyNew || OnBoardingSettings.OnBoardingChoice == OnBoardingSettings.OnBoardingChoiceEnum.NewToPRO)
                            _tutorialService.ResetAll();
                        else
                            _tutorialService.SkipTutorials();
                    }

                    Complete = true;
                    OnBoardingSettings.OnBoardingStage = OnBoardingSettings.Stage.Finish;

                    MvxPresentationHint hint;

                    // If onboarding had already finished before this pass, the stack is popped
                    // back to the existing measurement screen instead of pushing a new one.
                    if (OnBoardingSettings.HasFinishedOnBoarding)
                    {
                        hint = new MvxPopPresentationHint(typeof(MeasurementModeViewModel), true);
                        OnBoardingSettings.IgnoreOnBoardingStageOnStartup = false;
                        return _navigationService.ChangePresentation(hint);
                    }

                    // Only a first completion reaches this line. Setting the flag makes later
                    // passes skip Units and TimerBar, show ReferencePoint, and pop back rather
                    // than navigate.
                    OnBoardingSettings.HasFinishedOnBoarding = true;
                    OnBoardingSettings.IgnoreOnBoardingStageOnStartup = false;
                    return _navigationService.Navigate<MeasurementModeViewModel, BaseSkiaViewModelParameter>(BaseSkiaViewModelParameter.FromMode(MeasurementMode.MultiPath));
                }
            }
        }
    }
}
