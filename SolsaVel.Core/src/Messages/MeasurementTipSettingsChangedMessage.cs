/*
 * Messenger signal with no payload saying that the measurement tip settings changed.
 */
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.Messages
{
    public class MeasurementTipSettingsChangedMessage : MvxMessage
    {
        public MeasurementTipSettingsChangedMessage(object sender)
            : base(sender)
        {
        }
    }
}
