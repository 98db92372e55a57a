/*
 * Messenger notice that the floor plan was switched on or off, as given by Enabled.
 */
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.Messages
{
    public class FloorPlanToggleMessage : MvxMessage
    {
        public FloorPlanToggleMessage(object sender, bool enabled) : base(sender)
        {
            Enabled = enabled;
        }

        public bool Enabled { get; private set; }      
    }
}
