/*
 * A messenger message reporting whether the app is backgrounded or has returned.
 */
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.Messages;

public class AppBackgroundedMessage : MvxMessage
{
	public bool IsBackgrounded { get; set; }

	public AppBackgroundedMessage(object sender, bool isBackgrounded) : base(sender)
	{ 
		IsBackgrounded = isBackgrounded;
	}
}
