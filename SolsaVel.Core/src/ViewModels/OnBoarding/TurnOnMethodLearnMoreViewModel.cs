/*
 * Shows an explanation of one turn-on method, chosen by the navigation parameter. It has an
 * animation, a title, a body and a button that opens the turn-on method help page. Initialize maps
 * the parameter to these four values: Rotate gets its own set, and every other value, including
 * DoubleTap, gets the tap set.
 */
using System.Threading.Tasks;
using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.BravodexDevice;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace SolsaVel.Core.ViewModels.OnBoarding
{
    public class TurnOnMethodLearnMoreViewModel : BaseViewModel<TurnOnMethod>
    {
        private readonly IBrowserService _browserService;

        private string _animationName;
        private string _title;
        private string _body;
        private string _learnMoreText;

        public string AnimationName { get => _animationName; set => SetProperty(ref _animationName, value); }
        public string Title { get => _title; set => SetProperty(ref _title, value); }
        public string Body { get => _body; set => SetProperty(ref _body, value); }
        public string LearnMoreText { get => _learnMoreText; set => SetProperty(ref _learnMoreText, value); }

        private IMvxCommand _learnMoreCommand;
        public IMvxCommand LearnMoreCommand => _learnMoreCommand ?? (_learnMoreCommand = new MvxAsyncCommand(OnLearnMore));

        public TurnOnMethodLearnMoreViewModel(IBrowserService browserService, IMvxNavigationService navigationService) : base(navigationService)
        {
            _browserService = browserService;
        }

        public override Task Initialize()
        {
            // In each of the four switches, any value other than Rotate falls through to the tap
            // entry.
            AnimationName = Parameter switch
            {
                TurnOnMethod.Rotate => "turnon-rotate",
                _ => "turnon-tap"
            };

            Title = Parameter switch
            {
                TurnOnMethod.Rotate => Localisation.Turn_On_Method_Learn_More_Rotate_Title,
                _ => Localisation.Turn_On_Method_Learn_More_Tap_Title
            };

            Body = Parameter switch
            {
                TurnOnMethod.Rotate => Localisation.Turn_On_Method_Learn_More_Rotate_Body,
                _ => Localisation.Turn_On_Method_Learn_More_Tap_Body
            };

            LearnMoreText = Parameter switch
            {
                TurnOnMethod.Rotate => Localisation.Turn_On_Method_Learn_More_Rotate_Button,
                _ => Localisation.Turn_On_Method_Learn_More_Tap_Button
            };

            return base.Initialize();
        }

        /// <summary>
        /// Opens the same help page whichever method is shown, the same page
        /// ChangeTurnOnMethodViewModel opens when the learn-more toggle is off.
        /// </summary>
        private Task OnLearnMore()
            => _browserService.OpenBrowser(BrowserService.TurnOnMethodHelpUrl);
    }
}
