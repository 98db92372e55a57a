/*
 * Base for services that can receive ViewModelResultMessage through the MvvmCross messenger on the
 * main-thread dispatching object. StartListeningForReturnResults subscribes and keeps the
 * subscription token, StopListeningForReturnResults disposes it, and subclasses react by
 * overriding OnResultReturned.
 */
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using SolsaVel.Core.Messages;
using MvvmCross.Base;
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.Services
{
    public class BaseService : MvxMainThreadDispatchingObject
    {
        IMvxMessenger _messengerService;
        /// <summary>
        /// Resolved from the IoC container on first access and cached afterwards.
        /// </summary>
        public IMvxMessenger MessengerService => _messengerService ??= MvvmCross.Mvx.IoCProvider.Resolve<MvvmCross.Plugin.Messenger.IMvxMessenger>();

        protected virtual bool DoesListenForReturnResults { get; private set; }

        MvxSubscriptionToken _returnResultsToken = null;

        public BaseService()
        {
            // Subscribes during construction only when a subclass overrides the property to return
            // true.
            if (DoesListenForReturnResults)
            {
                StartListeningForReturnResults();
            }
        }

        async void HandleViewModelResultMessage(ViewModelResultMessage message)
        {
            // Null messages and messages already marked handled are ignored.
            if (message?.IsHandled == false)
            {
                await OnResultReturned(message);
            }
        }

        protected virtual Task OnResultReturned(ViewModelResultMessage message)
        {
            return Task.CompletedTask;
        }

        public virtual void StopListeningForReturnResults()
        {
            DoesListenForReturnResults = false;
            _returnResultsToken?.Dispose();
            _returnResultsToken = null;
        }

        public virtual void StartListeningForReturnResults()
        {
            DoesListenForReturnResults = true;

            // The token check stops repeated calls from adding duplicate subscriptions.
            if (_returnResultsToken == null)
                _returnResultsToken = MessengerService.Subscribe<ViewModelResultMessage>(HandleViewModelResultMessage);
        }
    }
}
