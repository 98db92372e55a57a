using System;
using System.Threading.Tasks;
using SolsaVel.Core.Logging;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace SolsaVel.Core.Bluetooth.Services;

/// <summary>
/// Reports the phone's Bluetooth radio state and passes on its changes.
/// </summary>
public class BluetoothStateService : IBluetoothStateService
{
	private readonly IBluetoothLE _bluetoothLE;

	public event EventHandler<BluetoothStateChangedArgs> BluetoothStateChanged;

	public bool Available => _bluetoothLE.IsAvailable;
	public bool IsOn => _bluetoothLE.IsOn;
	public BluetoothState CurrentBluetoothState => _bluetoothLE.State;

	public BluetoothStateService(IBluetoothLE bluetoothLE)
	{
		_bluetoothLE = bluetoothLE;
		_bluetoothLE.StateChanged += OnStateChanged;
	}

	public Task<BluetoothState> GetCurrentBluetoothStateAsync() => Task.FromResult(_bluetoothLE.State);

	private void OnStateChanged(object sender, BluetoothStateChangedArgs e)
	{
		Logger.Singleton.Info(nameof(BluetoothStateService), $"Bluetooth state changed from {e.OldState} to {e.NewState}");
		BluetoothStateChanged?.Invoke(this, e);
	}
}
