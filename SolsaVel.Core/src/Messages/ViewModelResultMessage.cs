/*
 * Carries a result, and optionally parameters, from a sender to listeners over the MvvmCross
 * messenger. Helpers test who sent the message and read the values by type.
 */
using System;
using SolsaVel.Core.DeepLink;
using SolsaVel.Core.ViewModels;
using MvvmCross;
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.Messages
{
    public class ViewModelResultMessage : MvxMessage
    {
        private static IDeepLinkService? _deepLinkService;
        /// <summary>
        /// Resolved from the container on first use and then shared by every message instance.
        /// </summary>
        public static IDeepLinkService DeepLinkService => _deepLinkService ?? (_deepLinkService = Mvx.IoCProvider!.Resolve<IDeepLinkService>())!;

        private bool _isHandled;
        public static ViewModelResultMessage Create(object? sender, object? result) => new(sender, result);
        public static ViewModelResultMessage Create(object? sender, object? parameters, object? result) => new(sender, parameters, result);
        
        public object? Result{ get; private set; }
        public object? Parameters { get; private set; }
        
        public new bool IsHandled
        {
            // While the deep-link service is active on Android, this reports false whatever was
            // stored, so listeners keep treating the message as unhandled.
            get => DeepLinkService?.IsActive == true && OperatingSystem.IsAndroid() ? false : _isHandled;
            private set => _isHandled = value;
        }

        public ViewModelResultMessage(object? sender) : base(sender)
        {
            Result = null;
        }
        public ViewModelResultMessage(object? sender, object? result) : base(sender)
        {
            Result = result;
        }
        public ViewModelResultMessage(object? sender, object? parameters, object? result) : base(sender)
        {
            Parameters = parameters;
            Result = result;
        }
        
        public bool IsFrom<TViewModel>() where TViewModel : BaseViewModel => Sender?.GetType() == typeof(TViewModel);
        /// <summary>
        /// Unlike IsFrom, this also accepts senders that derive from or implement T; a null sender
        /// gives false.
        /// </summary>
        public bool IsFromService<T>() => Sender?.GetType() == typeof(T) || typeof(T).IsAssignableFrom(Sender?.GetType());
        public TViewModel? SenderAs<TViewModel>() where TViewModel : BaseViewModel => Sender as TViewModel;
        
        public T? GetResult<T>(bool markHandled = true)
        {
            // Overwrites the flag, so GetResult<T>(false) clears an earlier mark. A Result that is
            // null or not a T returns default.
            IsHandled = markHandled;
            return Result is T value ? value : default;
        }

        public T? GetParameters<T>()
        {
            return Parameters is T value ? value : default;
        }
        
        public void MarkAsHandled()
        {
            IsHandled = true;
        }
    }
}
