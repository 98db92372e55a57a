/*
 * Messenger message that passes a deep link state together with its query to MvvmCross
 * subscribers.
 */
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.DeepLink.Models
{
    public class DeepLinkMessage : MvxMessage
    {
        public DeepLinkMessage(object sender, DeepLinkState state, DeepLinkQuery query)
            : base(sender)
        {
            State = state;
            Query = query;
        }

        public DeepLinkState State { get; private set; }
        public DeepLinkQuery Query { get; private set; }
    }
}
