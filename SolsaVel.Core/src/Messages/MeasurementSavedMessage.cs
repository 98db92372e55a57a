/*
 * Messenger notice that carries the MeasurementEntry that was saved. The entry is set once by the
 * constructor and cannot be replaced afterwards.
 */
using SolsaVel.Core.Services.Models;
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.Messages
{
    public class MeasurementSavedMessage : MvxMessage
    {
        public Services.Models.FileService.MeasurementEntry Measurement { get; private set; }
        public MeasurementSavedMessage(object sender, Services.Models.FileService.MeasurementEntry measurement) : base(sender)
        {
            Measurement = measurement;
        }

    }
}
