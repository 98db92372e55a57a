/*
 * A messenger message that carries nothing but its sender, so subscribers react to its type alone.
 */
using SolsaVel.Core.Services.Models.FileService;
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.Messages
{
    public class CancelMeasurementMessage : MvxMessage
    {
        public CancelMeasurementMessage(object sender)
            : base(sender)
        {
        }
    }
}
