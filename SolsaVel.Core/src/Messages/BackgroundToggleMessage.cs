/*
 * A messenger message telling subscribers whether the background should be shown.
 */
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.Messages;

public class BackgroundToggleMessage : MvxMessage
{
	public bool ShouldBeVisible { get; }

	public BackgroundToggleMessage(object sender, bool shouldBeVisible) : base(sender)
	{ 
		ShouldBeVisible = shouldBeVisible;
	}
}
