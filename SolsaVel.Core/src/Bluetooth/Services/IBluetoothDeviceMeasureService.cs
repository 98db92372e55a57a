/*
 * Contract for streaming module data. Start, which is cancellable and returns a bool, and Stop
 * control the stream, OnDataValueUpdate delivers DataCommandEventArgs, and flags report the data
 * mode and module kind.
 */
using SolsaVel.Core.Bluetooth.CharacteristicHandlers;
using SolsaVel.Core.Bluetooth.Models;

namespace SolsaVel.Core.Bluetooth.Services
{
    public interface IBluetoothDeviceMeasureService
    {
        bool IsActive { get; }
        DataReadMode DataMode { get; }
        bool IsProModule { get; }
        bool IsLDMModule { get; }
        bool IsHighDataRate { get; }

        event EventHandler<DataCommandEventArgs> OnDataValueUpdate;

        Task<bool> Start(CancellationToken token);
        Task Stop();
        void FirstDataPacketProcessed();
    }
}
