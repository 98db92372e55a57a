/*
 * A messenger message with no payload beyond its sender, kept as a separate type from
 * CancelMeasurementMessage.
 */
using SolsaVel.Core.Services.Models.FileService;
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.Messages
{
    public class MeasurementCancelledMessage : MvxMessage
    {
        public MeasurementCancelledMessage(object sender)
            : base(sender)
        {
        }
    }
}
