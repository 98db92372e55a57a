/*
 * Messenger signal with no payload saying that the measuring layers changed.
 */
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.Messages
{
    public class MeasuringLayersChangedMessage : MvxMessage
    {
        public MeasuringLayersChangedMessage(object sender)
            : base(sender)
        {
        }
    }
}
