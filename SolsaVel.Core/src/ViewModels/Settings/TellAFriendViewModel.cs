/*
 * Backs a sharing screen with four async commands, each created on first read and cached. Each
 * command forwards to one service: the Facebook and Twitter links go to the social service, the
 * recommendation email goes to the email service, and the review command goes to the app store
 * service. An analytics event is tracked each time the view appears.
 */
using SolsaVel.Core.Services;
using SolsaVel.Core.Tracking;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Threading.Tasks;

namespace SolsaVel.Core.ViewModels.Settings
{
    public class TellAFriendViewModel : BaseViewModel
    {
        private readonly IAppStoreService _appStoreService;
        private readonly IEmailService _emailService;

        private readonly IDeviceInfoService _deviceInfoService;
        private readonly ISocialService _socialService;

        #region Bindings

        private IMvxAsyncCommand? _facebookCommand;
        /// <summary>
        /// The command is created on first access and then reused, so every binding to it gets the
        /// same instance.
        /// </summary>
        public IMvxAsyncCommand ShowFacebookCommand => _facebookCommand ?? (_facebookCommand = new MvxAsyncCommand(OnFacebookCommand));

        private IMvxAsyncCommand? _twitterCommand;

        public IMvxAsyncCommand ShowTwitterCommand => _twitterCommand ?? (_twitterCommand = new MvxAsyncCommand(OnTwitterCommand));

        private IMvxAsyncCommand? _emailCommand;
        public IMvxAsyncCommand ShowEmailCommand => _emailCommand ?? (_emailCommand = new MvxAsyncCommand(OnEmailCommand));

        private IMvxAsyncCommand? _showReviewCommand;
        public IMvxAsyncCommand ShowReviewCommand => _showReviewCommand ?? (_showReviewCommand = new MvxAsyncCommand(OnShowReview));

        #endregion

        public TellAFriendViewModel(IEmailService emailService,
                                    IAppStoreService appStoreService,
                                    IDeviceInfoService deviceInfoService,
                                    ISocialService socialService,
                                    IMvxNavigationService navigationService) : base(navigationService)
        {
            _emailService = emailService;
            _appStoreService = appStoreService;
            _deviceInfoService = deviceInfoService;
            _socialService = socialService;
        }

        /// <summary>
        /// The event is tracked before the base call on every appearance, not only the first, so
        /// returning to this screen counts again.
        /// </summary>
        public override void ViewAppeared()
        {
            AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedTellAFriendEvent);
            base.ViewAppeared();
        }

        /// <summary>
        /// Each handler returns the service's task directly, so the async command stays busy until
        /// the service call completes.
        /// </summary>
        private Task OnFacebookCommand()
        {
            return _socialService.OpenFacebookUrl();
        }

        private Task OnTwitterCommand()
        {
            return _socialService.OpenTwitterUrl();
        }

        private Task OnEmailCommand()
        {
            return _emailService.SendTellAFriendEmail();
        }

        private Task OnShowReview()
        {
            return _appStoreService.GoToStoreReviewPage();
        }
    }
}
