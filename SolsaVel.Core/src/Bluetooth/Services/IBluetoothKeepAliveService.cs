/*
 * Contract for a pausable keep-alive sender that reports send times as DateTime.
 */
namespace SolsaVel.Core.Bluetooth.Services
{
    public interface IBluetoothKeepAliveService
    {
        event EventHandler<DateTime> OnKeepAliveSent;

        void Pause();
        void Resume();
    }
}
