/*
 * Messenger signal with no payload saying that a POI changed.
 */
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.Messages
{
    public class POIChangedMessage : MvxMessage
    {
        public POIChangedMessage(object sender)
            : base(sender)
        {
        }
    }
}
