/*
 * Messenger notice carrying the selected layer number. Unlike the other messages here, its value
 * stays publicly settable after construction.
 */
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.Messages
{
    public class SelectedLayersChangedMessage : MvxMessage
    {
        public int SelectedLayer { get; set; }

        public SelectedLayersChangedMessage(object sender, int layer)
            : base(sender)
        {
            SelectedLayer = layer;
        }
    }
}
