/*
 * Messenger signal with no payload telling subscribers that the dimension label size changed.
 */
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.Messages
{
    public class DimensionLabelSizeChangedMessage : MvxMessage
    {
        public DimensionLabelSizeChangedMessage(object sender)
            : base(sender)
        {
        }
    }
}
