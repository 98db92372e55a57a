/*
 * Contract for connecting to a BravodexModule. Connect and Cancel take optional settings objects,
 * OnConnected and OnError report outcomes, and WillInstantlyConnect and
 * ShouldPromptTurnOnMethodDialog are queried separately.
 */
using SolsaVel.Core.Api.Models;
using Plugin.BLE.Abstractions.Contracts;

namespace SolsaVel.Core.Bluetooth.Services
{
    public interface IBluetoothService
    {
        // Events
        event EventHandler OnConnected;

        event EventHandler<BLEFailEventArgs> OnError;

        // Properties
        IDevice Device { get; }

        BravodexModule Module { get; }

        bool WillInstantlyConnect { get; }
        
        // Methods
        Task<bool> ShouldPromptTurnOnMethodDialog();

        Task Connect(BLEConnectionSettings settings = null);
        Task Cancel(BLEDisconnectionSettings settings = null);
    }
}
