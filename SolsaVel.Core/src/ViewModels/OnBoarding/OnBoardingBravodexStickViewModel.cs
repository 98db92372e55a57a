/*
 * Yes/No choice page backed by MeasurementModeOptionSettings.UseBravodexStick. The constructor
 * loads the setting into two mutually exclusive flags, the commands flip both flags and refresh
 * the subtitle, and Close writes YesSelected back to the setting.
 */
using SolsaVel.Core.Settings;
using SolsaVel.Core.Strings;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace SolsaVel.Core.ViewModels.OnBoarding;

public class OnBoardingBravodexStickViewModel : BaseViewModel
{
    private bool _yesSelected;
    public bool YesSelected
    {
        get => _yesSelected; 
        set => SetProperty(ref _yesSelected, value);
    }
    
    private bool _noSelected;
    public bool NoSelected
    {
        get => _noSelected;
        set => SetProperty(ref _noSelected, value);
    }

    /// <summary>
    /// Computed with no backing field, so nothing notifies on its own; both select handlers raise
    /// its change after updating the flags.
    /// </summary>
    public string SubtitleText =>
        YesSelected ? Localisation.On_Boarding_Bravodex_Stick_Subtitle_Yes : Localisation.On_Boarding_Bravodex_Stick_Subtitle_No;

    private IMvxCommand _yesSelectedCommand;
    public IMvxCommand YesSelectedCommand => _yesSelectedCommand ??= new MvxCommand(OnYesSelected);
    
    private IMvxCommand _noSelectedCommand;
    public IMvxCommand NoSelectedCommand => _noSelectedCommand ??= new MvxCommand(OnNoSelected);
    

    public OnBoardingBravodexStickViewModel(IMvxNavigationService navigationService) : base(navigationService)
    {
        // The two flags start as complements of one setting, so exactly one of them is true on
        // entry.
        YesSelected = MeasurementModeOptionSettings.UseBravodexStick;
        NoSelected = !MeasurementModeOptionSettings.UseBravodexStick;
    }

    private void OnYesSelected()
    {
        YesSelected = true;
        NoSelected = false;
        RaisePropertyChanged(() => SubtitleText);
    }
    
    private void OnNoSelected()
    {
        NoSelected = true;
        YesSelected = false;
        RaisePropertyChanged(() => SubtitleText);
    }

    protected override Task Close()
    {
        // Only YesSelected is persisted, and only when the page closes through Close.
        MeasurementModeOptionSettings.UseBravodexStick = YesSelected;
        return base.Close();
    }
}
