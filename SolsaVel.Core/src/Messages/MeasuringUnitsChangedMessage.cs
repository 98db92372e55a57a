/*
 * Messenger signal with no payload saying that the measuring units changed.
 */
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.Messages
{
    public class MeasuringUnitsChangedMessage : MvxMessage
    {
        public MeasuringUnitsChangedMessage(object sender)
            : base(sender)
        {
        }
    }
}
