/*
 * Help menu view model that logs an analytics event whenever its view appears, then closes with
 * one MeasurementHelpResult naming the user's chosen help topic. Each public command is built
 * lazily and bound to one private handler. Every handler closes with its own result, so the code
 * that opened this screen acts on the choice. All handlers except the learn-basics one also log
 * their own event before closing. The learn-basics handler instead rewrites static onboarding
 * settings before it closes.
 */
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.OnBoarding;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System.Threading.Tasks;

namespace SolsaVel.Core.ViewModels.Measurement;

/// <summary>
/// The generic argument is the type handed back to the opener through CloseWithResult; every exit
/// path in this class supplies one of its values.
/// </summary>
public class MeasurementHelpViewModel : BaseViewModelReturn<MeasurementHelpResult>

{
    private readonly IBrowserService _browserService;
    private readonly IAppStartupService _appStartupService;

    private IMvxAsyncCommand? _learnTheBasicCommand;
    private IMvxAsyncCommand? _tutorialCommand;
    private IMvxAsyncCommand? _userGuideCommand;
    private IMvxAsyncCommand? _helpCenterCommand;
    private IMvxAsyncCommand? _pathsCommand;
    private IMvxAsyncCommand? _screenGuideCommand;
    private IMvxAsyncCommand? _emailSupportCommand;

    public override bool WaitToFullyClose => true;

    /// <summary>
    /// The ??= operator creates each command on first read and caches it, so repeated binding reads
    /// get the same instance rather than a fresh command.
    /// </summary>
    public IMvxAsyncCommand LearnTheBasicsCommand => _learnTheBasicCommand ??= new MvxAsyncCommand(OnLearnTheBasics);
    public IMvxAsyncCommand TutorialCommand => _tutorialCommand ??= new MvxAsyncCommand(OnTutorial);
    public IMvxAsyncCommand UserGuideCommand => _userGuideCommand ??= new MvxAsyncCommand(OnUserGuide);
    public IMvxAsyncCommand HelpCenterCommand => _helpCenterCommand ??= new MvxAsyncCommand(OnHelpCenter);
    public IMvxAsyncCommand PathsCommand => _pathsCommand ??= new MvxAsyncCommand(OnHelpPaths);
    public IMvxAsyncCommand ScreenGuideCommand => _screenGuideCommand ??= new MvxAsyncCommand(OnHelpScreenGuide);
    public IMvxAsyncCommand EmailSupportCommand => _emailSupportCommand ??= new MvxAsyncCommand(OnHelpEmailSupport);

    public MeasurementHelpViewModel(IBrowserService browserService,
                                    IAppStartupService appStartupService,
                                    IMvxNavigationService navigationService)
        : base(navigationService)
    {
        _browserService = browserService;
        _appStartupService = appStartupService;
    }

    public override void ViewAppeared()
    {
        // The event is logged before the base call and on every appearance, not only the first
        // one.
        AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedGeneralHelpMenuEvent);
        base.ViewAppeared();
    }

    private Task OnLearnTheBasics()
    {
        // Every one of these flags is static, so later onboarding view models see them. The flags
        // are set before CloseWithResult, so they are already in place when the caller handles
        // LearnBasics.
        OnBoardingSettings.OnBoardingStage = OnBoardingSettings.Stage.ReferencePoint;
        OnBoardingReferencePointViewModel.EnableContinue = true;
        OnBoardingHowToMeasureOneViewModel.EnableContinue = true;
        OnBoardingHowToMeasureTwoViewModel.EnableContinue = true;
        OnBoardingHowToMeasureThreeViewModel.EnableContinue = true;
        OnBoardingHowToMeasureFourViewModel.EnableContinue = true;
        OnBoardingHowToMeasureFiveViewModel.EnableContinue = true;
        OnBoardingHowToMeasureSixViewModel.EnableContinue = true;
        OnBoardingHowToMeasureSevenViewModel.EnableContinue = true;
        OnBoardingAlmostFinishedViewModel.EnableContinue = true;
        // The measured-before and onboarding-finished flags are both set to true even though
        // onboarding restarts at the reference-point stage.
        MeasurementModeOptionSettings.HasMeasuredBefore = true;
        OnBoardingSettings.HasFinishedOnBoarding = true;
        return CloseWithResult(MeasurementHelpResult.LearnBasics);
    }

    private Task OnTutorial()
    {
        // Tracking runs before closing, so the event is recorded even though the view is being
        // torn down.
        AnalyticsService?.Track(AnalyticsConstants.UserEvents.OpenedHelpTutorialEvent);
        return CloseWithResult(MeasurementHelpResult.Tutorial);
    }

    private Task OnUserGuide()
    {
        AnalyticsService?.Track(AnalyticsConstants.UserEvents.OpenedUserGuide);
        return CloseWithResult(MeasurementHelpResult.UserGuide);
    }

    private Task OnHelpCenter()
    {
        AnalyticsService?.Track(AnalyticsConstants.UserEvents.OpenedFaqEvent);
        return CloseWithResult(MeasurementHelpResult.HelpCenter);
    }

    private Task OnHelpPaths()
    {
        AnalyticsService?.Track(AnalyticsConstants.UserEvents.OpenedPathsGuideEvent);
        return CloseWithResult(MeasurementHelpResult.Paths);
    }

    private Task OnHelpScreenGuide()
    {
        AnalyticsService?.Track(AnalyticsConstants.UserEvents.OpenedScreenGuideEvent);
        return CloseWithResult(MeasurementHelpResult.ScreenGuide);
    }

    private Task OnHelpEmailSupport()
    {
        // This handler logs the support event and returns Support, leaving any email handling to
        // the caller.
        AnalyticsService?.Track(AnalyticsConstants.UserEvents.OpenedGetHelpFromBravodexEvent);
        return CloseWithResult(MeasurementHelpResult.Support);
    }
}
