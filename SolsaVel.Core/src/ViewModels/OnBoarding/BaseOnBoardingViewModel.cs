/*
 * Holds the navigation parameters for onboarding screens and the base view model that moves
 * between onboarding stages. Finish goes forward through the startup service's GoToNextStage. Back
 * sets _isGoingBack, usually steps the startup service back a stage, and then calls Close, which
 * only closes the screen for real while that flag is set. Any other Close marks onboarding
 * finished and advances the startup service instead. Each screen uses one of the two constructors,
 * so either the device controller or the account service is set, and HasProModule reads modules
 * from whichever one is present.
 */
using SolsaVel.Core.Api.Models;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Helpers;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib;
using SolsaVel.Core.SkiaLib.OnBoardingTutorials;

using MvvmCross.Commands;
using MvvmCross.Navigation;

using SkiaSharp;

using System;
using System.Linq;
using System.Threading.Tasks;

namespace SolsaVel.Core.ViewModels.OnBoarding
{
    /// <summary>
    /// Passed when navigating to an onboarding screen. ToString lists both flags, for example
    /// "IsAppStartup = True, LaunchedFromHelpMenu = False".
    /// </summary>
    public class OnBoardingViewModelParameter
    {
        public bool IsAppStartup { get; set; }
        public bool LaunchedFromHelpMenu { get; set; }

        public override string ToString() => $"IsAppStartup = {IsAppStartup}, LaunchedFromHelpMenu = {LaunchedFromHelpMenu}";
    }

    /// <summary>
    /// Adds the stage to open, and ToString appends it to the base text, for example "..., Stage =
    /// Finish".
    /// </summary>
    public class OnBoardingSetStageViewModelParameter : OnBoardingViewModelParameter
    {
        public OnBoardingSettings.Stage Stage { get; set; }

        public override string ToString() => $"{base.ToString()}, Stage = {Stage}";
    }

    public abstract class BaseOnBoardingViewModel : BaseViewModel<OnBoardingViewModelParameter>
    {
        protected readonly ICalnoFen _deviceController;
        protected readonly IAppStartupService _appStartupService;
        protected readonly IAccountService _accountService;

        protected abstract string AnalyticsPageClosedId { get; }

        private IMvxCommand _onFinishCommand;
        /// <summary>
        /// The finish command can execute only while CanContinue is true.
        /// </summary>
        public IMvxCommand OnFinishCommand => _onFinishCommand ?? (_onFinishCommand = new MvxAsyncCommand(OnFinish, () => CanContinue));

        /// <summary>
        /// Tells Close whether the current close was started by OnBack.
        /// </summary>
        protected bool _isGoingBack = false;

        private MvxAsyncCommand _backCommand;
        public override MvxAsyncCommand BackCommand => _backCommand ?? (_backCommand = new MvxAsyncCommand(OnBack));

        public bool CanContinue
        {
            get => _canContinue;
            set => SetProperty(ref _canContinue, value, nameof(CanContinue));
        }

        private bool _canContinue = true;

        protected BaseOnBoardingViewModel(ICalnoFen deviceController, IAppStartupService appStartupService, IMvxNavigationService navigationService) : base(navigationService)
        {
            _deviceController = deviceController;
            _appStartupService = appStartupService;
        }

        protected BaseOnBoardingViewModel(IAccountService accountService, IAppStartupService appStartupService, IMvxNavigationService navigationService) : base(navigationService)
        {
            _accountService = accountService;
            _appStartupService = appStartupService;
        }

        protected async Task OnBack()
        {
            _isGoingBack = true;

            // When onboarding has been completed before and the stage is ReferencePoint, the
            // screen just closes. In every other case the startup service steps back a stage
            // first.
            if (OnBoardingSettings.HasFinishedOnBoarding)
            {
                if (OnBoardingSettings.OnBoardingStage == OnBoardingSettings.Stage.ReferencePoint)
                {
                    await Close();
                }
                else
                {
                    await _appStartupService.GoBackStage();
                    await Close();
                }
            }
            else
            {
                await _appStartupService.GoBackStage();
                await Close();
            }
        }

        /// <summary>
        /// A close not started by OnBack finishes onboarding. The stage is set to Finish, the stage
        /// is flagged to be ignored on the next startup, and the startup service moves on without a
        /// base close.
        /// </summary>
        protected override async Task Close()
        {
            if (!_isGoingBack)
            {
                OnBoardingSettings.OnBoardingStage = OnBoardingSettings.Stage.Finish;
                OnBoardingSettings.IgnoreOnBoardingStageOnStartup = true;
                await _appStartupService.GoToNextStage();
            }
            else
            {
                await base.Close();
                // The flag is cleared after the base close, so the next close goes back to
                // finishing onboarding.
                _isGoingBack = false;
            }
        }

        protected virtual Task OnFinish() => OnNextStage();

        protected virtual Task OnNextStage() => _appStartupService.GoToNextStage();

        protected bool HasProModule()
        {
            // Modules come from the device controller when it has them, otherwise from the account
            // service, and null from both counts as no pro module. The developer setting forces
            // true either way.
            return ((_deviceController?.CurrentModules ?? _accountService?.CurrentModules)?.Any(x => x.IsProModule) ?? false) || DeveloperSettings.PretendM2ProSelected;
        }
    }
}
