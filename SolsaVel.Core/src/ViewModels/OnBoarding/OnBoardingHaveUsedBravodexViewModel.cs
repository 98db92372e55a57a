/*
 * Onboarding page where the user picks one of four experience levels. Each command sets
 * SelectedChoice, whose setter writes straight through to OnBoardingSettings.OnBoardingChoice.
 * OnFinish sends an analytics event with the stored choice and then routes onward: NoModule goes
 * to the ConnectDevice stage and every other choice goes to HowToMeasureOne.
 */
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Tracking;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace SolsaVel.Core.ViewModels.OnBoarding;

public class OnBoardingHaveUsedBravodexViewModel : BaseOnBoardingViewModel
{
    private readonly ITutorialService _tutorialService;

    private OnBoardingSettings.OnBoardingChoiceEnum _selectedChoice;
    public OnBoardingSettings.OnBoardingChoiceEnum SelectedChoice
    {
        get => _selectedChoice;
        // No equality check: every assignment saves the setting and raises a change, even when the
        // same option is tapped twice.
        set
        {
            _selectedChoice = value;
            OnBoardingSettings.OnBoardingChoice = value;
            RaisePropertyChanged(() => SelectedChoice);
        }
    }

    private IMvxCommand _completelyNewCommand;
    public IMvxCommand CompletelyNewCommand => _completelyNewCommand ??= new MvxCommand(OnCompletelyNew);

    private IMvxCommand _proNewCommand;
    public IMvxCommand ProNewCommand => _proNewCommand ??= new MvxCommand(OnProNew);

    private IMvxCommand _notNewCommand;
    public IMvxCommand NotNewCommand => _notNewCommand ??= new MvxCommand(OnNotNew);

    private IMvxCommand _noModuleCommand;
    public IMvxCommand NoModuleCommand => _noModuleCommand ??= new MvxCommand(OnNoModule);
    protected override string AnalyticsPageClosedId => nameof(OnBoardingHaveUsedBravodexViewModel);
    
    public OnBoardingHaveUsedBravodexViewModel(ICalnoFen deviceController, IAppStartupService appStartupService,
        ITutorialService tutorialService, IMvxNavigationService navigationService) : base(deviceController, appStartupService, navigationService)
    {
        _tutorialService = tutorialService;
    }

    private void OnCompletelyNew()
    {
        SelectedChoice = OnBoardingSettings.OnBoardingChoiceEnum.CompletelyNew;
    }

    private void OnProNew()
    {
        SelectedChoice = OnBoardingSettings.OnBoardingChoiceEnum.NewToPRO;
    }
    
    private void OnNotNew()
    {
        SelectedChoice = OnBoardingSettings.OnBoardingChoiceEnum.NotNew;
    }
    
    private void OnNoModule()
    {
        SelectedChoice = OnBoardingSettings.OnBoardingChoiceEnum.NoModule;
    }

    protected override async Task OnFinish()
    {
        // Reads the stored setting rather than the field; the two agree once any option has been
        // tapped on this page.
        AnalyticsService.Track(AnalyticsConstants.UserEvents.OnBoardingChoiceEvent, (AnalyticsConstants.Properties.OnBoardingChoiceProperty, OnBoardingSettings.OnBoardingChoice.ToString()));
        // The stage is stored before GoToCurrentStage so that navigation acts on the new value.
        OnBoardingSettings.OnBoardingStage = SelectedChoice == OnBoardingSettings.OnBoardingChoiceEnum.NoModule
            ? OnBoardingSettings.Stage.ConnectDevice
            : OnBoardingSettings.Stage.HowToMeasureOne;
        
        await _appStartupService.GoToCurrentStage();
    }
}
