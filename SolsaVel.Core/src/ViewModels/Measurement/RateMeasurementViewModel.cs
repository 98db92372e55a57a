/*
 * Backs a dialog with two actions, each of which records an analytics event and closes the dialog.
 * Learn more closes the dialog through the navigation service and only then opens the help page in
 * the browser. Got it records its event and calls Close, which records one more event before the
 * base close runs.
 */
using SolsaVel.Core.Services;
using SolsaVel.Core.Tracking;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System.Threading.Tasks;
using static SolsaVel.Core.AnalyticsConstants;

namespace SolsaVel.Core.ViewModels.Measurement
{
    public class RateMeasurementViewModel : BaseViewModel<double>
    {
        private readonly IBrowserService _browserService;

        public IMvxAsyncCommand LearnMoreCommand { get; }
        public IMvxAsyncCommand GotItCommand { get; }

        public RateMeasurementViewModel(
            IBrowserService browserService,
            IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _browserService = browserService;

            LearnMoreCommand = new MvxAsyncCommand(OnLearnMoreCommandTapped);
            GotItCommand = new MvxAsyncCommand(OnGotItCommandTapped);
        }
        
        protected override Task Close()
        {
            AnalyticsService.Track(UserEvents.OpenedStartFinishDialog);
            return base.Close();
        }

        private async Task OnLearnMoreCommandTapped()
        {
            AnalyticsService.Track(UserEvents.OpenedStartFinishLearnMore);
            await NavigationService.Close(this);
            await _browserService.OpenBrowser(BrowserService.ClosedShapeErrorHelpUrl);
        }

        /// <summary>
        /// This path tracks ClosedStartFinishDialog here and then OpenedStartFinishDialog in the
        /// Close override, in that order.
        /// </summary>
        private Task OnGotItCommandTapped()
        {
            AnalyticsService.Track(UserEvents.ClosedStartFinishDialog);
            return Close();
        }
    }
}
