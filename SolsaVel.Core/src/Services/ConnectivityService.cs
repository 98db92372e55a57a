using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Maui.Networking;

namespace SolsaVel.Core.Services
{
    /// <summary>
    /// Online means full internet access; the event passes on Essentials' connectivity changes.
    /// </summary>
    public class ConnectivityService : IConnectivityService
    {
        public event EventHandler<ConnectivityChangedEventArgs> OnConnectivityChanged;

        public ConnectivityService()
        {
            Connectivity.ConnectivityChanged += (sender, args) => OnConnectivityChanged?.Invoke(this, args);
        }

        public bool IsConnected() => Connectivity.NetworkAccess == NetworkAccess.Internet;

        /// <summary>
        /// The first IPv4 address of a working network interface other than loopback, or empty.
        /// </summary>
        public string GetIPAddress() => NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .SelectMany(n => n.GetIPProperties().UnicastAddresses)
            .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork)?.Address.ToString() ?? string.Empty;
    }
}
