// The head's toasts: the toast on screen is kept here until it is dismissed or the next one replaces it, and logged.
using SolsaVel.Core.Logging;
using SolsaVel.Core.Services;

namespace SolsaVel.Droid.Services
{
    public class ToastService : IToastService
    {
        public string Current { get; private set; }

        public void Show(string message, ToastDuration duration = ToastDuration.Short) => Show(null, message, duration);

        public void Show(string iconName, string message, ToastDuration duration = ToastDuration.Short)
        {
            Current = message;
            Logger.Singleton.Info(nameof(ToastService), message);
        }

        public void Dismiss() => Current = null;
    }
}
