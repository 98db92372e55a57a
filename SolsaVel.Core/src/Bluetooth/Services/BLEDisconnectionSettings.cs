/*
 * Options for a disconnect: immediacy defaults from DeveloperSettings, and the passive disconnect
 * duration defaults to zero.
 */
using SolsaVel.Core.Settings;

namespace SolsaVel.Core.Bluetooth.Services;

public class BLEDisconnectionSettings
{
	public bool DisconnectImmediately { get; set; } = DeveloperSettings.DisconnectImmediately;
	public int PassiveDisconnectDuration { get; set; } = 0;

	public BLEDisconnectionSettings()
	{
	}
}
