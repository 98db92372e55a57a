using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using SolsaVel.Core.Messages;
using SolsaVel.Core.Services;

namespace SolsaVel.Core.ViewModels.Common
{
    /// <summary>
    /// Shown when a request needs the internet and there is none. Retry closes with true once a
    /// connection is back; closing any other way gives false. The result goes both to an awaiting
    /// navigation and, once, as a ViewModelResultMessage for screens listening for results.
    /// </summary>
    public class DataDisconnectedViewModel : BaseViewModelResult<BoolReference>
    {
        private readonly IConnectivityService _connectivityService;
        private IMvxAsyncCommand _retryCommand;
        private bool _hasReturned;

        public IMvxAsyncCommand RetryCommand => _retryCommand ??= new MvxAsyncCommand(OnRetry);

        public DataDisconnectedViewModel(IConnectivityService connectivityService, IMvxNavigationService navigationService) : base(navigationService)
        {
            _connectivityService = connectivityService;
        }

        private Task OnRetry() => _connectivityService.IsConnected() ? CloseWithResult(true) : Task.CompletedTask;

        protected override async Task Close()
        {
            await base.Close();
            PublishResult();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            if (viewFinishing) PublishResult();
            base.ViewDestroy(viewFinishing);
        }

        private void PublishResult()
        {
            if (_hasReturned) return;
            _hasReturned = true;
            MessengerService?.Publish(ViewModelResultMessage.Create(this, Result?.Value ?? false));
        }
    }
}
