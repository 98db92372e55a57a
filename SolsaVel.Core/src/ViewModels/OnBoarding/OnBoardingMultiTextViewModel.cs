/*
 * Onboarding page that steps through a list of body texts under one title, showing one text per
 * primary-action press, and hands over to the base finish only after the last text. Initialize
 * takes the stage from a navigation parameter if one was passed, or else from the saved onboarding
 * stage, and that stage selects the title and text list. OnFinish advances _bodyIndex and
 * CurrentBodyText until the end and then sets _finished. ViewDisappeared uses that flag to rewind
 * to the first text, so the page starts over if shown again. Subclasses read _bodyIndex and
 * _bodyTexts and supply the renderer.
 */
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Services;
using SolsaVel.Core.Settings;
using SolsaVel.Core.SkiaLib.OnBoardingTutorials;
using SolsaVel.Core.Strings;
using MvvmCross.Navigation;
using SkiaSharp;

namespace SolsaVel.Core.ViewModels.OnBoarding
{
    public class OnBoardingMultiTextViewModel : BaseOnBoardingSkiaViewModel
    {
        /// <summary>
        /// Index into _bodyTexts of the text now shown; subclasses read it to know which step is
        /// current.
        /// </summary>
        protected int _bodyIndex = 0;
        /// <summary>
        /// Starts empty, so a stage with no list leaves CurrentBodyText untouched and OnFinish
        /// finishes on the first press.
        /// </summary>
        protected string[] _bodyTexts = new string[0];

        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private string _currentBodyText;
        public string CurrentBodyText
        {
            get => _currentBodyText;
            set => SetProperty(ref _currentBodyText, value);
        }

        private string _primaryCTATitle;
        public string PrimaryCTATitle
        {
            get => _primaryCTATitle;
            set => SetProperty(ref _primaryCTATitle, value);
        }
        
        private OnBoardingSettings.Stage _currentStage;
        public OnBoardingSettings.Stage CurrentStage
        {
            get => _currentStage;
            set => SetProperty(ref _currentStage, value);
        }

        /// <summary>
        /// Includes the stage, so one class serving several stages reports distinct ids, such as
        /// OnBoardingMultiTextViewModel_Layers.
        /// </summary>
        protected override string AnalyticsPageClosedId => $"{nameof(OnBoardingMultiTextViewModel)}_{CurrentStage}";
        
        public OnBoardingMultiTextViewModel(ICalnoFen deviceController, IAppStartupService appStartupService, IMvxNavigationService navigationService) : base(deviceController, appStartupService, navigationService)
        {
        }

        /// <summary>
        /// Protected constructor for subclasses that hand the base an account service instead of
        /// the device controller.
        /// </summary>
        protected OnBoardingMultiTextViewModel(IAccountService accountService, IAppStartupService appStartupService, IMvxNavigationService navigationService) : base(accountService, appStartupService, navigationService)
        {
        }

        /// <summary>
        /// This class supplies no renderer; the paths page, for one, overrides this to return its
        /// own.
        /// </summary>
        protected override BaseOnBoardingSkiaRenderer GetRenderer(SkiaLib.Themeing.SkiaTheme theme) => null; // derived classes
        
        public override Task Initialize()
        {
            var viewModelParameter = Parameter as OnBoardingSetStageViewModelParameter;
            if (viewModelParameter != null)
                CurrentStage = viewModelParameter.Stage;
            else
                CurrentStage = OnBoardingSettings.OnBoardingStage;

            // Stages not listed keep whatever Title and _bodyTexts were already set, which on
            // first use means no title and an empty list.
            switch (CurrentStage)
            {
                case OnBoardingSettings.Stage.ConsolidatedModes:
                    Title = Localisation.On_Boarding_Consolidated_Modes_Title;
                    _bodyTexts = new[] {Localisation.On_Boarding_Consolidated_Modes_Body_A, Localisation.On_Boarding_Consolidated_Modes_Body_B, Localisation.On_Boarding_Consolidated_Modes_Body_C };
                    break;
                case OnBoardingSettings.Stage.Layers:
                    Title = Localisation.On_Boarding_Layers_Title;
                    _bodyTexts = new[] {Localisation.On_Boarding_Layers_Body_A, Localisation.On_Boarding_Layers_Body_B, Localisation.On_Boarding_Layers_Body_C, Localisation.On_Boarding_Layers_Body_D, Localisation.On_Boarding_Layers_Body_E};
                    break;
                case OnBoardingSettings.Stage.Paths:
                    Title = Localisation.On_Boarding_Paths_Title;
                    _bodyTexts = new[] {Localisation.On_Boarding_Paths_Body_A, Localisation.On_Boarding_Paths_Body_B, Localisation.On_Boarding_Paths_Body_C, Localisation.On_Boarding_Paths_Body_D, Localisation.On_Boarding_Paths_Body_F, Localisation.On_Boarding_Paths_Body_G };
                    break;
            }

            // Initialize always restarts at the first text, even if the instance was used before.
            _bodyIndex = 0;
            if (_bodyTexts?.Length > 0)
                CurrentBodyText = _bodyTexts[_bodyIndex];
            PrimaryCTATitle = Localisation.Common_Continue;

            return base.Initialize();
        }

        /// <summary>
        /// Set only when the last text has been passed on to base.OnFinish, and cleared again in
        /// ViewDisappeared.
        /// </summary>
        private bool _finished;

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            // Rewinds only after a completed run, so leaving mid-way keeps the current step for
            // when the view returns.
            if (_finished)
            {
                _finished = false;
                _bodyIndex = 0;
                if (_bodyTexts?.Length > 0)
                    CurrentBodyText = _bodyTexts[_bodyIndex];
            }
        }

        protected override Task OnFinish()
        {
            // The right side is a nullable int, so a null list makes the test false and the page
            // finishes at once. Example: Layers has five texts, so presses at index 0 to 3
            // advance, and the press at index 4 (4 < 4 is false) goes to base.OnFinish.
            if (_bodyIndex < _bodyTexts?.Length - 1)
            {
                _bodyIndex++;
                CurrentBodyText = _bodyTexts[_bodyIndex];
                
                // A step returns a half-second delay instead of the base finish, so the caller's
                // await ends after 500 ms without leaving the page.
                return Task.Delay(500);
            }

            _finished = true;
            return base.OnFinish();
        }
    }
}
