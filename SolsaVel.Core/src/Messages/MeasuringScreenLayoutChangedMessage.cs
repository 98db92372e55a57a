/*
 * Messenger signal with no payload saying that the measuring screen layout changed.
 */
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.Messages
{
    public class MeasuringScreenLayoutChangedMessage : MvxMessage
    {
        public MeasuringScreenLayoutChangedMessage(object sender)
            : base(sender)
        {
        }
    }
}
