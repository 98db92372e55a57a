/*
 * Event data for a Bluetooth failure, carrying a BLEFail reason and, through the three-argument
 * constructor, the causing exception and device name.
 */
namespace SolsaVel.Core.Bluetooth.Services;

public class BLEFailEventArgs : EventArgs
{
	public BLEFail Reason { get; private set; }
	public Exception InnerException { get; private set; }
	public string DeviceName { get; private set; }

	/// <summary>
	/// Shorthand for the one-argument constructor, which leaves InnerException and DeviceName null.
	/// </summary>
	public static BLEFailEventArgs WithReason(BLEFail reason) => new BLEFailEventArgs(reason);
	public BLEFailEventArgs(BLEFail reason)
	{
		Reason = reason;
	}

	public BLEFailEventArgs(BLEFail reason, Exception exception, string deviceName)
	{
		Reason = reason;
		InnerException = exception;
		DeviceName = deviceName;
	}
}
