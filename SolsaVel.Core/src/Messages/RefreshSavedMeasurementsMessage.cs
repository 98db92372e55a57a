/*
 * Messenger signal with no payload asking subscribers to refresh the saved measurements.
 */
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.Messages
{
    public class RefreshSavedMeasurementsMessage : MvxMessage
    {
        public RefreshSavedMeasurementsMessage(object sender)
            : base(sender)
        {
        }
    }
}
