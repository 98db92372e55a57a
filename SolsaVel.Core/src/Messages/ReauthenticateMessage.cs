/*
 * Messenger notice asking for reauthentication, with a reason text and whether the session
 * expired; only the constructor sets them.
 */
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.Messages
{
    public class ReauthenticateMessage : MvxMessage
    {
        public string Reason { get; private set; }
        public bool SessionExpired { get; private set; }

        public ReauthenticateMessage(object sender, string reason, bool sessionExpired)
            : base(sender)
        {
            Reason = reason;
            SessionExpired = sessionExpired;
        }
    }
}
