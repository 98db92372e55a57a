/*
 * A messenger message carrying a measurement load result and a SavethenClear flag. Both are fixed
 * at construction through private setters, and the flag defaults to false when omitted.
 */
using SolsaVel.Core.Services.Models.FileService;
using MvvmCross.Plugin.Messenger;

namespace SolsaVel.Core.Messages
{
    public class MeasurementLoadedMessage : MvxMessage
    {
        public MeasurementLoadResult Measurement { get; private set; }

        public bool SavethenClear { get; private set; }

        public MeasurementLoadedMessage(object sender, MeasurementLoadResult measurement, bool savethenClear = false)
            : base(sender)
        {
            Measurement = measurement;
            SavethenClear = savethenClear;
        }
    }
}
