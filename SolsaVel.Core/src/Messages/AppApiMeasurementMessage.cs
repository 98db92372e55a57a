/*
 * A messenger message that carries an AppApiState from its sender.
 */
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.Messages;

public class AppApiMeasurementMessage : MvxMessage
{
	public AppApiState State { get; set; }

	public AppApiMeasurementMessage(object sender, AppApiState state) : base(sender)
	{ 
		State = state;
	}
}
