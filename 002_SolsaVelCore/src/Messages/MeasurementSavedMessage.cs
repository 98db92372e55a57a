using SolsaVel.Core.Services.Models;
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.Messages
{
    /// <summary>
    /// Carries the saved FileService.MeasurementEntry so receivers need not reload it.
    /// </summary>
    public class MeasurementSavedMessage : MvxMessage
    {
        public FileService.MeasurementEntry Measurement { get; private set; }
        public MeasurementSavedMessage(object sender, FileService.MeasurementEntry measurement) : base(sender)
        {
            Measurement = measurement;
        }

    }
}
