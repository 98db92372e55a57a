/*
 * Reports connection state and IP address, and raises MAUI connectivity change events.
 */
using Microsoft.Maui.Networking;

namespace SolsaVel.Core.Services
{
    public interface IConnectivityService
    {
        event EventHandler<ConnectivityChangedEventArgs> OnConnectivityChanged;

        bool IsConnected();
        string GetIPAddress();
    }
}
