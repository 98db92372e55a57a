/*
 * Messenger notice giving a permission name and whether it was granted; the constructor is the
 * only place that sets both values.
 */
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.Messages
{
    public class PermissionGrantedMessage : MvxMessage
    {
        public string Permission { get; private set; }
        public bool Granted { get; private set; }

        public PermissionGrantedMessage(object sender, string permission, bool granted)
            : base(sender)
        {
            Permission = permission;
            Granted = granted;
        }
    }
}
